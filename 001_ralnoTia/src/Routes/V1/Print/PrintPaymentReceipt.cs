/*
 * Handles a POST request that prints a receipt for an order's payments or for a gift card sale.
 * The handler parses the JSON body and passes it to PaymentReceipt. PaymentReceipt loads the
 * order, items and payments from the database according to PaymentType and PaymentMethod, then the
 * station named by the StationID header and that station's receipt printer. Printing runs on a
 * background task against each printer name that matches the configured receipt printer, while the
 * request is answered at once with 200 and an empty body. Any exception thrown before that point
 * becomes a 400 response carrying the exception message.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Printing;
using System.Threading.Tasks;
using FreeSql;
using FreeSql.Internal;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using SimpleHTTP.Common;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Entity.User;
using ralnoTia.GlobalCache;
using ralnoTia.Models;
using ralnoTia.PrintTemplate;

namespace ralnoTia.Routes.V1.Print {
    public class PrintPaymentReceipt : BaseRoute {
        private string route;

        /// <summary>
        /// Registering in the constructor makes the route available as soon as an instance exists;
        /// the path comes from GetRoutePath for this type and only POST is bound.
        /// </summary>
        public PrintPaymentReceipt() {
            route = GetRoutePath(this);
            SimpleHttp.Route.Add(route, new SimpleHttp.HttpAction(Handler), HttpMethods.Method.POST.ToString());
        }

        /// <summary>
        /// Reads the whole body as text using the request's encoding and parses it to a JObject;
        /// malformed JSON, a failed query or a thrown check inside PaymentReceipt all land in the
        /// catch below.
        /// </summary>
        private void Handler(HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data) {
            try {
                using (Stream body = myRequest.InputStream) {
                    using (StreamReader streamReader = new StreamReader(body, myRequest.ContentEncoding)) {
                        string json = streamReader.ReadToEnd();
                        JObject jObject = JsonConvert.DeserializeObject<JObject>(json);
                        this.PaymentReceipt(myRequest, myResponse, data, jObject);
                    }
                }
            } catch (Exception ex) {
                // Errors are reported as status 400 with the exception message as the body, sent
                // through GZipResponse.
                myResponse.WithContentType("application/json");
                myResponse.WithCORS();
                myResponse.WithCode(HttpStatusCode.BadRequest);
                GZipResponse(ex.Message, myRequest, myResponse);
            }
        }

        private void PaymentReceipt(HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data, JObject myParams) {
            // TryParse leaves the value at 0 when a field is missing or not an unsigned integer,
            // and 0 is treated below as not given for SplitId and PaymentId. For example PaymentId
            // "abc" gives 0, so no single payment is selected.
            uint.TryParse(myParams.GetValue("PaymentMethod")?.ToString(), out var paymentMethod);
            uint.TryParse(myParams.GetValue("PaymentType")?.ToString(), out var paymentType);
            uint.TryParse(myParams.GetValue("SplitId")?.ToString(), out var splitId);
            uint.TryParse(myParams.GetValue("OrderId")?.ToString(), out var orderId);
            uint.TryParse(myParams.GetValue("PaymentId")?.ToString(), out var paymentId);
            string spliteOrderTitle = myParams.GetValue("SplitTitle") == null ? "" : myParams.GetValue("SplitTitle").ToString();
            string requestHeader = myRequest.Headers.Get("Authorization");
            // For gift card receipts this token text is later parsed as a numeric user id, so a
            // non-numeric token makes uint.Parse throw there.
            string token = JWT_Token.GetToken(requestHeader);
            string stationId = myRequest.Headers.Get("StationID");
            SettingTerminalLists myTerminalProfile = null;
            SettingStationLists myStation = null;
            // A missing StationID header stops the request with a 400 before any query runs;
            // uint.Parse below still throws if the header is not a number.
            if (stationId == null) {
                throw new InvalidOperationException("No Station Selected!");
            }
            myStation = (from s in MySqlORM.DB.Select<SettingStationLists>()
                where s.Id == uint.Parse(stationId)
                select s).ToOne();
            OrderListModel order = new OrderListModel {
                RequestParams = myParams
            };
            // PaymentType 1 prints against a stored order, and PaymentType 2 with a nonzero
            // PaymentId prints a gift card sale from a built order. Any other combination leaves
            // the model without an order, items or payments and goes straight to the station and
            // printer steps.
            if (paymentType == 1) {
                order.PaymentType = 1;
                OrderLists myOrder = (from ul in MySqlORM.DB.Select<OrderLists>()
                    where ul.Id == orderId
                    select ul).ToOne();
                order.Order = myOrder;
                // For a split order the split named by SplitId must exist, and that split's own
                // item rows are loaded only when ItemSplit is positive.
                if (myOrder != null && myOrder.IsSplit > 0) {
                    OrderSplitLists orderSplitLists = (from ul in MySqlORM.DB.Select<OrderSplitLists>()
                        where ul.Id == splitId
                        select ul).ToOne();
                    if (orderSplitLists == null) {
                        throw new InvalidOperationException("Order Error!");
                    }

                    order.OrderSplit = orderSplitLists;
                    if (orderSplitLists.ItemSplit > 0) {
                        order.OrderSplitItems = MySqlORM.DB.Select<OrderSplitItemLists>().Where(s => s.SplitId == orderSplitLists.Id).Include(s => s.Item).ToList();
                    }
                }

                // Items with Status -1 are left out, as are additionals with Status -1, and items
                // keep their Sort order.
                List<OrderItems> items = MySqlORM.DB.Select<OrderItems>().Where(item => item.OrderId == myOrder.Id).Where(i => i.Status != -1).OrderBy(s => s.Sort).IncludeMany(item => item.Additionals.Where(additonal => additonal.ParentId == item.Id).Where((OrderItemAdditionals addistional) => addistional.Status != -1)).ToList();
                order.Items = items;
                // Card payments (methods 1 and 6) are limited to active rows (Status 1) of type 1
                // for the order, narrowed to the split when SplitId is given. Each Where adds its
                // condition to the same query object, so no reassignment is needed.
                if (paymentMethod == 1 || paymentMethod == 6) {
                    ISelect<OrderPayments> orderPaymentsCollection = MySqlORM.DB.Select<OrderPayments>();
                    orderPaymentsCollection.Include(p => p.SignatureImage);
                    orderPaymentsCollection.Where(b => b.Type == 1);
                    orderPaymentsCollection.Where(item => item.OrderId == orderId);
                    if (splitId != 0) {
                        orderPaymentsCollection.Where(item => item.SplitId == splitId);
                    }

                    orderPaymentsCollection.Where(item => item.Status == 1);
                    // The count is taken before the PaymentId filter, so MultiPayment reports
                    // whether the order or split has more than one such payment even when only one
                    // is printed. Example: two active payments and PaymentId 7 give MultiPayment
                    // true and a Payments list holding only payment 7.
                    if (orderPaymentsCollection.Count() > 1) {
                        order.MultiPayment = true;
                    }

                    if (paymentId != 0) {
                        orderPaymentsCollection.Where(item => item.Id == paymentId);
                    }

                    List<OrderPayments> payments = orderPaymentsCollection.ToList();
                    order.Payments = payments;
                }

                // Method 2 uses the same count-then-narrow order, but without the status, split or
                // signature image conditions.
                if (paymentMethod == 2) {
                    ISelect<OrderPayments> orderPaymentsQuery = MySqlORM.DB.Select<OrderPayments>();
                    orderPaymentsQuery.Where(b => b.Type == 1);
                    orderPaymentsQuery.Where(item => item.OrderId == orderId);
                    if (orderPaymentsQuery.Count() > 1) {
                        order.MultiPayment = true;
                    }

                    if (paymentId != 0) {
                        orderPaymentsQuery.Where(item => item.Id == paymentId);
                    }

                    List<OrderPayments> payments2 = orderPaymentsQuery.ToList();
                    order.Payments = payments2;
                }

                if (paymentMethod == 3) {
                    ISelect<OrderPayments> orderPaymentsEntityProvider = MySqlORM.DB.Select<OrderPayments>();
                    orderPaymentsEntityProvider.Where(b => b.Type == 1);
                    orderPaymentsEntityProvider.Where(item => item.OrderId == orderId);
                    if (orderPaymentsEntityProvider.Count() > 1) {
                        order.MultiPayment = true;
                    }

                    if (paymentId != 0) {
                        orderPaymentsEntityProvider.Where(item => item.Id == paymentId);
                    }

                    List<OrderPayments> myPayments = orderPaymentsEntityProvider.ToList();
                    List<OrderPayments> orderPayments = new List<OrderPayments>();
                    // For method 3, a positive RefNum is read as a gift card history id and that
                    // history is attached to the payment; a RefNum that is not an integer makes
                    // int.Parse throw, ending the request with 400.
                    foreach (OrderPayments payment in myPayments) {
                        if (payment.RefNum != null && int.Parse(payment.RefNum) > 0) {
                            GiftCardHistories giftCard = (from g in MySqlORM.DB.Select<GiftCardHistories>()
                                where g.Id == uint.Parse(payment.RefNum)
                                select g).ToOne();
                            if (giftCard != null) {
                                payment.GiftCardHistory = giftCard;
                            }
                        }

                        orderPayments.Add(payment);
                    }

                    order.Payments = orderPayments;
                }
            } else if (paymentType == 2 && paymentId != 0) {
                // A gift card sale has no stored order, so the type 2 payment with this id is
                // loaded and a one-item order is built from its gift card history.
                order.PaymentType = 2;
                ISelect<OrderPayments> orderPaymentsSelect = MySqlORM.DB.Select<OrderPayments>();
                orderPaymentsSelect.Where(b => b.Type == 2);
                orderPaymentsSelect.Where(p => p.Id == paymentId);
                OrderPayments myPayment = orderPaymentsSelect.ToOne();
                // A missing payment ends the method here, so nothing is printed and the status and
                // body set at the end are not written.
                if (myPayment == null) {
                    return;
                }

                List<OrderPayments> orderPayments2 = new List<OrderPayments>();
                GiftCardHistories myGiftCard = (from g in MySqlORM.DB.Select<GiftCardHistories>()
                    where g.PaymentId == myPayment.Id
                    select g).ToOne();
                if (myGiftCard != null) {
                    myPayment.GiftCardHistory = myGiftCard;
                }

                orderPayments2.Add(myPayment);
                order.Payments = orderPayments2;
                order.Station = myStation;
                // Id 0 marks this built order, and the printing step checks it to add a second
                // receipt for method 1. Subtotal and total both equal the card price, and the
                // operator id and server tag come from the user id in the token.
                OrderLists orderLists = new OrderLists();
                orderLists.Id = 0;
                orderLists.OrderType = 0;
                orderLists.TicketNum = "0";
                orderLists.Subtotal = myGiftCard.Price;
                orderLists.Total = myGiftCard.Price;
                orderLists.CreatedAt = DateTime.Now;
                orderLists.OperatorId = uint.Parse(token);
                orderLists.ServerTag = MySqlORM.DB.Select<UserList>().Where(u => u.Id == int.Parse(token)).ToOne(u => u.Name);
                orderLists.Station = myStation.Name;
                // The single line item carries the card in its name: a card 1234 priced 50 gives
                // "Gift Card (1234)" with quantity 1, price 50 and total 50.
                List<OrderItems> items2 = new List<OrderItems> { new OrderItems() {
                        ItemName = $"Gift Card ({myGiftCard.Card})", Total = myGiftCard.Price, Price = myGiftCard.Price, ItemType = 1,
                        ItemId = 0, Quantity = 1
                    }
                };
                orderLists.Items = items2;
                order.Order = orderLists;
                order.Items = items2;
            }

            if (stationId == null) {
                throw new InvalidOperationException("No Station Selected!");
            }

            // The station is loaded again here and must exist for every payment type before a
            // printer can be chosen.
            myStation = (from s in MySqlORM.DB.Select<SettingStationLists>()
                where s.Id == uint.Parse(stationId)
                select s).ToOne();
            if (myStation == null) {
                throw new InvalidOperationException("No Station!");
            }

            // Only method 1 needs a terminal profile, found through the station's Terminal field;
            // every other method prints with a null profile.
            if (paymentMethod == 1) {
                myTerminalProfile = (from t in MySqlORM.DB.Select<SettingTerminalLists>()
                    where (long?)t.Id == (long?)myStation.Terminal
                    select t).ToOne();
                if (myTerminalProfile == null) {
                    throw new InvalidOperationException("No Terminal Selected!");
                }
            } else {
                myTerminalProfile = null;
            }

            order.Station = myStation;
            // The printer comes from the cached settings list and must be both the station's
            // receipt printer and of Type 1.
            SettingPrinterLists receiptPrinter = SettingListCache.SettingPrinterLists.Find((SettingPrinterLists p) => p.Id == myStation.ReceiptPrinter && p.Type == 1);
            if (receiptPrinter != null) {
                // Printing is queued on a background task, so the 200 below is sent without
                // waiting for it; failures inside the task happen after the response and do not
                // change it.
                Task.Run(delegate {
                    LocalPrintServer localPrintServer = new LocalPrintServer();
                    PrintQueueCollection printQueueCollection = localPrintServer.GetPrintQueues(new EnumeratedPrintQueueTypes[2] {
                        EnumeratedPrintQueueTypes.Local,
                        EnumeratedPrintQueueTypes.Connections
                    });
                    // The candidate names are the serial port names followed by the local and
                    // connected print queue names.
                    List<string> list = new List<string>();
                    string[] portNames = System.IO.Ports.SerialPort.GetPortNames();
                    for (int j = 0; j < portNames.Length; j++) {
                        list.Add(portNames[j]);
                    }

                    foreach (PrintQueue item in printQueueCollection) {
                        list.Add(item.Name);
                    }

                    // Each list entry equal to the trimmed configured name produces a print, so a
                    // name present both as a port and as a queue matches twice.
                    foreach (string item2 in list) {
                        if (!(item2 == receiptPrinter.PrinterName.Trim())) {
                            continue;
                        }

                        // Method 1 builds a payment receipt with the terminal profile, plus a
                        // plain receipt when the order is a built gift card order (Id 0); every
                        // other method builds only the plain receipt.
                        if (paymentMethod == 1) {
                            new PaymentReceiptTemplate(order, receiptPrinter, myTerminalProfile);
                            if (order.Order.Id == 0) {
                                new ReceiptTemplate(order, receiptPrinter);
                            }
                        } else {
                            new ReceiptTemplate(order, receiptPrinter);
                        }
                    }
                });
            } else {
                throw new InvalidOperationException("No Printer!");
            }

            // Success returns 200 with an empty text body.
            myResponse.WithContentType("application/json");
            myResponse.WithCORS();
            myResponse.WithCode(HttpStatusCode.OK);
            myResponse.AsText("");
        }
    }
}
