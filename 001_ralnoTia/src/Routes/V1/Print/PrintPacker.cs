/*
 * Registers a POST route with id and printOption segments that prints packing slips for an order's
 * items on every cached type-4 printer whose name exists on this machine. The handler parses the
 * body as a list of ints, starts a background task and immediately answers with a 200. All
 * database work, station checks and printing happen inside that task, and failures there never
 * change the response. The task loads the order and its items, filtered by printOption, status and
 * scheduling and ordered by course then sort, along with their additionals. It then resolves the
 * station from the StationID header and constructs a PackageTemplate for each matching printer.
 * Only an error before the task starts, such as a body that is not a JSON int array, produces a
 * 400.
 */
using Newtonsoft.Json;
using SimpleHTTP.Common;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.GlobalCache;
using ralnoTia.Models;
using ralnoTia.PrintTemplate;

namespace ralnoTia.Routes.V1.Print
{
    public class PrintPacker : BaseRoute
    {
        /// <summary>
        /// Path from GetRoutePath for this instance; the pattern appends "/{id}/{printOption}".
        /// </summary>
        private string route;

        public PrintPacker()
        {
            route = GetRoutePath(this);
            Route.Add(route + "/{id}/{printOption}", new HttpAction(
              (myRequest, myResponse, data) =>
              {
                  try
                  {
                      using (Stream body = myRequest.InputStream)
                      {
                          using (System.IO.StreamReader reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                          {
                                                                
                                    // The body must be a JSON array of ints such as [12, 15]. Any
                                    // other shape throws here and ends in the 400 branch.
                                    var items = JsonConvert.DeserializeObject<List<int>>(reader.ReadToEnd());
                                    // The task uses myRequest and data after the response may
                                    // already have been written. A bad id or printOption fails
                                    // only inside the task.
                                    Task.Run(() =>
                                    {
                                        // Captured once at task start. With printOption 2, only
                                        // items scheduled at or after this moment are kept.
                                        DateTime scheduledTime = DateTime.Now;
                                        OrderListModel models = new OrderListModel();

                                        // The id segment is parsed as ulong and matched against
                                        // OrderLists.
                                        OrderLists myOrder = MySqlORM.DB
                                                    .Select<OrderLists>()
                                                        .Where(ul => ul.Id == ulong.Parse(data["id"]))
                                                    .ToOne();

                                        models.Order = myOrder;

                                        FreeSql.ISelect<OrderItems> select = MySqlORM.DB.Select<OrderItems>()
                                               .Where(item => item.OrderId == myOrder.Id);
                                        // The body's int list only matters for printOption 1,
                                        // where it is handed to WhereDynamic.
                                        if (int.Parse(data["printOption"]) == 1)
                                        {
                                            select.WhereDynamic(items);
                                        }
                                     
                                        // Option 2 keeps scheduled items not yet due. Every other
                                        // value, including 1, keeps only unscheduled items. For
                                        // example, option 3 prints all unscheduled items and
                                        // ignores the body.
                                        if (int.Parse(data["printOption"]) == 2)
                                        {
                                           select.Where(item => item.ScheduledSend == 1).Where(item => item.ScheduledTime >= scheduledTime);
                                        }
                                        else
                                        {
                                           select.Where(item => item.ScheduledSend == 0);
                                        }

                                        // Items with Status -1 are left out under every option.
                                        select.Where(item => item.Status != -1);
                                        // The items are sorted by Course, then by Sort within a
                                        // course.
                                        select.OrderBy(s => s.Course);
                                        select.OrderBy(s => s.Sort);
                                        // Each item's Additionals are loaded as the rows whose
                                        // ParentId equals that item's Id.
                                        select.IncludeMany(item => item.Additionals.Where(additonal => additonal.ParentId == item.Id));



                                        List<OrderItems> orderItem = select.ToList();

                                        // When no item survives the filters, the task ends without
                                        // printing and the client has already received a 200.
                                        if (orderItem.Count == 0)
                                        {
                                            return;
                                        }

                                        // The station is read after the item query and serves only
                                        // as models.Station. It plays no part in printer
                                        // selection, and a missing header or station ends the task
                                        // quietly.
                                        string stationID = myRequest.Headers.Get("StationID");
                                        SettingStationLists myStation = null;
                                        if (stationID == null)
                                        {
                                            return;
                                        }
                                        myStation = MySqlORM.DB.Select<SettingStationLists>()
                                             .Where(s => s.Id == uint.Parse(stationID))
                                             .ToOne();

                                        if (myStation == null)
                                        {
                                            return;
                                        }

                                        models.Station = myStation;

                                        System.Printing.LocalPrintServer localPrintServer = new System.Printing.LocalPrintServer();
                                        System.Printing.PrintQueueCollection printQueue;
                                        printQueue = localPrintServer.GetPrintQueues(new[] {
                                            System.Printing.EnumeratedPrintQueueTypes.Local,
                                            System.Printing.EnumeratedPrintQueueTypes.Connections });

                                        // Holds serial port names first, then local and connected
                                        // queue names, to compare against the configured printer
                                        // names.
                                        var avaliavlePrinters = new System.Collections.Generic.List<string>();
                                        foreach (string printerName in System.IO.Ports.SerialPort.GetPortNames())
                                        {
                                            avaliavlePrinters.Add(printerName);
                                        }
                                        foreach (System.Printing.PrintQueue printer in printQueue)
                                        {
                                            avaliavlePrinters.Add(printer.Name);
                                        }

                                        try
                                        {
                                            // Printers are chosen by Type 4 alone, across the
                                            // whole cached list, not by the calling station.
                                            List<SettingPrinterLists> receiptPrinter =
                                                    SettingListCache.SettingPrinterLists.FindAll(p =>
                                                        p.Type == 4

                                                      );

                                            if (receiptPrinter != null)
                                            {
                                                // One template is built per matching pair of
                                                // available name and configured printer. Two type-4
                                                // entries with the same name therefore print twice.
                                                foreach (string x in avaliavlePrinters)
                                                {
                                                    foreach (SettingPrinterLists a in receiptPrinter)
                                                    {
                                                        if (x == a.PrinterName.Trim())
                                                        {
                                                            models.Items = orderItem;
                                                            if (models.Items.Count() == 0) continue;
                                                            // The object is discarded after construction, so
                                                            // printing must happen in the PackageTemplate
                                                            // constructor.
                                                            new PackageTemplate(models, a);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        catch
                                        {
                                        }
                                    });
                                    // This 200 is written right after the task is queued, before
                                    // any item is read.
                                    myResponse.WithContentType("application/json");
                                    myResponse.WithCORS();
                                    myResponse.WithCode(HttpStatusCode.OK);
                                    myResponse.AsText("", "text/html");
                               
                          }
                      }
                  }
                  catch (Exception ex)
                  {
                      myResponse.WithContentType("application/json");
                      myResponse.WithCORS();
                      myResponse.WithCode(HttpStatusCode.BadRequest);
                      // The exception message is returned as the body through GZipResponse.
                      GZipResponse(ex.Message, myRequest, myResponse);
                  }
              }
            )
            , SimpleHTTP.Common.HttpMethods.Method.POST.ToString());
        }

    }
}
