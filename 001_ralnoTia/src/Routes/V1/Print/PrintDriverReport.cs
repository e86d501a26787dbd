/*
 * Handles a POST request that prints a driver report on a station's receipt printer. It reads a
 * JSON filter from the body and finds the station named by the StationID header. It then works out
 * a start and end moment, loads orders with status 0 in that window along with their payments that
 * have status 1, and passes them to a print template on a background task. With no header, nothing
 * is printed but 200 is still sent. An unknown station returns with no response set. A parse or
 * query exception yields 400.
 */
using FreeSql;
using Newtonsoft.Json;
using SimpleHTTP;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Printing;
using System.Threading.Tasks;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Entity.User;
using ralnoTia.GlobalCache;
using ralnoTia.Models.Report;
using ralnoTia.PrintTemplate;
using static SimpleHTTP.Common.HttpMethods;

namespace ralnoTia.Routes.V1.Print
{
    public class PrintDriverReport : BaseRoute
    {
        private string route;

        public PrintDriverReport()
        {
            // The handler is registered in the constructor, so the route becomes active only once
            // an instance of this class is created.
            route = GetRoutePath(this);
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var sr1 = myRequest.InputStream)
                    {
                        using (var sr = new StreamReader(sr1, myRequest.ContentEncoding))
                        {
                            string stationID = myRequest.Headers.Get("StationID");
                            short[] paymentMethod = null;
                            var reportDriverModel = JsonConvert.DeserializeObject<ReportDriverModel>(sr.ReadToEnd());
                            // By default the window covers today, from 00:00:00 through 23:59:59,
                            // because one second is taken off the next midnight.
                            var startDate = DateTime.Now.Date;
                            var endDate = (DateTime.Now.Date.AddDays(1)).AddSeconds(-1);
                            var startTime = new TimeSpan(0, 0, 0);
                            // A zero endTime is the signal, used further down, to stretch the end
                            // date to the last second of its day.
                            var endTime = new TimeSpan(0, 0, 0);
                            SettingStationLists myStation = null;

                            if (!string.IsNullOrEmpty(stationID))
                            {
                                // A non-numeric header makes uint.Parse throw, which the outer
                                // catch turns into a 400 response.
                                myStation = MySqlORM.DB.Select<SettingStationLists>().Where(s => s.Id == uint.Parse(stationID)).ToOne();

                                if (myStation == null)
                                {
                                    // This return sets no status, content type or body on the
                                    // response.
                                    return;
                                }


                                if (!string.IsNullOrEmpty(reportDriverModel.StartDate) && !string.IsNullOrEmpty(reportDriverModel.EndDate))
                                {
                                    startDate = DateTime.Parse(reportDriverModel.StartDate);

                                    endDate = DateTime.Parse(reportDriverModel.EndDate);
                                    // An EndDate without a time of day parses to midnight, so it
                                    // is widened to 23:59:59 of that day to include the whole
                                    // date.
                                    if (endDate.TimeOfDay == TimeSpan.Parse("00:00:00"))
                                    {
                                        endDate = DateTime.Parse(reportDriverModel.EndDate).AddDays(1).AddSeconds(-1);
                                    }


                                }

                                if (!string.IsNullOrEmpty(reportDriverModel.PaymentMethod))
                                {
                                    // A comma list such as "1,3" becomes {1,3}. Any entry that is
                                    // not a number throws, which leads to a 400 response.
                                    paymentMethod = reportDriverModel.PaymentMethod.Split(',').Select(n => Int16.Parse(n)).ToArray();
                                }

                                // Times only reshape the window when both dates were also sent.
                                // Without dates, the parsed times are ignored and today's full day
                                // is kept.
                                if (!string.IsNullOrEmpty(reportDriverModel.StartTime) && !string.IsNullOrEmpty(reportDriverModel.EndTime))
                                {
                                    startTime = TimeSpan.Parse(reportDriverModel.StartTime);
                                    endTime = TimeSpan.Parse(reportDriverModel.EndTime);

                                    if (!string.IsNullOrEmpty(reportDriverModel.StartDate) && !string.IsNullOrEmpty(reportDriverModel.EndDate))
                                    {
                                        // The date and time are rebuilt through their string
                                        // forms. For example, StartTime "08:00" moves the start to
                                        // 08:00 on StartDate.
                                        startDate = DateTime.Parse(startDate.ToShortDateString() + " " + startTime.ToString());
                                        if (!string.IsNullOrEmpty(reportDriverModel.EndDate))
                                        {
                                            // An EndTime of 00:00 means the end of the day, so
                                            // 23:59:59 is used. Any other EndTime is used exactly.
                                            if (TimeSpan.Parse("00:00:00") == endTime)
                                            {
                                                endDate = DateTime.Parse(endDate.ToShortDateString() + " " + endTime.ToString()).AddDays(1).AddSeconds(-1);
                                            }
                                            else
                                            {
                                                endDate = DateTime.Parse(endDate.ToShortDateString() + " " + endTime.ToString());
                                            }

                                        }
                                    }
                                }


                                // The receipt printer is taken from cached settings by the
                                // station's ReceiptPrinter id, restricted to entries of type 1.
                                var receiptPrinter = SettingListCache.SettingPrinterLists.Find(p => p.Id == myStation.ReceiptPrinter && p.Type == 1);

                                // Both ends of Between are included in the range. Orders are
                                // sorted by descending Id, and only payments with status 1 are
                                // loaded onto each order.
                                var ordersList = MySqlORM.DB.Select<OrderLists>().Where(s => s.Status == 0)
                                .WhereDynamicFilter(reportDriverModel.Custom)
                                .Where(s => s.CreatedAt.Between(startDate, endDate))
                                .OrderByDescending(s => s.Id)
                                .IncludeMany(o => o.Payments, then => then.Where(p => p.Status == 1)).ToList();
                                // Payment-method filtering runs in memory after the query. An
                                // order is kept if any loaded payment matches, so an order with no
                                // status-1 payments is dropped.
                                if (paymentMethod != null)
                                    ordersList = ordersList.FindAll(o => o.Payments.Any(p => paymentMethod.Contains(p.PaymentMethod)));

                                List<ulong> operators = new List<ulong>();

                                // If OperatorId is empty, the template receives an empty operator
                                // list.
                                if (!string.IsNullOrEmpty(reportDriverModel.OperatorId))
                                {
                                    operators = reportDriverModel.OperatorId.Split(',').Select(n => ulong.Parse(n)).ToList();
                                }

                                // The task is not awaited, so the response goes out before
                                // printing. Exceptions raised inside it do not reach the catch
                                // below.
                                Task.Run(() =>
                                {
                                    LocalPrintServer print_server = new LocalPrintServer();
                                    PrintQueueCollection print_queues = print_server.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });
                                    // Candidate names combine serial port names with local and
                                    // connected print queue names.
                                    List<string> printers = new List<string>();

                                    string[] serialPorts = SerialPort.GetPortNames();

                                    foreach (string sp in serialPorts)
                                    {
                                        printers.Add(sp);
                                    }

                                    foreach (PrintQueue pq in print_queues)
                                    {
                                        printers.Add(pq.Name);
                                    }

                                    foreach (var printer in printers)
                                    {
                                        // Names are compared case-insensitively after trimming the
                                        // configured name. A name found both as a port and as a
                                        // queue builds the template twice.
                                        if (printer.ToLower() == receiptPrinter.PrinterName.Trim().ToLower())
                                        {
                                            // Creating the template is the only action taken for a
                                            // match, and the instance is not kept.
                                            DriverReportPrintTemplate driverReportPrintTemplate = new DriverReportPrintTemplate(ordersList, receiptPrinter, operators, startDate, endDate);
                                        }
                                    }
                                });
                            }

                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);

                            // On success the body is always an empty serialized object, sent
                            // compressed.
                            string data1 = SerializeData(new object());
                            GZipResponse(data1, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    // The error body is the raw exception message, not JSON, even though the
                    // content type says JSON.
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, Method.POST.ToString());
        }
    }
}
