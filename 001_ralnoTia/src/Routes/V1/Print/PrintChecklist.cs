/*
 * Prints an order's checklist on the printer assigned to the requesting station. The POST handler
 * answers 200 with an empty body at once and does every lookup and print step on a background
 * task, so missing data or a failed print never reaches the caller. The task loads the order and
 * its active items, then resolves the station from the StationID header. It collects the names of
 * serial ports and of local or connected print queues, picks a printer from SettingListCache, and
 * builds a ChecklistTemplate for each name that matches.
 */
using SimpleHTTP.Common;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Printing;
using System.Threading.Tasks;
using System.Linq;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.GlobalCache;
using ralnoTia.Models;
using ralnoTia.PrintTemplate;
using static SimpleHTTP.Common.HttpMethods;

namespace ralnoTia.Routes.V1.Print
{
    public class PrintChecklist : BaseRoute
    {
        private readonly string route;
        public PrintChecklist()
        {
            route = GetRoutePath(this);

            // The {id} segment is the order id, parsed as UInt64 inside the task; a non-numeric id
            // throws there, outside the inner try, and the client still gets 200.
            Route.Add($"{route}/{{id}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            // The task is not awaited, so the response below is sent once the task
                            // is queued and exceptions it throws never reach the outer catch. It
                            // reads myRequest.Headers later, possibly after the handler has
                            // returned.
                            Task.Run(() =>
                            {
                                DateTime now = DateTime.Now;
                                var order = new OrderListModel();

                                var myOrder = MySqlORM.DB.Select<OrderLists>().Where(ul => ul.Id == UInt64.Parse(data["id"])).ToOne();
                                order.Order = myOrder;
                                // Only items with Status 0 are loaded, ordered by Course and Sort,
                                // each with the additionals whose ParentId equals that item's Id.
                                var data2 = MySqlORM.DB.Select<OrderItems>()
                                                    .Where(item => item.OrderId == myOrder.Id)
                                                    .Where(item => item.Status == 0)
                                                    .OrderBy(s => s.Course)
                                                    .OrderBy(s => s.Sort)
                                                    .IncludeMany(item => item.Additionals.Where(additonal => additonal.ParentId == item.Id))
                                                    .ToList();
                                // An order with no active items prints nothing.
                                if (data2.Count == 0)
                                {
                                    return;
                                }
                                                            
                                // If the StationID header is missing, or its id matches no
                                // station, the task ends without printing; a non-numeric header
                                // makes uint.Parse throw inside the task.
                                string stationID = myRequest.Headers.Get("StationID");
                                SettingStationLists myStation = null;
                                if (stationID == null)
                                {
                                    return;
                                }
                                else
                                {
                                    myStation = MySqlORM.DB.Select<SettingStationLists>().Where(s => s.Id == uint.Parse(stationID)).ToOne();
                                }
                                if (myStation == null)
                                {
                                    return;
                                }
                               
                                order.Station = myStation;
                                // The candidate names combine serial port names, such as COM3,
                                // with print queue names, so a configured printer can be of either
                                // kind.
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
                                // Any exception from the printer lookup or from template
                                // construction is discarded by the empty catch.
                                try
                                {
                                    // Only printers with Type 1 qualify; the station's
                                    // ChecklistPrinter is tried first and its ReceiptPrinter is
                                    // the fallback.
                                    var receiptPrinter = SettingListCache.SettingPrinterLists.Find(p => p.Id == myStation.ChecklistPrinter && p.Type == 1);
                                    if (receiptPrinter == null)
                                    {
                                        receiptPrinter = SettingListCache.SettingPrinterLists.Find(p => p.Id == myStation.ReceiptPrinter && p.Type == 1);
                                    }
                                    if (receiptPrinter != null)
                                    {
                                        foreach (var item in printers)
                                        {
                                            // The match ignores case but trims only the configured
                                            // name: " Kitchen " matches a queue named "KITCHEN",
                                            // while a port or queue name with trailing spaces
                                            // would not match.
                                            if (item.ToLower() == receiptPrinter.PrinterName.ToLower().Trim())
                                            {
                                                order.Items = data2;
                                                if (order.Items.Count == 0)
                                                {
                                                    continue;
                                                }
                                                // A template is built for every matching name, so a
                                                // name listed both as a port and as a queue yields
                                                // two templates.
                                                var template = new ChecklistTemplate(order, receiptPrinter);
                                            }
                                        }
                                    }
                                }
                                catch
                                { }
                            });
                        }
                    }
                    // This 200 is sent whatever the background task later does.
                    myResponse.WithContentType("application/json")
                              .WithCORS()
                              .WithCode(HttpStatusCode.OK)
                              .AsText("", "text/html");
                }
                catch (Exception ex)
                {
                    // Only failures raised before the task is queued, such as an error opening the
                    // request stream, reach this catch and produce 400 with the exception message.
                    myResponse.WithContentType("application/json")
                              .WithCORS()
                              .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, Method.POST.ToString());
        }
    }
}
