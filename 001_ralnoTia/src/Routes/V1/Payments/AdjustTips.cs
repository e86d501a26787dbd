/*
 * Registers a PATCH endpoint that changes the tip on an existing order payment. The handler reads
 * a JSON payment body and looks up the station and the stored payment. A card payment with a
 * reference number gets a tip-adjust sent to its terminal; any other payment has its tip recorded
 * directly. Both paths then move the tip difference onto the split, order and payment rows in one
 * database transaction. A signature image, if sent, is saved on a background task, and the
 * response model or the error text is written back gzipped.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Payment;
using Payment.Common.Pax;
using Payment.Enum.Pax;
using Payment.Models;
using SimpleHTTP;
using SimpleHTTP.Common;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using SimpleHttp;
using static SimpleHTTP.Common.HttpMethods;

namespace ralnoTia.Routes.V1.Payments
{
    public class AdjustTips : BaseRoute
    {
        private string route;

        public AdjustTips()
        {
            route = GetRoutePath(this);

            // The handler is registered in the constructor, so the route exists as soon as an
            // instance is built, and the last path segment is read as the terminal ID.
            SimpleHttp.Route.Add(route + "/{TerminalID}", (req, res, args) =>
            {
                try
                {
                    using (Stream receiveStream = req.InputStream)
                    {
                        using (StreamReader readStream = new StreamReader(receiveStream, req.ContentEncoding))
                        {
                            string sget = readStream.ReadToEnd();
                            // A body that deserializes to null makes the later payments.Id read
                            // throw, which the catch below turns into a 400 reply.
                            OrderPayments payments = JsonConvert.DeserializeObject<OrderPayments>(sget);
                            PaymentModel paxPayment = new PaymentModel();
                            TerminalConfigModel paxConfig = new TerminalConfigModel();
                            string jwt = req.Headers.Get("Authorization");
                            // operatorID is later parsed with uint.Parse, so a token that does not
                            // yield a numeric ID fails the request with 400.
                            string operatorID = JWT_Token.GetToken(jwt);

                            string terminalID = "";
                            // When the segment is missing, TryGetValue leaves terminalID null, and
                            // uint.Parse(null) then throws, but only on the terminal branch.
                            if (args.TryGetValue("TerminalID", out terminalID))
                            {
                                terminalID = args["TerminalID"];
                            }

                            string stationID = req.Headers.Get("StationID");
                            SettingStationLists station = null;
                            SettingTerminalLists terminal = null;

                            // The StationID header is required and must be numeric, since
                            // uint.Parse here and int.Parse later throw otherwise.
                            if (stationID == null)
                            {
                                throw new InvalidOperationException("No Station Selected!");
                            }
                            station = MySqlORM.DB.Select<SettingStationLists>().Where(s => s.Id == uint.Parse(stationID)).ToOne();
                            // An Id of 0 is how the body signals that no payment was chosen.
                            if (payments.Id == 0)
                            {
                                throw new InvalidOperationException("No Payment ID Selected!");
                            }
                            OrderPayments myPayment = MySqlORM.DB.Select<OrderPayments>().Where(o => o.Id == payments.Id).ToOne();
                            if (myPayment == null)
                            {
                                throw new InvalidOperationException("No Payment Item!");
                            }

                            PaymentResponseModel paymentResponse = null;
                            // Only method 1 with a stored reference number goes to a terminal.
                            // Every other payment, including method 1 without a reference number,
                            // takes the direct branch below.
                            if (myPayment.PaymentMethod == 1 && !string.IsNullOrEmpty(myPayment.RefNum))
                            {
                                terminal = MySqlORM.DB.Select<SettingTerminalLists>().Where(t => t.Id == uint.Parse(terminalID)).ToOne();
                                if (terminal == null)
                                {
                                    throw new InvalidOperationException("No Terminal Selected!");
                                }
                                if (terminal.Manufacturer == null || terminal.Manufacturer == string.Empty)
                                {
                                    throw new InvalidOperationException("No Manufacturer Selected!");
                                }

                                paxConfig.Ip = terminal.Ip;
                                paxConfig.Port = terminal.Port;
                                paxConfig.CommunicationType = terminal.CommunicationType.ToUpper();
                                paxConfig.TimeOut = terminal.TimeOut;
                                paxConfig.Manufacturer = terminal.Manufacturer;
                                paxPayment.config = paxConfig;
                                // Amount is the new total tip as a string, not the difference;
                                // decimal.Parse below turns it back into the response's Tips.
                                paxPayment.Amount = payments.Tips.ToString();
                                // Enum names are sent with underscores replaced by spaces, so a
                                // member named A_B would be sent as "A B".
                                paxPayment.EdcType = PaxEnums.EdcType.ALL.ToString("G").Replace('_', ' ');
                                paxPayment.TransType = PaxEnums.TransType.TIPADJUST.ToString("G").Replace('_', ' ');
                                paxPayment.ECRRefNum = "1";
                                // OrigRefNum ties this adjustment to the original terminal
                                // transaction stored on the payment.
                                paxPayment.OrigRefNum = myPayment.RefNum.ToString();
                                Payment.TerminalPayment payment = new Payment.TerminalPayment(paxPayment, paxConfig.Manufacturer, "");
                                // The terminal object is dynamic, so MakePayment is bound at run
                                // time; if it returns null, the assignments below throw and the
                                // request gets 400.
                                dynamic terminalInterface = payment.getTerminal("payment");
                                if (terminalInterface != null)
                                {
                                    paymentResponse = terminalInterface.MakePayment(paxPayment);
                                    paymentResponse.PaymentId = payments.Id;
                                    paymentResponse.OrderId = myPayment.OrderId;
                                    paymentResponse.StationId = int.Parse(req.Headers.Get("StationID"));
                                    paymentResponse.TerminalId = terminal.Id;
                                    paymentResponse.OperatorId = uint.Parse(operatorID);
                                    paymentResponse.Tips = decimal.Parse(paxPayment.Amount);


                                    // Only "PAX" terminals write the new tip to the database. For
                                    // any other manufacturer, the terminal's response is returned
                                    // and nothing is saved.
                                    switch (paxConfig.Manufacturer)
                                    {
                                        case "PAX":
                                            paxProcessing(paymentResponse);
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                else
                                {
                                    // A null response is serialized and still sent with status
                                    // 200.
                                    paymentResponse = null;
                                }
                            }
                            else
                            {
                                paymentResponse = new PaymentResponseModel();
                                paymentResponse.PaymentId = payments.Id;
                                paymentResponse.OrderId = myPayment.OrderId;
                                paymentResponse.StationId = int.Parse(req.Headers.Get("StationID"));
                                paymentResponse.OperatorId = uint.Parse(operatorID);
                                paymentResponse.Tips = payments.Tips;
                                tipsProcessing(paymentResponse);
                            }
                            // The signature insert is not awaited, so the reply can go out before
                            // it finishes, and its errors never reach the client; the signature is
                            // keyed by the payment Id.
                            Task.Run(() =>
                            {
                                if (!String.IsNullOrEmpty(payments.SignatureData))
                                {
                                    OrderPaymentSignatures signatures = new OrderPaymentSignatures
                                    {
                                        Signature = HelperFunctions.ProcessBase64Image(payments.SignatureData),
                                        TransactionId = payments.Id
                                    };
                                    OrderPaymentSignatures Signatures = MySqlORM.DB.GetRepository<OrderPaymentSignatures>().InsertOrUpdate(signatures);
                                }
                            });
                            string final = SerializeData(paymentResponse);
                            res.WithContentType("application/json");
                            res.WithCORS();
                            res.WithCode(HttpStatusCode.OK);
                            GZipResponse(final, req, res);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Every exception from the handler, including the "Payment Error!" thrown by
                    // paxProcessing, becomes a 400 reply whose body is the exception message.
                    res.WithContentType("application/json");
                    res.WithCORS();
                    res.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, req, res);
                }

            }, Method.PATCH.ToString());
        }

        /// <summary>
        /// Accepts only ResponseCode "1"; any other code throws. Order and split tips change by the
        /// difference, not the new value: an old tip of 2.00 and a new tip of 5.00 add 3.00 to the
        /// order.
        /// </summary>
        private void paxProcessing(PaymentResponseModel myEntity)
        {
            if (myEntity.ResponseCode == "1")
            {
                MySqlORM.DB.Transaction(() =>
                {
                    OrderPayments MyPayment = MySqlORM.DB.Select<OrderPayments>().Where(o => o.Id == myEntity.PaymentId).ToOne();
                    // The old tip is read inside the transaction before the payment row is
                    // overwritten, so the difference is taken against the stored value.
                    decimal old_tips = MyPayment.Tips;

                    // A SplitId of 0 means the payment belongs to no split, so only the order
                    // total is adjusted.
                    if (MyPayment.SplitId != 0)
                    {
                        MySqlORM.DB.Update<OrderSplitLists>().Where(s => s.Id == MyPayment.SplitId).Set(o => o.Tips + myEntity.Tips - old_tips).ExecuteAffrows();
                    }

                    MySqlORM.DB.Update<OrderLists>(myEntity.OrderId).Set(o => o.Tips + myEntity.Tips - old_tips).ExecuteAffrows();

                    // ApprovedAmount is replaced by the terminal's reported approved amount, after
                    // conversion by PaxHelper.commaAmount.
                    MySqlORM.DB.Update<OrderPayments>()
                        .Set(o => o.Tips, myEntity.Tips)
                        .Set(o => o.ApprovedAmount, PaxHelper.commaAmount(myEntity.ResponseData.ApprovedAmount))
                        .Where(o => o.Id == myEntity.PaymentId)
                        .ExecuteAffrows();
                });
            }
            else
            {
                throw new InvalidOperationException("Payment Error!");
            }
        }

        /// <summary>
        /// Does the same as paxProcessing without a response-code check, except that ApprovedAmount
        /// is shifted by the tip difference rather than replaced: approved 20.00, old tip 2.00 and
        /// new tip 5.00 give 23.00.
        /// </summary>
        private void tipsProcessing(PaymentResponseModel myEntity)
        {
            MySqlORM.DB.Transaction(() =>
            {
                // The payment is read again inside the transaction, so the old tip used for the
                // difference is the one current at commit time.
                OrderPayments MyPayment = MySqlORM.DB.Select<OrderPayments>().Where(o => o.Id == myEntity.PaymentId).ToOne();
                decimal old_tips = MyPayment.Tips;

                if (MyPayment.SplitId != 0)
                {
                    MySqlORM.DB.Update<OrderSplitLists>().Where(s => s.Id == MyPayment.SplitId).Set(o => o.Tips + myEntity.Tips - old_tips).ExecuteAffrows();
                }

                MySqlORM.DB.Update<OrderLists>(myEntity.OrderId).Set(o => o.Tips + myEntity.Tips - old_tips).ExecuteAffrows();

                MySqlORM.DB.Update<OrderPayments>()
                    .Set(o => o.Tips, myEntity.Tips)
                    .Set(o => o.ApprovedAmount + myEntity.Tips - old_tips)
                    .Where(o => o.Id == myEntity.PaymentId)
                    .ExecuteAffrows();
            });
        }
    }
}
