/*
 * Voids a recorded order payment over HTTP and reverses its side effects. The constructor
 * registers a PUT handler and a GET handler on one route. Each handler reads an OrderPayments
 * body, loads the stored payment row by its Id, and dispatches on the row's PaymentMethod to a
 * helper that returns a PaymentVoidLists record. Each helper that completes a void runs one
 * transaction: CancelFees, then the card or service steps, then marking the payment Status -1,
 * saving the void record, and calling PaymentFunction.CheckPayment. After a void with Status 1 the
 * handler calls ReturnLoyalty, and any exception in a handler becomes a 400 response carrying the
 * exception message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using Payment;
using Payment.Common;
using Payment.Common.Pax;
using Payment.Models;
using SimpleHTTP.Common;
using SimpleHttp;
using uServe.Utils;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Sync.Clients;
using ralnoTia.Sync.Models;
using ralnoTia.Sync.Repositories;
using ralnoTia.ThirdPartyPayments;

namespace ralnoTia.Routes.V1.Payments
{
    public class VoidPayment: BaseRoute
    {
        /// <summary>
        /// Computed once from GetRoutePath(this) and shared by both the PUT and GET registrations.
        /// </summary>
        private string route;
        /// <summary>
        /// Overwritten from the paymentKey header at the start of each request and read later by
        /// ReturnThirdPartyPaymentProcessing, so the header must be read before the dispatch. The
        /// GET handler also sets it, although it never reaches the third-party path.
        /// </summary>
        private string paymentKey;

        public VoidPayment()
        {
            route = GetRoutePath(this);

            // PUT handler. It covers terminal card payments that have a reference number, gift
            // cards (method 3), third-party payments (method 7), and every other method through
            // ReturnProcessing.
            Route.Add(route, (myRequest, myResponse, data) => {
                try
                {
                    using (Stream body = myRequest.InputStream) // here we have data
                    {
                        using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            paymentKey = myRequest.Headers.Get("paymentKey");
                            string json_string = reader.ReadToEnd();
                            // An empty body deserializes to null, so the Id check below throws a
                            // NullReferenceException and the request ends in a 400.
                            OrderPayments orderPayments = JsonConvert.DeserializeObject<OrderPayments>(json_string);
                            PaymentModel model = new PaymentModel();
                            TerminalConfigModel config = new TerminalConfigModel();

                            // The OperatorID header is optional and defaults to 0, but a
                            // non-numeric value throws FormatException and the request ends in a
                            // 400. This value is passed only to NotifyClient. The OperatorId
                            // stored on the void record comes from the token instead.
                            uint operatorID = myRequest.Headers.Get("OperatorID") == null ? 0 : uint.Parse(myRequest.Headers.Get("OperatorID"));
                            string token = myRequest.Headers.Get("Authorization");
                            // The value taken from the Authorization header is later read with
                            // uint.Parse for the OperatorId in each branch that builds a response
                            // model. It must be a numeric string, or the request fails with a 400.
                            string operatorData = JWT_Token.GetToken(token);
                            string? stationID = myRequest.Headers.Get("StationID");
                            SettingStationLists? station = null;
                            SettingTerminalLists? terminal = null;

                            // StationID is mandatory. It is parsed again with int.Parse for the
                            // StationId on the response model.
                            if (stationID == null) { throw new InvalidOperationException("No Station Selected!"); }

                            station = MySqlORM.DB.Select<SettingStationLists>().Where(s => s.Id == uint.Parse(stationID)).ToOne();

                            // The body's Id is the only key used to find the payment, and zero is
                            // rejected before any query runs.
                            if (orderPayments.Id == 0) { throw new InvalidOperationException("No Payment ID Selected!"); }

                            // From here on there are two objects. orderPayments is the request
                            // body and supplies Terminal, ExtralType, Notes and TableId.
                            // orderPayment is the stored row, and its PaymentMethod, RefNum,
                            // ApprovedAmount and Type drive the void.
                            OrderPayments orderPayment = MySqlORM.DB.Select<OrderPayments>().Where(o => o.Id == orderPayments.Id).ToOne();

                            if (orderPayment == null) { throw new InvalidOperationException("No Payment Item!"); }

                            PaymentResponseModel pay = null;
                            PaymentVoidLists payment = null;

                            // Card payments (method 1) go to the terminal only when the stored row
                            // has a reference number. A method 1 row without one falls through to
                            // the final else and is voided locally by ReturnProcessing.
                            if (orderPayment.PaymentMethod == 1 && !String.IsNullOrEmpty(orderPayment.RefNum))
                            {
                                // The terminal is chosen by the body's Terminal id, not by the
                                // stored payment. If no row matches, the Manufacturer access below
                                // throws a NullReferenceException and the request ends in a 400.
                                terminal = MySqlORM.DB.Select<SettingTerminalLists>().Where(t => t.Id == orderPayments.Terminal).ToOne();

                                if (terminal.Manufacturer == null || terminal.Manufacturer == string.Empty) { throw new InvalidOperationException("No Manufacturer Selected!"); }


                                config.Ip = terminal.Ip;
                                config.Port = terminal.Port;
                                // The communication type is upper-cased before it is handed to the
                                // payment library.
                                config.CommunicationType = terminal.CommunicationType.ToUpper();
                                config.TimeOut = terminal.TimeOut;
                                config.Manufacturer = terminal.Manufacturer;

                                model.config = config;
                                // ExtralType 1 in the body narrows the EDC type to CREDIT, and any
                                // other value sends ALL. Enum names are rendered with the "G"
                                // format and underscores become spaces, so a member named ABC_DEF
                                // would be sent as "ABC DEF".
                                if (orderPayments.ExtralType == 1)
                                    model.EdcType = Payment.Enum.Pax.PaxEnums.EdcType.CREDIT.ToString("G").Replace('_', ' ');
                                else
                                    model.EdcType = Payment.Enum.Pax.PaxEnums.EdcType.ALL.ToString("G").Replace('_', ' ');
                                // The void goes to the terminal as a RETURN transaction that
                                // references the stored RefNum. ECRRefNum is fixed at "1".
                                model.TransType = Payment.Enum.Pax.PaxEnums.TransType.RETURN.ToString("G").Replace('_', ' ');
                                model.OrigRefNum = orderPayment.RefNum;
                                model.ECRRefNum = "1";

                                Payment.TerminalPayment myPayment = new Payment.TerminalPayment(model, config.Manufacturer, "");
                                // getTerminal returns a dynamic object, so MakePayment is bound at
                                // run time. A null connection leaves both pay and payment null,
                                // and the handler still answers 200 with the serialized null.
                                dynamic terminalConnection = myPayment.getTerminal("payment");

                                if (terminalConnection != null)
                                {
                                    // The terminal is contacted before any database change. The
                                    // payment row is altered only if PaxProcessing then sees
                                    // ResponseCode "1".
                                    pay = terminalConnection.MakePayment();
                                    // In this branch PaymentId and OrderId come from the request
                                    // body. The other branches take them from the stored row.
                                    pay.PaymentId = orderPayments.Id;
                                    pay.OrderId = orderPayments.OrderId;
                                    pay.StationId = int.Parse(myRequest.Headers.Get("StationID"));
                                    pay.TerminalId = terminal.Id;
                                    pay.OperatorId = uint.Parse(operatorData);
                                    pay.Notes = orderPayments.Notes;

                                    // Only "PAX" has a handler. Any other manufacturer has already
                                    // gone through the terminal call but leaves payment null, so
                                    // nothing is recorded and the response is 200 with a
                                    // serialized null.
                                    switch (config.Manufacturer)
                                    {
                                        case "PAX":
                                            // get payment response
                                            payment = PaxProcessing(pay, orderPayment);
                                            break;
                                    }
                                }
                                else
                                {
                                    pay = null;
                                }

                            }
                            else if (orderPayment.PaymentMethod == 3)
                            {
                                // Non-terminal branches build the response model by hand. Total is
                                // the stored ApprovedAmount, and it becomes the amount on the void
                                // record.
                                pay = new PaymentResponseModel();
                                pay.PaymentId = orderPayment.Id;
                                pay.OrderId = orderPayment.OrderId;
                                pay.StationId = int.Parse(myRequest.Headers.Get("StationID"));
                                pay.OperatorId = uint.Parse(operatorData);
                                pay.Total = orderPayment.ApprovedAmount;
                                pay.Notes = orderPayments.Notes;

                                payment = ReturnGiftCardProcessing(pay, orderPayment);
                            }
                            else if (orderPayment.PaymentMethod == 7)
                            {
                                pay = new PaymentResponseModel();
                                pay.PaymentId = orderPayment.Id;
                                pay.OrderId = orderPayment.OrderId;
                                pay.StationId = int.Parse(myRequest.Headers.Get("StationID"));
                                pay.OperatorId = uint.Parse(operatorData);
                                pay.Total = orderPayment.ApprovedAmount;
                                pay.Notes = orderPayments.Notes;

                                payment = ReturnThirdPartyPaymentProcessing(pay, orderPayment);
                            }
                            else
                            {
                                pay = new PaymentResponseModel();
                                pay.PaymentId = orderPayment.Id;
                                pay.OrderId = orderPayment.OrderId;
                                pay.StationId = int.Parse(myRequest.Headers.Get("StationID"));
                                pay.OperatorId = uint.Parse(operatorData);
                                pay.Total = orderPayment.ApprovedAmount;
                                pay.Notes = orderPayments.Notes;

                                payment = ReturnProcessing(pay, orderPayment);
                            }

                            // The result is serialized before the notification and loyalty steps,
                            // so those steps cannot change the returned JSON. An exception thrown
                            // in them still turns the response into a 400.
                            string returnData = SerializeData(payment);

                            // Type 1 payments tied to an order trigger a notification whenever
                            // processing returned without throwing. This includes a null payment
                            // and a third-party void that came back with Status 0.
                            if (orderPayment.Type == 1)
                            {
                                if (orderPayment.OrderId != 0)
                                {
                                    NotifyClient((ulong)orderPayment.OrderId, orderPayments.TableId, operatorID, 1);
                                }
                            }

                            // Loyalty is reversed only for a completed void (Status 1). A null
                            // result or a third-party Status 0 skips it.
                            if (payment != null && payment.Status == 1)
                                ReturnLoyalty(orderPayment);

                            myResponse.WithContentType("application/json")
                                      .WithCORS()
                                      .WithCode(HttpStatusCode.OK);

                            GZipResponse(returnData, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Every failure ends here with a 400 and the raw exception message as the
                    // body, even though the content type is JSON. That includes parse errors,
                    // missing rows, and declined terminal replies raised by PaxProcessing.
                    myResponse.WithContentType("application/json")
                                 .WithCORS()
                                 .WithCode(HttpStatusCode.BadRequest);

                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            }, SimpleHTTP.Common.HttpMethods.Method.PUT.ToString());

            // GET handler on the same route. It uses the same validation and terminal path as PUT,
            // but it always sends EDC type ALL and has no branches for gift cards, third-party
            // payments or other methods. For those rows payment stays null, the reply is 200 with
            // a serialized null, and the notification below can still fire.
            Route.Add(route, (myRequest, myResponse, data) => {
                try
                {
                    using (Stream body = myRequest.InputStream) // here we have data
                    {
                        using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            paymentKey = myRequest.Headers.Get("paymentKey");
                            string json_string = reader.ReadToEnd();
                            OrderPayments orderPayments = JsonConvert.DeserializeObject<OrderPayments>(json_string);
                            PaymentModel model = new PaymentModel();
                            TerminalConfigModel config = new TerminalConfigModel();

                            uint operatorID = myRequest.Headers.Get("OperatorID") == null ? 0 : uint.Parse(myRequest.Headers.Get("OperatorID"));
                            string token = myRequest.Headers.Get("Authorization");
                            string operatorData = JWT_Token.GetToken(token);
                            string? stationID = myRequest.Headers.Get("StationID");
                            SettingStationLists? station = null;
                            SettingTerminalLists? terminal = null;

                            if (stationID == null) { throw new InvalidOperationException("No Station Selected!"); }

                            station = MySqlORM.DB.Select<SettingStationLists>().Where(s => s.Id == uint.Parse(stationID)).ToOne();

                            if (orderPayments.Id == 0) { throw new InvalidOperationException("No Payment ID Selected!"); }

                            OrderPayments orderPayment = MySqlORM.DB.Select<OrderPayments>().Where(o => o.Id == orderPayments.Id).ToOne();

                            if (orderPayment == null) { throw new InvalidOperationException("No Payment Item!"); }

                            PaymentResponseModel pay = null;
                            PaymentVoidLists payment = null;

                            if (orderPayment.PaymentMethod == 1 && !String.IsNullOrEmpty(orderPayment.RefNum))
                            {
                                terminal = MySqlORM.DB.Select<SettingTerminalLists>().Where(t => t.Id == orderPayments.Terminal).ToOne();

                                if (terminal.Manufacturer == null || terminal.Manufacturer == string.Empty) { throw new InvalidOperationException("No Manufacturer Selected!"); }


                                config.Ip = terminal.Ip;
                                config.Port = terminal.Port;
                                config.CommunicationType = terminal.CommunicationType.ToUpper();
                                config.TimeOut = terminal.TimeOut;
                                config.Manufacturer = terminal.Manufacturer;

                                model.config = config;
                                // Unlike the PUT handler, ExtralType is not consulted here.
                                model.EdcType = Payment.Enum.Pax.PaxEnums.EdcType.ALL.ToString("G").Replace('_', ' ');
                                model.TransType = Payment.Enum.Pax.PaxEnums.TransType.RETURN.ToString("G").Replace('_', ' ');
                                model.OrigRefNum = orderPayment.RefNum;
                                model.ECRRefNum = "1";

                                Payment.TerminalPayment myPayment = new Payment.TerminalPayment(model, config.Manufacturer, "");
                                dynamic terminalConnection = myPayment.getTerminal("payment");

                                if (terminalConnection != null)
                                {
                                    pay = terminalConnection.MakePayment();
                                    pay.PaymentId = orderPayments.Id;
                                    pay.OrderId = orderPayments.OrderId;
                                    pay.StationId = int.Parse(myRequest.Headers.Get("StationID"));
                                    pay.TerminalId = terminal.Id;
                                    pay.OperatorId = uint.Parse(operatorData);
                                    pay.Notes = orderPayments.Notes;

                                    switch (config.Manufacturer)
                                    {
                                        case "PAX":
                                            // get payment response
                                            payment = PaxProcessing(pay, orderPayment);
                                            break;
                                    }
                                }
                                else
                                {
                                    pay = null;
                                }

                            }

                            // payment is null here for every row that is not a method 1 payment
                            // with a RefNum, or when the terminal call was not dispatched.
                            string returnData = SerializeData(payment);

                            if (orderPayment.Type == 1)
                            {
                                if (orderPayment.OrderId != 0)
                                {
                                    NotifyClient((ulong)orderPayment.OrderId, orderPayments.TableId, operatorID, 1);
                                }
                            }

                            if (payment != null && payment.Status == 1)
                                ReturnLoyalty(orderPayment);

                            myResponse.WithContentType("application/json")
                                      .WithCORS()
                                      .WithCode(HttpStatusCode.OK);

                            GZipResponse(returnData, myRequest, myResponse);

                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json")
                                 .WithCORS()
                                 .WithCode(HttpStatusCode.BadRequest);

                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            }, SimpleHTTP.Common.HttpMethods.Method.GET.ToString());
        }


        /// <summary>
        /// Turns the terminal's reply into a void record. ResponseCode "1" is treated as approved.
        /// Any other code throws with the terminal's ResponseMessage, which the route returns as
        /// the 400 body, and no database change is made.
        /// </summary>
        private PaymentVoidLists PaxProcessing(PaymentResponseModel myEntity, OrderPayments orderPayment)
        {
            if (myEntity.ResponseCode == "1")
            {
                PaymentVoidLists myVoid = new PaymentVoidLists();
                myVoid.PaymentId = myEntity.PaymentId;
                myVoid.PaymentMethod = 1;
                myVoid.Station = myEntity.StationId;
                myVoid.OperatorId = myEntity.OperatorId;
                // The amount is the terminal's RequestedAmount passed through
                // PaxHelper.commaAmount, not the stored ApprovedAmount. RefNum, AuthCode, CardType
                // and the card number (ResponseData.BogusAccountNum) also come from the terminal
                // reply.
                myVoid.ApprovedAmount = PaxHelper.commaAmount(myEntity.ResponseData.RequestedAmount);
                myVoid.Notes = myEntity.Notes;
                myVoid.RefNum = myEntity.ResponseData.RefNum;
                myVoid.AuthCode = myEntity.ResponseData.AuthCode;
                myVoid.CardNum = myEntity.ResponseData.BogusAccountNum;
                myVoid.CardType = myEntity.ResponseData.CardType;
                myVoid.Status = 1;

                // All four steps share one transaction. CancelFees reads the row's Tips before the
                // Status update, and CheckPayment receives the object that was loaded before the
                // update ran.
                MySqlORM.DB.Transaction(() =>
                {
                    CancelFees(orderPayment);
                    // Status -1 marks the payment as voided. The update is keyed by the response
                    // model's PaymentId, which equals the stored row's Id because the row was
                    // found by that Id.
                    MySqlORM.DB.Update<OrderPayments>(myEntity.PaymentId).Set(p => p.Status == -1).ExecuteAffrows();
                    MySqlORM.DB.GetGuidRepository<PaymentVoidLists>().InsertOrUpdate(myVoid);
                    PaymentFunction.CheckPayment(orderPayment);
                });

                return myVoid;
            }
            else
            {
                throw new InvalidOperationException(myEntity.ResponseMessage);
            }
        }


        /// <summary>
        /// Voids payments that need no external call, meaning any method other than 3 and 7 that
        /// did not take the terminal path. It builds a void with Status 1 and the stored
        /// PaymentMethod, then runs the shared transaction. It has no failure branch of its own, so
        /// it completes unless a database call throws.
        /// </summary>
        private PaymentVoidLists ReturnProcessing(PaymentResponseModel myEntity, OrderPayments orderPayment)
        {
            PaymentVoidLists myVoid = new PaymentVoidLists();
            myVoid.PaymentId = myEntity.PaymentId;
            myVoid.PaymentMethod = orderPayment.PaymentMethod;
            myVoid.Station = myEntity.StationId;
            myVoid.OperatorId = myEntity.OperatorId;
            myVoid.ApprovedAmount = myEntity.Total;
            myVoid.Notes = myEntity.Notes;
            myVoid.Status = 1;

            MySqlORM.DB.Transaction(() =>
            {
                CancelFees(orderPayment);
                MySqlORM.DB.Update<OrderPayments>(myEntity.PaymentId).Set(p => p.Status == -1).ExecuteAffrows();
                MySqlORM.DB.GetGuidRepository<PaymentVoidLists>().InsertOrUpdate(myVoid);
                PaymentFunction.CheckPayment(orderPayment);
            });

            return myVoid;
        }

        /// <summary>
        /// Voids a payment through the third-party service. Status starts at 0 and is returned
        /// unchanged when there is no OrderThirdpartyPayments row for the payment or when the
        /// service reports failure. In those cases nothing in the database changes, and the route
        /// still answers 200 with the Status 0 record.
        /// </summary>
        private PaymentVoidLists ReturnThirdPartyPaymentProcessing(PaymentResponseModel myEntity, OrderPayments orderPayment)
        {
            PaymentVoidLists myVoid = new PaymentVoidLists();
            myVoid.PaymentId = myEntity.PaymentId;
            myVoid.PaymentMethod = 7;
            myVoid.Station = myEntity.StationId;
            myVoid.OperatorId = myEntity.OperatorId;
            myVoid.ApprovedAmount = myEntity.Total;
            myVoid.Notes = myEntity.Notes;
            myVoid.Status = 0; // response from third-party 

            // get record
            OrderThirdpartyPayments record = MySqlORM.DB.Select<OrderThirdpartyPayments>().Where(p => p.PaymentId == myVoid.PaymentId).ToOne();

            if (record == null) { return myVoid; }
            else
            {
                // Built with paymentKey, the field the route set from the request header before
                // dispatching. TransactionVoid receives the ReferenceId stored for this payment.
                ThirdPartyPay thirdpartypayment = new ThirdPartyPay(paymentKey);

                bool isvoided = thirdpartypayment.TransactionVoid(record.ReferenceId);

                if (isvoided)
                {
                    // Only a confirmed void from the service sets Status 1 and runs the local
                    // transaction.
                    myVoid.Status = 1; // success

                    MySqlORM.DB.Transaction(() =>
                    {
                        CancelFees(orderPayment);
                        MySqlORM.DB.Update<OrderPayments>(myEntity.PaymentId).Set(p => p.Status == -1).ExecuteAffrows();
                        MySqlORM.DB.GetGuidRepository<PaymentVoidLists>().InsertOrUpdate(myVoid);
                        PaymentFunction.CheckPayment(orderPayment);
                    });
                }

                return myVoid;
            }
        }

        /// <summary>
        /// Refunds a gift card payment by adding ApprovedAmount back to the card balance. The card
        /// is looked up locally inside the transaction. If it is missing and cloud sync is on for
        /// gift cards, it is fetched from the cloud and handled as cloud-only. A local history row
        /// of Type -1 is written for local cards, the payment is voided, and with sync on the
        /// refund is pushed to the cloud as a Type 3 transaction; sync failures are only logged.
        /// </summary>
        private PaymentVoidLists ReturnGiftCardProcessing(PaymentResponseModel myEntity, OrderPayments orderPayment)
        {
            PaymentVoidLists myVoid = new PaymentVoidLists();
            myVoid.PaymentId = myEntity.PaymentId;
            myVoid.PaymentMethod = 3;
            myVoid.Station = myEntity.StationId;
            myVoid.OperatorId = myEntity.OperatorId;
            myVoid.ApprovedAmount = myEntity.Total;
            myVoid.Notes = myEntity.Notes;
            myVoid.Status = 1;

            // Get local card info
            GiftCards? localCard = MySqlORM.DB.Select<GiftCards>().Where(c => c.Card == orderPayment.CardNum).ToOne();

            // Check if card exists in cloud if not found locally and cloud sync is enabled
            bool isCloudOnly = false;
            string? cloudGiftCardId = null;
            decimal cardBalance = 0;
            GiftCards? cardInfo = null;

            // Check if cloud sync is enabled for gift cards
            var cloudSettings = MySqlORM.DB.Select<SystemCloudSettings>().First();
            // Cloud sync counts as on only when all of these hold: a settings row exists, sync is
            // enabled, the "giftcard" component is enabled, and both AccessToken and MerchantId
            // are non-empty. A null settings row disables it.
            var isCloudSyncEnabled = cloudSettings != null &&
                                   cloudSettings.CloudSyncEnabled &&
                                   cloudSettings.IsComponentEnabled("giftcard") &&
                                   !string.IsNullOrEmpty(cloudSettings.AccessToken) &&
                                   !string.IsNullOrEmpty(cloudSettings.MerchantId);

            // All the code below, including the cloud calls, runs inside this transaction
            // callback. CancelFees runs before the card lookup, so the card errors raised below
            // occur inside the same transaction as the fee change.
            MySqlORM.DB.Transaction(() =>
            {
                CancelFees(orderPayment);
                // repo is used for the fresh lookup and, in the local branch, to save the updated
                // balance.
                var repo = MySqlORM.DB.GetRepository<GiftCards>();

                // Re-query within the transaction to ensure we have latest balance
                cardInfo = repo.Where(c => c.Card == orderPayment.CardNum).First();

                // If card not found locally, check cloud
                if (cardInfo == null && isCloudSyncEnabled)
                {
                    // The explicit not-found exception thrown in this try contains "Gift Card" in
                    // its message, so the catch rethrows it unchanged. Any other failure, such as
                    // a network error, is logged and replaced by a generic message saying the card
                    // was not found and the cloud check failed. Either way the route answers 400.
                    try
                    {
                        Logger.Info($"Gift card {orderPayment.CardNum} not found in local database for refund, trying cloud...");

                        string CloudBaseUrl = System.Configuration.ConfigurationManager.AppSettings["cloud_base_url"];
                        var cloudClient = new CloudHttpClient(cloudSettings, CloudBaseUrl);
                        var queryParams = new Dictionary<string, string>();

                        // The filter is sent as a JSON string: one EQ condition on CardNumber
                        // combined with And. The @ prefix is the C# escape for the reserved word,
                        // and the property is serialized as "operator".
                        queryParams["filter"] = JsonConvert.SerializeObject(new
                        {
                            logic = "And",
                            filters = new[]
                            {
                                new
                                {
                                    property = "CardNumber",
                                    @operator = "EQ",
                                    value = orderPayment.CardNum
                                }
                            }
                        });

                        // The async call is blocked on with GetAwaiter().GetResult(). Only the
                        // first item of the returned list is used.
                        var cloudResult = cloudClient.GetCloudListAsync<CloudGiftCardModel>("giftcards", 1, 1, queryParams).GetAwaiter().GetResult();

                        if (cloudResult?.Data?.List != null && cloudResult.Data.List.Count > 0)
                        {
                            var cloudCard = cloudResult.Data.List[0];
                            Logger.Info($"Found gift card in cloud with ID: {cloudCard.Id}");

                            // For a cloud-only card the new balance is the cloud balance plus the
                            // refund; for example, 12.00 + 5.00 = 17.00. That balance lives only
                            // on in-memory objects that are never saved locally, so the cloud
                            // learns of the refund only through the transaction sync below.
                            isCloudOnly = true;
                            cloudGiftCardId = cloudCard.Id;
                            // Add refund amount to current balance
                            cardBalance = cloudCard.Balance + orderPayment.ApprovedAmount;

                            // This GiftCards object exists only in memory. Its CloudId is the
                            // cloud card's Id, which the sync below reads through cloudGiftCardId.
                            cardInfo = new GiftCards
                            {
                                Card = cloudCard.CardNumber,
                                Amount = cardBalance,
                                Name = cloudCard.Name,
                                Phone = cloudCard.PhoneNumber,
                                Pin = cloudCard.Pin,
                                Status = (sbyte)cloudCard.Status,
                                Type = (sbyte)cloudCard.Type,
                                CloudId = cloudCard.Id
                            };
                        }
                        else
                        {
                            throw new InvalidOperationException("Gift Card Error! Card not found in local or cloud database for refund.");
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Exception(ex);
                        // Matching on the text "Gift Card" decides whether to rethrow or wrap, so
                        // any exception whose message contains that phrase passes through
                        // unchanged.
                        if (ex.Message.Contains("Gift Card"))
                            throw;
                        Logger.Error($"Error checking cloud for gift card {orderPayment.CardNum}: {ex.Message}");
                        throw new InvalidOperationException("Gift Card Error! Not found in local database and failed to check cloud for refund.");
                    }
                }
                else
                {
                    // Reached when the card exists locally or when cloud sync is off. A missing
                    // card with sync off throws here.
                    if (cardInfo == null)
                        throw new InvalidOperationException("Gift Card Error! Card not found for refund.");

                    // Add refund amount back to card balance
                    cardBalance = cardInfo.Amount + orderPayment.ApprovedAmount;
                    // A local balance of 20.00 plus a refunded 15.50 gives 35.50, which
                    // repo.Update writes back.
                    cardInfo.Amount = cardBalance;
                    repo.Update(cardInfo);
                }

                // Balance holds the card balance after the refund and Amount the refunded value.
                // Type -1 is the marker the cloud sync queries for again.
                GiftCardHistories cardHistory = new GiftCardHistories();
                cardHistory.Card = orderPayment.CardNum;
                cardHistory.Balance = cardBalance;
                cardHistory.Amount = orderPayment.ApprovedAmount;
                cardHistory.OrderId = orderPayment.OrderId;
                cardHistory.PaymentId = orderPayment.Id;
                cardHistory.Type = -1; // Refund type

                // Only local cards get a saved history row. A cloud-only card has no local Id, so
                // CardId is set to 0 and the row is never inserted.
                if (!isCloudOnly)
                {
                    cardHistory.CardId = cardInfo.Id;
                    MySqlORM.DB.GetRepository<GiftCardHistories>().Insert(cardHistory);
                }
                else
                {
                    cardHistory.CardId = 0; // Cloud-only card
                }

                // The payment void and CheckPayment follow the card update inside the same
                // transaction, in the same order as the other helpers.
                MySqlORM.DB.Update<OrderPayments>(myEntity.PaymentId).Set(p => p.Status == -1).ExecuteAffrows();
                MySqlORM.DB.GetGuidRepository<PaymentVoidLists>().InsertOrUpdate(myVoid);
                PaymentFunction.CheckPayment(orderPayment);

                // Sync gift card refund transaction to cloud if enabled
                if (isCloudSyncEnabled)
                {
                    // The sync runs inside the transaction callback, but its exceptions are caught
                    // here and only logged. A sync failure therefore does not make the callback
                    // throw or undo the local refund.
                    try
                    {
                        Logger.Info($"Syncing gift card refund transaction to cloud: Card: {orderPayment.CardNum}, Amount: {orderPayment.ApprovedAmount}");

                        var syncRepository = new SyncRepository();
                        var transactionClient = new GiftCardTransactionCloudClient();

                        string idempotencyKey;
                        GiftCardTransactionCloudModel transactionCloudModel;

                        if (isCloudOnly)
                        {
                            // A cloud-only refund has no local row. The idempotency key, the model
                            // Id and the local id passed to SyncAsync each come from a separate
                            // Guid.NewGuid() call.
                            idempotencyKey = syncRepository.GenerateIdempotencyKey("GiftCardTransaction", Guid.NewGuid().ToString(), Entity.Sync.SyncOperation.Create);
                            transactionCloudModel = new GiftCardTransactionCloudModel
                            {
                                Id = Guid.NewGuid().ToString(), // Generate unique ID for cloud
                                GiftCardId = cloudGiftCardId,
                                TransactionDate = DateTime.Now,
                                Amount = orderPayment.ApprovedAmount,
                                Type = 3, // Refund
                                OrderId = orderPayment.OrderId.ToString(),
                                PaymentId = orderPayment.Id.ToString(),
                                Description = $"Refund: Gift card payment voided",
                                MerchantId = cloudSettings.MerchantId,
                                StoreId = cloudSettings.StoreId,
                                CloudId = null
                            };
                        }
                        else
                        {
                            // For local cards with cloud reference
                            var historyRecord = MySqlORM.DB.Select<GiftCardHistories>()
                                .Where(h => h.PaymentId == orderPayment.Id && h.Type == -1)
                                .OrderByDescending(h => h.Id)
                                .First();

                            // The history row is read back as the newest Type -1 row for this
                            // payment, normally the one inserted above. Its Id keys both the
                            // idempotency key and the cloud model Id.
                            idempotencyKey = syncRepository.GenerateIdempotencyKey("GiftCardTransaction", historyRecord.Id.ToString(), Entity.Sync.SyncOperation.Create);

                            // Store history for updating cloud ID after sync
                            cardHistory = historyRecord;

                            // GiftCardId is the local card's CloudId. CloudId carries any cloud id
                            // already stored on the history row.
                            transactionCloudModel = new GiftCardTransactionCloudModel
                            {
                                Id = cardHistory.Id.ToString(),
                                GiftCardId = cardInfo.CloudId,
                                TransactionDate = DateTime.Now,
                                Amount = orderPayment.ApprovedAmount,
                                Type = 3, // Refund
                                OrderId = orderPayment.OrderId.ToString(),
                                PaymentId = orderPayment.Id.ToString(),
                                Description = $"Refund: Gift card payment voided",
                                MerchantId = cloudSettings.MerchantId,
                                StoreId = cloudSettings.StoreId,
                                CloudId = cardHistory.CloudId
                            };
                        }

                        // SyncAsync returns a success flag and the cloud id of the created
                        // transaction, and it is awaited synchronously.
                        var (success, transactionCloudId) = transactionClient.SyncAsync(
                            isCloudOnly ? Guid.NewGuid().ToString() : cardHistory.Id.ToString(),
                            transactionCloudModel,
                            Entity.Sync.SyncOperation.Create,
                            idempotencyKey
                        ).GetAwaiter().GetResult();

                        // Only local refunds store the returned cloud id and mark the history row
                        // Completed. A cloud-only success is only logged. A failure or an empty id
                        // is logged as an error, and the row is left as it was.
                        if (success && !string.IsNullOrEmpty(transactionCloudId) && !isCloudOnly)
                        {
                            // Update local transaction with cloud ID
                            MySqlORM.DB.Update<GiftCardHistories>()
                                .Where(h => h.Id == cardHistory.Id)
                                .Set(h => h.CloudId == transactionCloudId)
                                .Set(h => h.SyncStatus == Entity.Sync.SyncStatus.Completed)
                                .ExecuteAffrows();

                            Logger.Info($"Successfully synced gift card refund transaction {cardHistory.Id} to cloud with ID {transactionCloudId}");
                        }
                        else if (success && !string.IsNullOrEmpty(transactionCloudId) && isCloudOnly)
                        {
                            Logger.Info($"Successfully created cloud-only gift card refund transaction with cloud ID {transactionCloudId}");
                        }
                        else
                        {
                            Logger.Error("Failed to sync gift card refund transaction to cloud");
                        }
                    }
                    catch (Exception syncEx)
                    {
                        Logger.Exception(syncEx);
                        Logger.Error($"Cloud sync failed for gift card refund: {syncEx.Message}");
                    }
                }
            });

            return myVoid;
        }

        /// <summary>
        /// Reverses the loyalty entry tied to a voided payment. It looks for the LoyaltyPointsLogs
        /// row whose TransId equals the payment Id and whose Status is 1, and without such a row it
        /// does nothing. When the row exists, one transaction marks it -1 and adjusts the
        /// customer's points. The cloud update afterwards runs outside that transaction, and its
        /// failures are only logged.
        /// </summary>
        private void ReturnLoyalty(OrderPayments orderPayment)
        {
            var log = MySqlORM.DB.GetRepository<LoyaltyPointsLogs>().Where(l => l.TransId == orderPayment.Id).Where(l => l.Status == 1).ToOne();

            if(log != null)
            {
                // Check if cloud sync is enabled for loyalty
                var cloudSettings = MySqlORM.DB.Select<SystemCloudSettings>().First();
                // The same cloud gating as for gift cards, checked for the "loyalty" component.
                var isCloudSyncEnabled = cloudSettings != null &&
                                       cloudSettings.CloudSyncEnabled &&
                                       cloudSettings.IsComponentEnabled("loyalty") &&
                                       !string.IsNullOrEmpty(cloudSettings.AccessToken) &&
                                       !string.IsNullOrEmpty(cloudSettings.MerchantId);
                // Check if this is a placeholder customer
                var tmpCustomer = MySqlORM.DB.Select<LoyaltyCustomers>().Where(c => c.Id == log.CustomerId).ToOne();
                var isPlaceholderCustomer = tmpCustomer?.Id == 9999999;
                // The customer's CloudId is a fallback account id for the cloud call. A missing
                // customer row gives null here.
                var cloudAccountId = tmpCustomer?.CloudId;

                // The log is set to Status -1, then the customer balance moves by log.Point. For
                // PaymentMethod 4, Points goes up by that amount; for any other method, both
                // SalesPoints and Points go down. With Points 100 and log.Point 10, method 4
                // leaves 110, and any other method leaves 90 with SalesPoints also reduced by 10.
                // This adjustment does not depend on the log's Type.
                MySqlORM.DB.Transaction(() =>
                {
                    // update to void
                    MySqlORM.DB.Update<LoyaltyPointsLogs>().Set(t => t.TransId == orderPayment.Id).Set(l => l.Status == -1).Where(c => c.Id == log.Id).ExecuteAffrows();

                    // update customer points by sales
                    if (orderPayment.PaymentMethod == 4)
                    {
                        // update points balance
                        MySqlORM.DB.Update<LoyaltyCustomers>()
                            .Set(c => c.Points == c.Points + log.Point)
                            .Where(c => c.Id == log.CustomerId)
                            .ExecuteAffrows();
                    }

                    // update customer points by sales
                    if (orderPayment.PaymentMethod != 4)
                    {
                        // update sales points
                        MySqlORM.DB.Update<LoyaltyCustomers>()
                            .Set(c => c.SalesPoints == c.SalesPoints - log.Point)
                            .Set(c => c.Points == c.Points - log.Point)
                            .Where(c => c.Id == log.CustomerId)
                            .ExecuteAffrows();
                    }
                });

                // sync
                if (isCloudSyncEnabled)
                {
                    var loyaltyClient = new ralnoTia.Sync.Clients.LoyaltyTransactionCloudClient();
                    var syncRepository = new ralnoTia.Sync.Repositories.SyncRepository();

                    // Only two cloud cases send anything. A Type 1 log triggers a PUT to
                    // loyalty/account/points, and a Type 2 log that has a CloudId triggers a PATCH
                    // of the redemption status. Any other log sends nothing.
                    try
                    {
                        // For earned points (void the earning transaction)
                        if (log.Type == 1)
                        {
                            Logger.Info($"Voiding earned loyalty points for customer {log.CustomerId}, points: {log.Point}");

                            try
                            {
                                // The cloud base URL is read from the application's configuration.
                                string CloudBaseUrl = System.Configuration.ConfigurationManager.AppSettings["cloud_base_url"];
                                var cloudClient = new CloudHttpClient(cloudSettings, CloudBaseUrl);

                                // Use the standard account/points endpoint
                                string endpoint = "loyalty/account/points";
                                Logger.Info($"Using URL: {CloudBaseUrl}/{endpoint}");

                                // Prefer the CloudId from the log, then the customer's CloudId
                                string accountId = string.IsNullOrEmpty(log.CloudId) ? cloudAccountId ?? log.CustomerId.ToString() : log.CloudId;

                                // accountId prefers the log's CloudId, then the customer's
                                // CloudId, then the local CustomerId as text. point is log.Point
                                // cast to int and negated, so 10 points are sent as -10.
                                var pointsPayload = new
                                {
                                    accountId = accountId,
                                    point = -1 * (int)log.Point,  // Negative for deduction
                                    description = $"Order void/refund - Transaction #{orderPayment.Id}"
                                };

                                var payload = Newtonsoft.Json.JsonConvert.SerializeObject(pointsPayload);
                                Logger.Info($"Sending payload with accountId from log.CloudId: {payload}");

                                // Use PUT method for account/points endpoint
                                Logger.Info("Using PUT method for account/points endpoint");
                                // PutAsync receives the anonymous object; the serialized string
                                // above is used only for logging. The response body is read and
                                // logged whatever the status code.
                                var response = cloudClient.PutAsync(endpoint, pointsPayload).GetAwaiter().GetResult();

                                // Log detailed response information
                                var responseContent = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                                Logger.Info($"API Status Code: {(int)response.StatusCode} {response.StatusCode}");
                                Logger.Info($"API Response Content: {responseContent}");

                                // A non-success status is only logged, and the local point changes
                                // already committed stay in place.
                                if (response.IsSuccessStatusCode)
                                {
                                    Logger.Info($"Successfully deducted {log.Point} points from loyalty account {accountId}");
                                }
                                else
                                {
                                    Logger.Error($"Failed to deduct points from loyalty account. Status: {response.StatusCode}, Content: {responseContent}");
                                }
                            }
                            catch (Exception accountEx)
                            {
                                Logger.Exception(accountEx);
                                Logger.Error($"Exception while deducting points: {accountEx.Message}");
                            }
                        }
                        // For redeemed points (void the redemption transaction)
                        else if (log.Type == 2 && !string.IsNullOrEmpty(log.CloudId))
                        {
                            // The log.CloudId should contain the cloud redemption transaction ID
                            Logger.Info($"Voiding redeemed loyalty points for customer {log.CustomerId}, redemption ID: {log.CloudId}");

                            try
                            {
                                string CloudBaseUrl = System.Configuration.ConfigurationManager.AppSettings["cloud_base_url"];
                                var cloudClient = new CloudHttpClient(cloudSettings, CloudBaseUrl);

                                // Cancel/void the redemption transaction instead of deducting points
                                // This maintains the audit trail while reversing the redemption
                                string endpoint = $"loyalty/reward/redemption/{log.CloudId}/status";
                                Logger.Info($"Using URL: {CloudBaseUrl}/{endpoint}");

                                // Update status to "2" (Cancelled)
                                Logger.Info($"Sending status update: 2 (Cancelled)");
                                // Sends the value 2 as the new status of the redemption named by
                                // log.CloudId. No point amount is sent for this type.
                                var response = cloudClient.PatchAsync(endpoint, 2).GetAwaiter().GetResult();

                                // Log detailed response information
                                var responseContent = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                                Logger.Info($"API Status Code: {(int)response.StatusCode} {response.StatusCode}");
                                Logger.Info($"API Response Content: {responseContent}");

                                if (response.IsSuccessStatusCode)
                                {
                                    Logger.Info($"Successfully cancelled redemption {log.CloudId} for loyalty account {cloudAccountId ?? log.CustomerId.ToString()}");
                                }
                                else
                                {
                                    Logger.Error($"Failed to cancel redemption. Status: {response.StatusCode}, Content: {responseContent}");
                                }
                            }
                            catch (Exception acctEx)
                            {
                                Logger.Exception(acctEx);
                                Logger.Error($"Exception while cancelling redemption: {acctEx.Message}");
                            }
                        }
                    }
                    catch (Exception syncEx)
                    {
                        // Any exception that escapes the inner handlers is logged and swallowed,
                        // so the cloud step never turns the void response into an error.
                        Logger.Exception(syncEx);
                        Logger.Error($"Cloud sync failed for loyalty void: {syncEx.Message}");
                        // Continue even if sync fails
                    }
                }
            }
        }

        /// <summary>
        /// Removes a payment's tips from its order totals. Only Type 1 payments with Tips above
        /// zero change anything: the order's Tips drops by the payment's Tips, and so does the
        /// split's when SplitId is non-zero. For example, an order with 12 in tips and a voided
        /// payment carrying 4 ends at 8. Each caller runs it inside the void transaction, before
        /// the payment's Status is changed.
        /// </summary>
        private void CancelFees(Entity.Order.OrderPayments orderRecord)
        {
            if (orderRecord.Type == 1)
            {
                if (orderRecord.Tips > 0)
                {
                    MySqlORM.DB.Update<OrderLists>(orderRecord.OrderId).Set(o => o.Tips == o.Tips - orderRecord.Tips).ExecuteAffrows();

                    if (orderRecord.SplitId != 0)
                    {
                        MySqlORM.DB.Update<OrderSplitLists>(orderRecord.SplitId).Set(o => o.Tips == o.Tips - orderRecord.Tips).ExecuteAffrows();
                    }
                }

            }
        }

    }
}
