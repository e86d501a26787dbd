/*
 * Handles a POST that fetches or creates a third-party QR-code payment for one order payment and
 * prints a QR-code receipt for it. Request values come from a JSON body plus the paymentKey,
 * OperatorID and StationID headers. The order, its items, optional split data and the matching
 * payment rows are gathered into an OrderListModel. An existing OrderThirdpartyPayments row for
 * the payment is reused; otherwise ThirdPartyPay creates a QR code and a new row is stored.
 * Printing runs in a background task on the station's receipt printer, and the response is the
 * serialized third-party payment row.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using SimpleHttp;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Models;
using ralnoTia.Entity.Common;
using ralnoTia.ThirdPartyPayments;
using ralnoTia.PrintTemplate;
using ralnoTia.GlobalCache;
using System.Printing;
using System.IO.Ports;
using System.Threading.Tasks;
using static SimpleHTTP.Common.HttpMethods;

namespace ralnoTia.Routes.V1.Print
{
    public class PrintQRCodeReceipt : BaseRoute
    {

        private string route;

        public PrintQRCodeReceipt()
        {
            route = GetRoutePath(this);
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // The body is read whole using the request's content encoding and parsed as
                    // one JSON object. Invalid JSON, or an empty body that yields no object, ends
                    // in the 400 path.
                    using (Stream stream = myRequest.InputStream)
                    {
                        using (StreamReader stmReader = new StreamReader(stream, myRequest.ContentEncoding))
                        {
                            // paymentKey is passed unchanged to the ThirdPartyPay constructor
                            // further down.
                            string paymentKey = myRequest.Headers.Get("paymentKey");

                            string body = stmReader.ReadToEnd();
                            JObject J = JsonConvert.DeserializeObject<JObject>(body);
                            OrderThirdpartyPayments thirdPartyPayment = null;
                            // Each optional value defaults to 0, or an empty string, when absent.
                            // A value that is present but non-numeric makes uint.Parse or
                            // decimal.Parse throw, ending in a 400.
                            uint operatorId = myRequest.Headers.Get("OperatorID") == null ? 0 : uint.Parse(myRequest.Headers.Get("OperatorID"));
                            uint paymentMethod = J.GetValue("PaymentMethod") == null ? 0 : uint.Parse(J.GetValue("PaymentMethod").ToString());
                            uint paymentType = J.GetValue("PaymentType") == null ? 0 : uint.Parse(J.GetValue("PaymentType").ToString());

                            uint splitId = J.GetValue("SplitId") == null ? 0 : uint.Parse(J.GetValue("SplitId").ToString());
                            uint orderId = J.GetValue("OrderId") == null ? 0 : uint.Parse(J.GetValue("OrderId").ToString());
                            uint paymentId = J.GetValue("PaymentId") == null ? 0 : uint.Parse(J.GetValue("PaymentId").ToString());
                            string splitTitle = J.GetValue("SplitTitle") == null ? "" : J.GetValue("SplitTitle").ToString();

                            decimal QRPayAmount = J.GetValue("QRPayAmount") == null ? 0 : decimal.Parse(J.GetValue("QRPayAmount").ToString());

                            // This is true only when Print is present and parses as true; a Print
                            // value other than true or false throws from bool.Parse. When true, it
                            // bypasses the order-type filter applied at printing.
                            bool? forcePrintReceipt = J.GetValue("Print") != null && bool.Parse(J.GetValue("Print").ToString());
                            // With PaymentId 0 nothing is loaded, created or printed, and the
                            // response carries the still-null thirdPartyPayment.
                            if (paymentId == 0)
                            {
                                // PaymentId cannot is 0
                            }
                            else
                            {
                                // The model carries the raw request JSON and the QR amount
                                // alongside the order data assembled below.
                                OrderListModel order = new OrderListModel();
                                order.RequestParams = J;
                                order.IsQRCode = true;
                                order.QRPayAmount = QRPayAmount;

                                OrderLists myOrder = MySqlORM.DB.Select<OrderLists>()
                                    .Where(ul => ul.Id == orderId)
                                    .ToOne();
                                order.Order = myOrder;
                                // Get Order Items
                                List<OrderItems> items = MySqlORM.DB.Select<OrderItems>()
                                    .Where(item => item.OrderId == myOrder.Id)
                                    .Where(i => i.Status != -1)
                                    .OrderByDescending(s => s.Course)
                                    .OrderBy(s => s.Sort)
                                    .IncludeMany(item => item.Additionals.Where(additonal => additonal.ParentId == item.Id)).ToList();
                                // Items with Status -1 are left out, and each item's additionals
                                // are loaded with it, limited to those whose ParentId is that
                                // item's Id.
                                order.Items = items;

                                // If order IsSplit is not False, append SplitItems to Data
                                if (myOrder.IsSplit > 0 && splitId != 0)
                                {
                                    // Split data is attached only when the order is split and the
                                    // request names a split; a split ID with no row fails with
                                    // Order Error!.
                                    OrderSplitLists myOrderSplits = MySqlORM.DB.Select<OrderSplitLists>()
                                        .Where(ul => ul.Id == splitId)
                                        .ToOne();
                                    if (myOrderSplits == null) throw new InvalidOperationException("Order Error!");
                                    order.OrderSplit = myOrderSplits;

                                    // Check Payment Type
                                    if (myOrderSplits.ItemSplit > 0)
                                    { // Item Split
                                        List<OrderSplitItemLists> orderSplitItems = new List<OrderSplitItemLists>();
                                        // For item splits, each split item is loaded with its
                                        // order item, mapped through MapperCopy and given the
                                        // additionals whose ParentId is that item's Id. Other
                                        // split kinds carry only the OrderSplit row.
                                        List<OrderSplitItemLists> itemSplits = MySqlORM.DB.Select<OrderSplitItemLists>()
                                            .Where(s => s.SplitId == myOrderSplits.Id)
                                            .Include(s => s.Item).ToList();
                                        foreach (var item in itemSplits)
                                        {
                                            OrderSplitItemLists item1 = item.MapperCopy<OrderSplitItemLists, OrderSplitItemLists>();
                                            List<OrderItemAdditionals> additionals = MySqlORM.DB.Select<OrderItemAdditionals>()
                                                .Where(a => a.ParentId == item.Item.Id).ToList();
                                            item1.Item.Additionals = additionals;
                                            orderSplitItems.Add(item1);
                                        }
                                        order.OrderSplitItems = orderSplitItems;
                                    }
                                }

                                // Each Where is called on the same select without reassigning it,
                                // so the conditions add up. The result is Status 1 rows of Type 1
                                // for this order and this payment ID, plus this split when one is
                                // given.
                                var query = MySqlORM.DB.Select<OrderPayments>();
                                query.Where(b => b.Type == 1);
                                query.Where(item => item.OrderId == orderId);
                                if (paymentId != 0) query.Where(item => item.Id == paymentId);
                                if (splitId != 0) query.Where(item => item.SplitId == splitId);
                                query.Where(item => item.Status == 1);

                                List<OrderPayments> list = query.ToList();

                                List<OrderPayments> payments = new List<OrderPayments>();
                                foreach (var payment in list)
                                {
                                    // A RefNum that parses to a positive int is used as a
                                    // GiftCardHistories ID. "15" attaches history 15 if it exists,
                                    // "0" attaches none, and a non-numeric RefNum throws and fails
                                    // the request.
                                    if (!string.IsNullOrEmpty(payment.RefNum) && int.Parse(payment.RefNum) > 0)
                                    {
                                        GiftCardHistories myHistory = MySqlORM.DB.Select<GiftCardHistories>()
                                            .Where(g => g.Id == uint.Parse(payment.RefNum))
                                            .ToOne();
                                        if (myHistory != null) payment.GiftCardHistory = myHistory;
                                    }
                                    payments.Add(payment);
                                }
                                order.Payments = payments;

                                // Get Current Station Info
                                string stationID = myRequest.Headers.Get("StationID");
                                SettingStationLists myStation = null;
                                // The StationID header is checked only after the order data is
                                // loaded. It must name an existing station, whose ReceiptPrinter
                                // picks the printer later.
                                if (stationID == null) throw new InvalidOperationException("No Station Selected!");
                                myStation = MySqlORM.DB.Select<SettingStationLists>()
                                    .Where(s => s.Id == uint.Parse(stationID))
                                    .ToOne();
                                if (myStation == null) throw new InvalidOperationException("No Station!");

                                // 1. Check Already Exist QRPay Data
                                OrderThirdpartyPayments tp = MySqlORM.DB.Select<OrderThirdpartyPayments>()
                                    .Where(p => p.PaymentId == paymentId)
                                    .ToOne();

                                // The stored QR payment is looked up by PaymentId alone, so a
                                // repeated request for the same payment reuses that row, and the
                                // QRPayAmount sent with it is not stored again.
                                ThirdPartyPay thirdPartyPay = new ThirdPartyPay(paymentKey);
                                if (tp == null)
                                {
                                    // A new QR code is requested with the order ID, payment ID and
                                    // amount. Only a non-null result leads to a stored row holding
                                    // the provider response and reference ID; otherwise
                                    // thirdPartyPayment stays null and nothing is printed.
                                    order.QRCode = thirdPartyPay.GetQRCode(order.Order.Id, paymentId, QRPayAmount);
                                    if (order.QRCode != null)
                                    { // Creat QRCode Payment Data
                                        OrderThirdpartyPayments tpp = new OrderThirdpartyPayments()
                                        {
                                            Amount = QRPayAmount,
                                            OrderId = orderId,
                                            SplitId = splitId,
                                            PaymentId = paymentId,
                                            ResponseData = thirdPartyPay.Response(),
                                            ReferenceId = thirdPartyPay.GetReferenceId(),
                                        };
                                        thirdPartyPayment = MySqlORM.DB.GetGuidRepository<OrderThirdpartyPayments>().InsertOrUpdate(tpp);
                                    }
                                }
                                else
                                { // Get Payment Info From Database.
                                    // For an existing row, the QR code is rebuilt from the
                                    // qrcodeUrl field of the saved ResponseData instead of being
                                    // requested anew. The row is then read back by the same
                                    // PaymentId for the response.
                                    JObject jsonObj = (JObject)JsonConvert.DeserializeObject(tp.ResponseData);
                                    order.QRCode = thirdPartyPay.GetQRCode(jsonObj["qrcodeUrl"].ToString());
                                    thirdPartyPayment = MySqlORM.DB.Select<OrderThirdpartyPayments>()
                                         .Where(p => p.PaymentId == tp.PaymentId)
                                         .ToOne();
                                }

                                // Nothing is printed when a new QR code could not be created
                                if (tp != null || order.QRCode != null)
                                {
                                    // The printer must appear in the cached list with the
                                    // station's ReceiptPrinter ID and Type 1. Otherwise No
                                    // Printer! returns a 400, though any new third-party row has
                                    // already been saved.
                                    SettingPrinterLists receiptPrinter = SettingListCache.SettingPrinterLists.Find(p => p.Id == myStation.ReceiptPrinter && p.Type == 1);
                                    if (receiptPrinter != null)
                                    {
                                        // The print work runs on a task that is not awaited, so
                                        // the response goes out without waiting, and exceptions
                                        // inside the task never reach the catch below.
                                        Task.Run(() =>
                                        {
                                            // receiptList is a comma-separated list of order
                                            // types, found by config title without regard to case.
                                            string receiptList = SettingListCache.SettingConfigOptions.Find(c => c.Title.ToLower() == "receiptList".ToLower()).Value;
                                            string[] receiptArray = receiptList.Split(',');

                                            LocalPrintServer printServer = new LocalPrintServer();
                                            PrintQueueCollection printQueues = printServer.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });

                                            List<string> printers = new List<string>();

                                            // Candidate names are every serial port name followed
                                            // by every local and connected print queue name.
                                            string[] coms = SerialPort.GetPortNames();
                                            foreach (string com in coms)
                                            {
                                                printers.Add(com);
                                            }

                                            foreach (PrintQueue printQueue in printQueues)
                                            {
                                                printers.Add(printQueue.Name);
                                            }

                                            // Generate a Receipt of QRCode Payment
                                            foreach (string printerItem in printers)
                                            {
                                                // Unless printing is forced, a non-empty receiptList
                                                // limits printing to the listed order types. With
                                                // receiptList "1,3", an order of type 2 skips every
                                                // printer, while type 3 goes on to the name check.
                                                // The test ignores the printer, so it skips all
                                                // printers or none.
                                                if ((forcePrintReceipt ?? false) != true && !string.IsNullOrEmpty(receiptList) && receiptArray != null && receiptArray.Length > 0)
                                                {
                                                    if (!receiptArray.Contains(order.Order.OrderType.ToString()))
                                                    {
                                                        continue;
                                                    }
                                                }
                                                // The configured name is compared after trimming,
                                                // and a name found both as a port and as a queue
                                                // builds the template once for each match.
                                                if (printerItem == receiptPrinter.PrinterName.Trim())
                                                {
                                                    // Constructing QRCodeReceiptTemplate is the only
                                                    // step taken for the matched printer; nothing else
                                                    // is called on the instance.
                                                    var template = new QRCodeReceiptTemplate(order, receiptPrinter);
                                                }
                                            }
                                        });
                                    }
                                    else
                                    {
                                        throw new InvalidOperationException("No Printer!");
                                    }
                                }
                            }

                            // This serializes the stored or reloaded third-party payment row, or
                            // null when no QR code was created or PaymentId was 0.
                            string logJSONstr = SerializeData(thirdPartyPayment);

                            myResponse.WithContentType("application/json").WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(logJSONstr, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception thrown before the background task starts, including parse
                    // errors and the explicit InvalidOperationException cases, returns 400 with
                    // only its message.
                    myResponse.WithContentType("application/json").WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, Method.POST.ToString());
        }

    }
}
