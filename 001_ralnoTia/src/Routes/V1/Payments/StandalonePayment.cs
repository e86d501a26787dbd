/*
 * Records a direct order payment, approved without a card terminal, for the station named in the
 * route, then applies its tips, split and loyalty effects. Direct parses the JSON body and request
 * headers, checks the optional Locked header, and builds a new OrderPayments record.
 * PaymentProcessing then fills the fixed approval fields and, in one transaction, inserts the
 * payment and updates order and split tips. Back in Direct, loyalty points are redeemed or earned,
 * PaymentFunction.CheckPayment runs, a client notification is started in the background, and the
 * gzipped result is written.
 */
using FreeSql;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Payment.Common.Pax;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Web;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using static Payment.Common.Pax.PaxHelper;

namespace ralnoTia.Routes.V1.Payments
{
    /// <summary>
    /// Direct payment for orders.
    /// </summary>
    public class StandalonePayment : BasePayment
    {
        /// <summary>
        /// Base path from GetRoutePath; the constructor appends the station segment to it.
        /// </summary>
        private string route;
        public StandalonePayment()
         { 
            route = GetRoutePath(this);
            // The {station} placeholder reaches Direct as data["station"], which decides the
            // station stored on the payment.
            Route.Add(route + "/{station}", Direct, SimpleHTTP.Common.HttpMethods.Method.POST.ToString()); 
       }
        /// <summary>
        /// Fills the fixed approval fields on orderPayment, inserts it, and adjusts order and split
        /// tips in one transaction, returning myEntity with the inserted row as ResponseModel.
        /// </summary>
        private object PaymentProcessing(Payment.Models.PaymentResponseModel myEntity, OrderPayments orderPayment)
        {
            try
            {
                orderPayment.OrderId = myEntity.OrderId;
                orderPayment.Station = myEntity.StationId;
                orderPayment.Terminal = myEntity.TerminalId;
                orderPayment.OperatorId = myEntity.OperatorId;
                // PaymentMethod is overwritten to 1 here, but Direct's loyalty branches test the
                // method from the request body, not this value.
                orderPayment.PaymentMethod = 1;
                orderPayment.Status = 1;
                orderPayment.AuthCode = "000000";
                orderPayment.RefNum = "";
                orderPayment.CardNum = "0";
                orderPayment.CardType = "";
                // Paid already had tips subtracted in Direct, so this restores the gross amount:
                // body Paid 25.00 and Tips 5.00 give Paid 20.00 and ApprovedAmount 25.00.
                orderPayment.ApprovedAmount = orderPayment.Paid + orderPayment.Tips;
                orderPayment.Signature = "";
                orderPayment.CardTag = "";
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }

            // Formatting with "0.00" gives at least "0.00", never "0", so commaAmount is applied
            // to every tip value, including zero.
            string amt = orderPayment.Tips.ToString("0.00");
            if (!string.IsNullOrEmpty(amt) && amt != "0")
            {
                orderPayment.Tips = PaxHelper.commaAmount(amt);
            }

            // Insert, order tip update and split updates run together so the stored payment and
            // the tip totals are committed as one unit.
            MySqlORM.DB.Transaction(() =>
            {
                OrderPayments op = MySqlORM.DB.GetGuidRepository<OrderPayments>().Insert(orderPayment);

                // Online tips replace the order's Tips while other tips are added to it: order
                // Tips 3 and payment Tips 2 give 2 in the first case and 5 in the second.
                if (orderPayment.Tips > 0 && orderPayment.IsOnlineTips == 1)
                {
                    MySqlORM.DB.Update<OrderLists>(myEntity.OrderId)
                        .Set(p => p.Tips == orderPayment.Tips)
                        .ExecuteAffrows();
                }
                else if (orderPayment.Tips > 0)
                {
                    MySqlORM.DB.Update<OrderLists>(myEntity.OrderId)
                        .Set(p => p.Tips + orderPayment.Tips)
                        .ExecuteAffrows();
                }

                if (orderPayment.SplitId != 0)
                {
                    // If no split row has this SplitId, item is null and reading item.Amount
                    // throws inside the transaction.
                    OrderSplitLists item = MySqlORM.DB.Select<OrderSplitLists>(orderPayment.SplitId).ToOne();

                    decimal needToPay = item.Amount;
                    // The sum runs in the same transaction after the insert, so it includes this
                    // payment: split Amount 30, earlier payments 10 and this one 20 give 30, which
                    // marks the split paid.
                    decimal havePaid = MySqlORM.DB.Select<OrderPayments>()
                        .Where(o => o.OrderId == orderPayment.OrderId)
                        .Where(o => o.SplitId == orderPayment.SplitId)
                        .Sum(o => o.ApprovedAmount);

                    if (havePaid >= needToPay)
                    {
                        MySqlORM.DB.Update<OrderSplitLists>()
                            .Set(o => o.Status == 1)
                            .Where(o => o.Id == orderPayment.SplitId)
                            .ExecuteAffrows();
                    }

                    // Split tips are added whether or not the split became fully paid.
                    MySqlORM.DB.Update<OrderSplitLists>()
                        .Where(s => s.Id == orderPayment.SplitId)
                        .Set(o => o.Tips + orderPayment.Tips)
                        .ExecuteAffrows();
                }

                // These are set only after every database step in the transaction has run without
                // throwing.
                myEntity.ResponseCode = "1";
                myEntity.ResponseMessage = "OK";
                myEntity.ResponseModel = op;
            });

