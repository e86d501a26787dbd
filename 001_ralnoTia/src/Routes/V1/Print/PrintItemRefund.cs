/*
 * Prints a refund slip for one refund summary of an order. Unlike the checklist route, this GET
 * handler loads the order, the refund summaries, the station and the printer synchronously. A
 * missing StationID header, an unknown station or an unconfigured receipt printer therefore
 * becomes a 400 carrying a message. Only the scan of serial ports and print queues and the
 * ItemRefundTemplate construction run on a background task, after which the 200 response is sent.
 */
using SimpleHTTP.Common;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Net;
using System.Printing;
using System.Threading.Tasks;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.GlobalCache;
using ralnoTia.Models;
using ralnoTia.PrintTemplate;
using static SimpleHTTP.Common.HttpMethods;

namespace ralnoTia.Routes.V1.Print
{
    public class PrintItemRefund : BaseRoute
    {

        private readonly string route;
        public PrintItemRefund()
        {
            route = GetRoutePath(this);
            // {id} is the refund summary id and {order_id} is the order id; both are parsed as
            // UInt64, and a non-numeric value ends in 400.
            Route.Add($"{route}/{{id}}/{{order_id}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    var order = new OrderListModel();
                    var myOrder = MySqlORM.DB.Select<OrderLists>().Where(ul => ul.Id == UInt64.Parse(data["order_id"])).ToOne();
                    order.Order = myOrder;


                    // Both ids must match, so a summary that belongs to another order yields an
                    // empty list rather than an error, and printing still goes ahead; each summary
                    // is loaded with its Items.
                    var myOrderRefunds = MySqlORM.DB.Select<OrderItemRefundSummary>()
                        .Where(item => item.Id == UInt64.Parse(data["id"]))
                        .Where(item => item.OrderId == UInt64.Parse(data["order_id"]))
                        .IncludeMany(r => r.Items)
                        .ToList();
                    order.OrderRefunds = myOrderRefunds;

                    string stationID = myRequest.Headers.Get("StationID");
                    SettingStationLists myStation = null;
                    if (stationID == null)
                    {
                        // This message and the other InvalidOperationException messages below
                        // become the 400 body through the catch.
                        throw new InvalidOperationException("No Station Selected!");

                    }
                    else
                    {
                        myStation = MySqlORM.DB.Select<SettingStationLists>().Where(s => s.Id == uint.Parse(stationID)).ToOne();

                    }
                    if (myStation == null)
                    {
                        throw new InvalidOperationException("No Station!");
                    }


                    // Only the station's ReceiptPrinter with Type 1 is used here; there is no
                    // checklist-printer fallback.
                    var receiptPrinter = SettingListCache.SettingPrinterLists.Find(p => p.Id == myStation.ReceiptPrinter && p.Type == 1);
                    if (receiptPrinter != null)
                    {
                        // The task is not awaited; errors inside it, including those from
                        // LocalPrintServer or template construction, are not caught and do not
                        // change the response.
                        Task.Run(() =>
                        {

                            var localPrintServer = new LocalPrintServer();
                            var printQueues = localPrintServer.GetPrintQueues(new EnumeratedPrintQueueTypes[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });
                            List<string> printers = new List<string>();
                            string[] printNames = SerialPort.GetPortNames();
                            //添加 打印机名字
                            foreach (string port in printNames)
                            {
                                printers.Add(port);
                            }
                            //添加 打印机名字
                            foreach (PrintQueue printer in printQueues)
                            {
                                printers.Add(printer.Name);
                            }

                            foreach (var item in printers)
                            {
                                // The comparison is case-sensitive and trims only the configured
                                // name, so "Receipt" does not match a queue named "RECEIPT".
                                if (item == receiptPrinter.PrinterName.Trim())
                                {
                                    // One template is built per matching name, so a name found
                                    // both as a port and as a queue produces two.
                                    var template = new ItemRefundTemplate(order, receiptPrinter);

                                }
                            }
                        });
                    }
                    else
                    {
                        throw new InvalidOperationException("No Printer!");
                    }



                    myResponse.WithContentType("application/json")
                              .WithCORS()
                              .WithCode(HttpStatusCode.OK)
                              .AsText("", "text/html");
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json")
                              .WithCORS()
                              .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, Method.GET.ToString());
        }
    }
}
