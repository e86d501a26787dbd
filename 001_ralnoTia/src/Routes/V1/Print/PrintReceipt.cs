/*
 * Registers a POST handler that loads an order with its items, optional split and paid payments
 * from the database, prints a receipt for it on the requesting station's receipt printer, and
 * notifies clients. The JSON body names the order, split and payment, and the OperatorID and
 * StationID headers supply the operator and station. Everything is assembled into one
 * OrderListModel, which a background print task hands to ReceiptTemplate; the same task marks the
 * order as printed. The reply is an empty 200 sent after printing is queued and NotifyClient has
 * been called. Any exception in the handler becomes a 400 with its message.
 */
using FreeSql;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHTTP.Common;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Printing;
using System.Threading.Tasks;
using uServe.Utils;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.GlobalCache;
using ralnoTia.Models;
using ralnoTia.PrintTemplate;
using static SimpleHTTP.Common.HttpMethods;

namespace ralnoTia.Routes.V1.Print
{
    /// <summary>
    /// Print Receipt
    /// </summary>
    public class PrintReceipt : BaseRoute
    {
        /// <summary>
        /// Set once from GetRoutePath(this) and used only to register the path.
        /// </summary>
        private string route;
        /// <summary>
        /// Only registers the handler; each request is handled with its own locals inside the
        /// lambda.
        /// </summary>
        public PrintReceipt()
        {
            // Create Path
            this.route = GetRoutePath(this);
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {

                    // The body is read fully as text in the request's own encoding and parsed as a
                    // JSON object, and GetValue lookups below match key names exactly.
                    using (Stream body = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            string BodyDATA = reader.ReadToEnd();
                            JObject requestObj = JsonConvert.DeserializeObject<JObject>(BodyDATA);
                            // OperatorID is optional, defaults to 0, and is only passed on to
                            // NotifyClient.
                            uint operatorId = myRequest.Headers.Get("OperatorID") == null ? 0 : uint.Parse(myRequest.Headers.Get("OperatorID"));
                            uint PaymentMethod = uint.Parse(requestObj.GetValue("PaymentMethod").ToString());
                            uint PaymentType = uint.Parse(requestObj.GetValue("PaymentType").ToString());
                            // SplitId, OrderId and PaymentId must be present: a missing key makes
                            // GetValue return null and ToString throw, which ends in a 400. A
                            // value of 0 for SplitId or PaymentId means no restriction below.
                            uint splitId = uint.Parse(requestObj.GetValue("SplitId").ToString());
                            uint orderId = uint.Parse(requestObj.GetValue("OrderId").ToString());
                            uint paymentId = uint.Parse(requestObj.GetValue("PaymentId").ToString());
                            string splitTitle = requestObj.GetValue("SplitTitle") == null ? "" : requestObj.GetValue("SplitTitle").ToString();

                            // True only when Print is present and parses as true; any other text
                            // there makes bool.Parse throw. When true, the receiptList order-type
                            // check is skipped.
                            bool? forcePrintReceipt = requestObj.GetValue("Print") != null && bool.Parse(requestObj.GetValue("Print").ToString()) == true;

                            // Add Order Master
                            OrderListModel order = new OrderListModel();
                            // The whole request body is kept on the model that is later passed to
                            // ReceiptTemplate.
                            order.RequestParams = requestObj;

                            // Loyalty is loaded with the order. An unknown OrderId leaves myOrder
                            // null, and the code below then throws on its members, ending in a
                            // 400.
                            OrderLists myOrder = MySqlORM.DB.Select<OrderLists>()
                                                .Where(ol => ol.Id == orderId)
                                                .Include(o => o.Loyalty)
                                                .ToOne();
                            order.Order = myOrder;

                            // Get All Item

                            List<OrderItems> items = MySqlORM.DB.Select<OrderItems>()
                                                            .Where(item => item.OrderId == myOrder.Id)
                                                            .Where(i => i.Status != -1)
                                                            .OrderByDescending(s => s.Course)
                                                            .OrderBy(s => s.Sort)
                                                            .IncludeMany(item => item.Additionals
                                                            .Where(additonal => additonal.ParentId == item.Id))
                                                            .ToList();
                            // Items with status -1 are excluded, the rest are ordered by Course
                            // descending and then Sort, and each carries only the additionals
                            // whose ParentId is its Id.
                            order.Items = items;

                            // Split data is loaded only for a split order with a non-zero SplitId;
                            // otherwise OrderSplit and OrderSplitItems stay unset.
                            if (myOrder.IsSplit > 0 && splitId != 0)
                            {
                                OrderSplitLists myOrderSplits = MySqlORM.DB.Select<OrderSplitLists>()
                                                   .Where(ol => ol.Id == splitId)
                                                   .ToOne();

                                // A SplitId that matches no row fails the whole request.
                                if (myOrderSplits == null)
                                {
                                    throw new InvalidOperationException("Order Error!");
                                }

                                order.OrderSplit = myOrderSplits;

                                // Only when ItemSplit is above 0 are the split's item rows loaded.
                                // Each row is copied with MapperCopy, and the copy's Item gets the
                                // additionals whose ParentId is that item's Id, with one query per
                                // row.
                                if (myOrderSplits.ItemSplit > 0)
                                {
                                    List<OrderSplitItemLists> _OrderSplitItemLists = new List<OrderSplitItemLists>();
                                    var myOrderSplitItems = MySqlORM.DB.Select<OrderSplitItemLists>()
                                                   .Where(s => s.SplitId == myOrderSplits.Id)
                                                   .Include(s => s.Item)
                                                   .ToList();

                                    foreach (var item in myOrderSplitItems)
                                    {
                                        OrderSplitItemLists newItem = HelperFunctions.MapperCopy<OrderSplitItemLists, OrderSplitItemLists>(item, null);
                                        var itemAdditional = MySqlORM.DB.Select<OrderItemAdditionals>().Where(a => a.ParentId == item.Item.Id).ToList();
                                        newItem.Item.Additionals = itemAdditional;
                                        _OrderSplitItemLists.Add(newItem);
                                    }

                                    order.OrderSplitItems = _OrderSplitItemLists;
                                }

                            }

                            // Each FreeSql Where call adds a condition to the same builder even
                            // though its result is not reassigned, so the conditions stack as AND:
                            // type 1, this order, optional payment and split, and status 1.
                            var myPayments = MySqlORM.DB.Select<OrderPayments>();
                            myPayments.Where(b => b.Type == 1);
                            myPayments.Where(item => item.OrderId == orderId);

                            // PaymentId 0 keeps every matching payment of the order; a non-zero id
                            // narrows the result to that one payment.
                            if (paymentId != 0)
                            {
                                myPayments.Where(item => item.Id == paymentId);
                            }

                            if (splitId != 0)
                            {
                                myPayments.Where(item => item.SplitId == splitId);
                            }

                            myPayments.Where(item => item.Status == 1);

                            List<OrderPayments> payments = myPayments.ToList();

                            List<OrderPayments> _payments = new List<OrderPayments>();

                            foreach (OrderPayments payment in payments)
                            {
                                // A RefNum holding a positive number is looked up as a gift-card
                                // history id, so '42' loads history 42. A non-numeric RefNum makes
                                // int.Parse throw, and the whole request fails with 400.
                                if (!string.IsNullOrEmpty(payment.RefNum) && int.Parse(payment.RefNum) > 0)
                                {
                                    GiftCardHistories _ghistory = MySqlORM.DB.Select<GiftCardHistories>()
                                                  .Where(g => g.Id == uint.Parse(payment.RefNum))
                                                  .ToOne();
                                    // A missing history row leaves GiftCardHistory unset; the
                                    // payment is kept either way.
                                    if (_ghistory != null)
                                    {
                                        payment.GiftCardHistory = _ghistory;
                                    }
                                }
                                _payments.Add(payment);
                            }

                            order.Payments = _payments;


                            // Set Printer

                            string stationID = myRequest.Headers.Get("StationID");
                            SettingStationLists myStation = null;
                            // The station check comes after all order queries, so a missing or
                            // unknown StationID still fails with 400, only later.
                            if (stationID == null)
                            {
                                throw new InvalidOperationException("No Station Selected!");
                            }
                            else
                            {
                                myStation = MySqlORM.DB.Select<SettingStationLists>().Where(s => s.Id == uint.Parse(stationID)).ToOne();

                                if (myStation == null)
                                {
                                    throw new InvalidOperationException("No Station!");
                                }
                            }

                            // Takes the first cached printer whose Id is the station's
                            // ReceiptPrinter and whose Type is 1; if none exists, the request ends
                            // in 'No Printer!'.
                            SettingPrinterLists receiptPrinter = GlobalCache.SettingListCache.SettingPrinterLists.Find(p => p.Id == myStation.ReceiptPrinter && p.Type == 1);


                            if (receiptPrinter != null)
                            {
                                // The task is not awaited: the notification and reply do not wait
                                // for printing, and errors inside the task do not reach the catch
                                // below.
                                Task.Run(() =>
                                {
                                    // The receiptList option must exist in the cache; otherwise
                                    // Find returns null and .Value throws inside the task before
                                    // anything prints.
                                    string WhereReceipt = GlobalCache.SettingListCache.SettingConfigOptions.Find(c => c.Title.ToLower() == "receiptList".ToLower()).Value;

                                    // Entries are not trimmed, so '1, 3' yields ' 3', which does
                                    // not match OrderType 3.
                                    string[] WhereReceiptList = WhereReceipt.Split(',');

                                    LocalPrintServer localPrintServer = new LocalPrintServer();

                                    PrintQueueCollection localPrinterCollection = localPrintServer.GetPrintQueues(new[] {
                                       EnumeratedPrintQueueTypes.Local,
                                       EnumeratedPrintQueueTypes.Connections });

                                    List<string> printNames = new List<string>();

                                    // Is COM
                                    string[] ports = SerialPort.GetPortNames();
                                    foreach (var port in ports)
                                    {
                                        printNames.Add(port);
                                    }

                                    foreach (PrintQueue printer in localPrinterCollection)
                                    {
                                        printNames.Add(printer.Name);
                                    }

                                    foreach (string printerName in printNames)
                                    {
                                        // Unless Print was forced, a non-empty receiptList limits
                                        // receipts to the listed order types. Split always yields
                                        // at least one entry, so this check turns only on the
                                        // option being non-empty. For example, list '1,3' with
                                        // OrderType 2 skips every printer name, so nothing prints
                                        // and Print is not set.
                                        if (forcePrintReceipt != true && !string.IsNullOrEmpty(WhereReceipt) && (WhereReceiptList != null && WhereReceiptList.Length > 0))
                                        {
                                            if (!Enumerable.Contains(WhereReceiptList, order.Order.OrderType.ToString()))
                                            {
                                                continue;
                                            }
                                        }

                                        // Exact, case-sensitive match against the trimmed
                                        // configured name; a name found both as a port and as a
                                        // queue is printed twice.
                                        if (printerName == receiptPrinter.PrinterName.Trim())
                                        {
                                            // The order is flagged with Print = 1 before the
                                            // template is built, so the flag is set even if the
                                            // template then throws.
                                            MySqlORM.DB.Update<OrderLists>().Set(o => o.Print, 1).Where(o => o.Id == order.Order.Id).ExecuteAffrows();
                                            // Start and end markers are written through
                                            // Logger.Exception around the template, each tagged
                                            // with the printer name.
                                            Logger.Exception(printerName + ":Print Receipt");
                                            new ReceiptTemplate(order, receiptPrinter);
                                            Logger.Exception(printerName + ":End Print Receipt");
                                        }
                                    }
                                });
                            }
                            else
                            {
                                throw new InvalidOperationException("No Printer!");
                            }

                            // Notice
                        
                            NotifyClient((ulong)order.Order.Id, order.Order.TableId, operatorId, 1);

                            
                            // NotifyClient has already run, right after the print task was queued
                            // and whatever the printing outcome; the reply is an empty 200.
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            myResponse.AsText("", "text/html");
                        }
                    }
                    
                }
                catch (Exception se)
                {
                    // Any exception from body parsing, the database or the station and printer
                    // checks answers 400 with its message.
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(se.Message, myRequest, myResponse);
                }
            }, Method.POST.ToString());
        }
    }
}