            return myEntity;

        }
        /// <summary>
        /// Handles the POST. A WarningException yields 200 with its message; any other exception,
        /// including parse failures of the body, headers or token, yields 400 with the message.
        /// </summary>
        private void Direct(HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data)
        {
            try
            {
                using (Stream body = myRequest.InputStream)
                {
                    using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                    {
                        string content = reader.ReadToEnd();


                        // A body that deserializes to null makes the first use of payment throw,
                        // which ends in the 400 branch.
                        OrderPayments payment = JsonConvert.DeserializeObject<OrderPayments>(content);

                        Payment.Models.PaymentModel paymentModel = new Payment.Models.PaymentModel();
                        Payment.Models.TerminalConfigModel config = new Payment.Models.TerminalConfigModel();
                        // Locked check: If front-end sends Locked, verify order has not been locked (locked orders cannot be modified)
                        string locked = myRequest.Headers.Get("Locked");
                        // The Locked header must match the order's current Locked value; a
                        // mismatch or unknown order stops the request before anything is written.
                        if (locked != null)
                        {
                            OrderLists itm = MySqlORM.DB.Select<OrderLists>().Where(o => o.Id == payment.OrderId).Where(o => o.Locked == locked).ToOne();
                            if (itm == null) throw new WarningException("Order changed");
                        }
                        // Header operator id is used only for the notification; a missing header
                        // gives 0, a non-numeric one throws.
                        uint operatorID = myRequest.Headers.Get("OperatorID") == null ? 0 : uint.Parse(myRequest.Headers.Get("OperatorID"));
                        uint? loyaltyID = payment.LoyaltyID;

                        string token = myRequest.Headers["Authorization"];
                        // The operator stored on the payment comes from the Authorization token,
                        // not from the OperatorID header.
                        string tokenOperatorID = JWT_Token.GetToken(token);

                        string stationID = data["station"];
                        if (stationID == null)
                        {
                            throw new InvalidOperationException("No Station Selected!");
                        }

                        SettingStationLists station = MySqlORM.DB.Select<SettingStationLists>()
                            .Where(s => s.Id == (uint.Parse(stationID))).ToOne();


                        // The StationID header must parse as an int here even though Station is
                        // replaced by the route value just below.
                        OrderPayments myOrderPaymentEntity = new OrderPayments()
                        {
                            Type = payment.Type,
                            OrderId = payment.OrderId,
                            Station = int.Parse(myRequest.Headers.Get("StationID")),
                            PaymentMethod = payment.PaymentMethod,
                            Tax = payment.Tax,
                            Tips = payment.Tips,
                            Gratuity = payment.Gratuity,
                            Cdp = payment.Cdp,
                            DeliveryFee = payment.DeliveryFee,
                            ServiceFee = payment.ServiceFee,
                            Discount = payment.Discount,
                            DiscountTag = payment.DiscountTag,
                            Total = payment.Total,
                            OperatorId = uint.Parse(tokenOperatorID),
                            Paid = payment.Paid - payment.Tips,
                            Change = payment.Change,
                            SplitId = payment.SplitId,
                            IsOnlineTips = payment.IsOnlineTips,
                            ExtralType = payment.ExtralType
                        };
                        // The route's station wins over the StationID header for the stored
                        // record.
                        myOrderPaymentEntity.Station = int.Parse(stationID);

                        paymentModel.config = config;
                        paymentModel.Amount = myOrderPaymentEntity.Paid.ToString();
                        paymentModel.TipAmt = myOrderPaymentEntity.Tips.ToString("F0");
                        // Enum names are turned into display text by replacing underscores with
                        // spaces.
                        paymentModel.EdcType = Payment.Enum.Pax.PaxEnums.EdcType.Credit.ToString("G").Replace('_', ' ');
                        paymentModel.TransType = Payment.Enum.Pax.PaxEnums.TransType.SALE.ToString("G").Replace('_', ' ');
                        paymentModel.ECRRefNum = "";
                        // OrderId 0 skips the order lookup, so ServerId keeps its default and no
                        // notification is sent later.
                        if (payment.OrderId != 0)
                        {
                            OrderLists order = MySqlORM.DB.Select<OrderLists>(payment.OrderId).ToOne();
                            myOrderPaymentEntity.ServerId = order.OperatorId;
                        }

                        Payment.Models.PaymentResponseModel myEntity = new Payment.Models.PaymentResponseModel();
                        dynamic res = null;
                        myEntity.OrderId = myOrderPaymentEntity.OrderId;
                        // The response's StationId comes from the header, which can differ from
                        // the route station stored on the payment.
                        myEntity.StationId = int.Parse(myRequest.Headers.Get("StationID"));
                        myEntity.TerminalId = -1;
                        myEntity.OperatorId = uint.Parse(tokenOperatorID);
                        res = PaymentProcessing(myEntity, myOrderPaymentEntity);


                        // Serialized before the loyalty steps, so the response reflects only
                        // PaymentProcessing's result.
                        string resultObj = SerializeData(res);


                        // After PaymentProcessing, ApprovedAmount is Paid plus the processed tips,
                        // so points are earned on the gross amount.
                        decimal pointIn = myOrderPaymentEntity.ApprovedAmount;
                        // Loyalty earn when paid by Points; standalone path updates customer + log (no program earn loop).
                        if (payment.PaymentMethod == 4 && payment.LoyaltyID != null && payment.LoyaltyID > 0)
                        {
                            // Method 4 pays with points: a Type 2 log records the redemption and
                            // the customer's balance is reduced by the request's Points. TransId
                            // is read through dynamic dispatch on the returned response object.
                            LoyaltyPointsLogs loyaltyPointsLog = new LoyaltyPointsLogs()
                            {
                                Type = 2,
                                CustomerId = (uint)payment.LoyaltyID,
                                OrderId = myOrderPaymentEntity.OrderId,
                                Cost = payment.Paid,
                                Point = payment.Points,
                                Status = 1,
                                TransId = res.Id
                            };
                            MySqlORM.DB.Transaction(() =>
                            {
                                MySqlORM.DB.GetRepository<LoyaltyPointsLogs>().InsertOrUpdate(loyaltyPointsLog);
                                MySqlORM.DB.Update<LoyaltyCustomers>()
                                    .Set(c => c.Points == c.Points - payment.Points)
                                    .Where(c => c.Id == (uint)loyaltyID)
                                    .ExecuteAffrows();
                            });
                        }
                        // Earning applies to any other method, only when a loyalty customer is
                        // given and the gross amount is positive.
                        if (payment.PaymentMethod != 4 && payment.LoyaltyID != null && payment.LoyaltyID > 0 && pointIn > 0)
                        {
                            // Earning Points: Use real cash (paid + tips) to calculate

                            List<LoyaltyRules> all = MySqlORM.DB.Select<LoyaltyRules>().ToList();
                            LoyaltyRules first_only = all.Where(r => r.Key == "POINT").FirstOrDefault();
                            // Only the first rule keyed "POINT" is used, and only when its Status
                            // is 1.
                            if (first_only != null && first_only.Status == 1)
                            {
                                JObject jb = JObject.Parse(first_only.Data);
                                // The rate is Points per Value: with Points 1 and Value 10, a
                                // gross 25.00 gives 2.5, truncated to 2. A Value of 0 throws after
                                // the payment is already committed.
                                decimal rule = Convert.ToDecimal(jb["Points"]) / Convert.ToDecimal(jb["Value"]);
                                decimal points = pointIn * rule;
                                points = Math.Truncate(points);

                                LoyaltyPointsLogs loyaltyPointsLog = new LoyaltyPointsLogs()
                                {
                                    Type = 1,
                                    CustomerId = (uint)payment.LoyaltyID,
                                    OrderId = myOrderPaymentEntity.OrderId,
                                    Cost = pointIn,
                                    Point = points,
                                    Status = 1,
                                    TransId = myOrderPaymentEntity.Id
                                };
                                MySqlORM.DB.Transaction(() =>
                                {
                                    MySqlORM.DB.GetRepository<LoyaltyPointsLogs>().InsertOrUpdate(loyaltyPointsLog);
                                    // Earned points raise both the spendable Points and the
                                    // SalesPoints totals.
                                    MySqlORM.DB.Update<LoyaltyCustomers>()
                                        .Set(c => c.Points == c.Points + points)
                                        .Set(c => c.SalesPoints == c.SalesPoints + points)
                                        .Where(c => c.Id == (uint)loyaltyPointsLog.CustomerId)
                                        .ExecuteAffrows();
                                });
                            }
                        }

                        PaymentFunction.CheckPayment(myOrderPaymentEntity);
                        // Notification runs in the background; the response does not wait for it
                        // and its exceptions are not observed here.
                        _ = Task.Run(() =>
                        {
                            if (payment.OrderId != 0)
                            {
                                NotifyClient(payment.OrderId, payment.TableId, operatorID, 1);
                            }
                        });

                        myResponse.WithContentType("application/json");
                        myResponse.WithCORS();
                        myResponse.WithCode(HttpStatusCode.OK);
                        GZipResponse(resultObj, myRequest, myResponse);
                    }
                }
            }
            catch (WarningException se)
            {
                myResponse.WithContentType("application/json");
                myResponse.WithCORS();
                myResponse.WithCode(HttpStatusCode.OK);
                GZipResponse(se.Message, myRequest, myResponse);
            }
            catch (Exception e)
            {
                // Errors raised after PaymentProcessing, such as in loyalty or CheckPayment, still
                // return 400 though the payment row was already inserted.
                myResponse.WithContentType("application/json");
                myResponse.WithCORS();
                myResponse.WithCode(HttpStatusCode.BadRequest);
                GZipResponse(e.Message, myRequest, myResponse);
            }
        }
    }
}
