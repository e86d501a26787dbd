/*
 * Registers a GET handler that turns the query string into a date/time window plus equality
 * filters and builds a report with PlatformReport.SummaryReport. The handler then starts printing
 * that report on the station's receipt printer and also returns it in the response. The StationID
 * header picks the station, whose ReceiptPrinter id selects a type-1 printer from the settings
 * cache. Printing runs on an unawaited task that matches the configured name against serial ports
 * and print queues, while the handler serializes the same report for the reply. Any exception in
 * the handler becomes a 400 with the exception message.
 */
using FreeSql;
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHTTP.Common;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Printing;
using System.Threading.Tasks;
using System.Web;
using uServe.Utils;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Entity.User;
using ralnoTia.GlobalCache;
using ralnoTia.Models;
using ralnoTia.PrintTemplate;
using ralnoTia.Service.Reports;
using static SimpleHTTP.Common.HttpMethods;

namespace ralnoTia.Routes.V1.Print
{
    /// <summary>
    /// Print Platform Report
    /// </summary>
    public class PrintPlatformReport : BaseRoute
    {
        /// <summary>
        /// Set once from GetRoutePath(this) and used only to build the registered path.
        /// </summary>
        private string route;

        /// <summary>
        /// Only registers the handler; each request gets its own locals inside the lambda.
        /// </summary>
        public PrintPlatformReport()
        {
            // /v1/print/platform-report
            // 打印打印
            this.route = GetRoutePath(this);

            Route.Add(route + "/filter?{query}", (myRequest, myResponse, data) =>
            {
                try
                {
                    string stationID = myRequest.Headers.Get("StationID");
                    SettingStationLists myStation = null;
                    // A missing header fails at once; a non-numeric value makes uint.Parse throw
                    // and also ends in a 400.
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

                    // Strips the '?' and lowercases keys and values alike; an empty query makes
                    // Remove throw and ends in a 400.
                    string query = myRequest.Url.Query.Remove(0, 1).ToLower();
                    NameValueCollection dict = HttpUtility.ParseQueryString(query);
                    // Repeated keys arrive already joined with commas by ParseQueryString, and
                    // each key and value is trimmed.
                    Dictionary<string, string> myParam = dict.Cast<string>().ToDictionary(k => k.Trim(), v => dict[v].Trim());
                    // Get Data
                    List<string> operators = null;

                    // Without date keys the window is today from 00:00:00 through 23:59:59.
                    DateTime startDate = DateTime.Now.Date;
                    DateTime endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1.0);

                    TimeSpan startTime = TimeSpan.Parse("00:00:00");
                    TimeSpan endTime = TimeSpan.Parse("23:59:59");

                    // Turns true if either time key is present and is passed to SummaryReport with
                    // both TimeSpans.
                    bool TimeFilter = false;

                    // JSON shape of a FreeSql DynamicFilterInfo whose filters are combined with
                    // And.
                    JObject myQuery = new JObject();
                    myQuery.Add("Logic", "And");
                    JArray filter = new JArray();

                    // Only the four date and time keys are handled specially; every other key,
                    // paymentmethod and operatorids included, becomes an EQ filter on a field of
                    // that name.
                    foreach (var param in myParam)
                    {
                        if (param.Key.ToLower() == "startDate".ToLower())
                        {
                            startDate = DateTime.Parse(param.Value);
                        }
                        else if (param.Key.ToLower() == "endDate".ToLower())
                        {
                            endDate = DateTime.Parse(param.Value);

                            // A midnight endDate is widened to 23:59:59 of that day so the last
                            // day counts in full; a value with a time such as 18:30 stays as
                            // given.
                            if (endDate.TimeOfDay == TimeSpan.Parse("00:00:00"))
                            {
                                endDate = DateTime.Parse(param.Value).AddDays(1).AddSeconds(-1.0);
                            }
                            else
                            {
                                endDate = DateTime.Parse(param.Value);
                            }
                        }
                        else if (param.Key.ToLower() == "startTime".ToLower())
                        {
                            TimeFilter = true;
                            startTime = TimeSpan.Parse(param.Value);
                        }
                        else if (param.Key.ToLower() == "endTime".ToLower())
                        {
                            TimeFilter = true;
                            endTime = TimeSpan.Parse(param.Value);
                        }
                        else
                        {
                            // The field name is the lowercased query key, used as it stands.
                            JObject item = new JObject
                                {
                                    { "Field", param.Key},
                                    { "Operator", "EQ"},
                                    { "Value", param.Value}
                                };
                            filter.Add(item);
                        }
                    }

                    myQuery.Add("Filters", filter);
                    // Json.NET turns the built JSON into the DynamicFilterInfo passed to the
                    // report.
                    DynamicFilterInfo dfi = JsonConvert.DeserializeObject<DynamicFilterInfo>(myQuery.ToString());
                    // Find Data
                    var reports = PlatformReport.SummaryReport(dfi, startDate, endDate, startTime, endTime, TimeFilter);

                    // Print Payment Report

                    SettingPrinterLists receiptPrinter = GlobalCache.SettingListCache.SettingPrinterLists.Find(p => p.Id == myStation.ReceiptPrinter && p.Type == 1);

                    // The report has already been built; a missing type-1 printer for the station
                    // still ends in a 400 'No Printer!'.
                    if (receiptPrinter != null)
                    {
                        // The task is not awaited, so printing failures never change the response.
                        Task.Run(() =>
                        {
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
                                // Case-insensitive match against the trimmed configured name; a
                                // name listed both as a port and as a queue is printed twice.
                                if (printerName.ToLower() == receiptPrinter.PrinterName.Trim().ToLower())
                                {
                                    // operators is always null on this route, because no key
                                    // assigns it.
                                    new ralnoTia.PrintTemplate.PlatformReportPrintTemplate(reports, receiptPrinter, myParam, operators);
                                }
                            }

                        });
                    }
                    else
                    {
                        throw new InvalidOperationException("No Printer!");
                    }


                    // Unlike the other print routes, the reply carries the report itself,
                    // serialized by SerializeData and sent with a 200.
                    string ser = SerializeData(reports);

                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(ser, myRequest, myResponse);
                }
                catch (Exception se)
                {
                    // Every exception in the try answers 400 with its message as the body.
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(se.Message, myRequest, myResponse);
                }
            }, Method.GET.ToString());
        }
    }
}
