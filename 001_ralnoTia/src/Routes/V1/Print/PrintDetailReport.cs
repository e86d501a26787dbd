/*
 * Registers a GET handler that turns query-string parameters into a date/time window and a FreeSql
 * dynamic filter, loads payment details through PaymentReport.Details, and sends them to the
 * requesting station's receipt printer. The StationID header selects a station row, and its
 * ReceiptPrinter id picks a type-1 printer from the settings cache. Printing runs on a background
 * task that matches the configured printer name against serial port names and local print queues.
 * The HTTP reply of 200 with an empty body therefore goes out without waiting for the print. Any
 * exception in the handler, including bad header or parse input, becomes a 400 carrying the
 * exception message.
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
using static SimpleHTTP.Common.HttpMethods;

namespace ralnoTia.Routes.V1.Print
{
    /// <summary>
    /// Print Detail Report
    /// </summary>
    public class PrintDetailReport : BaseRoute
    {
        /// <summary>
        /// Set once from GetRoutePath(this) and used only to build the registered path.
        /// </summary>
        private string route;

        /// <summary>
        /// Runs once and only registers the handler; all request work happens inside the lambda,
        /// whose locals are fresh for each request.
        /// </summary>
        public PrintDetailReport()
        {
            // 打印报表
            this.route = GetRoutePath(this);

            // The path is the class route plus /filter with a query part; the handler reads
            // myRequest.Url.Query itself and does not use the data argument.
            Route.Add(route + "/filter?{query}", (myRequest, myResponse, data) =>
            {
                try
                {
                    string stationID = myRequest.Headers.Get("StationID");
                    SettingStationLists myStation = null;
                    // A missing header fails at once; a present but non-numeric value makes
                    // uint.Parse throw, which the catch also turns into a 400.
                    if(stationID == null)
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

                    // Drops the leading '?' and lowercases the whole string, values included, so
                    // every key compared below is lowercase and filter values are lowercased too.
                    // An empty query makes Remove throw and ends in a 400.
                    string query = myRequest.Url.Query.Remove(0, 1).ToLower();

                    NameValueCollection dict = HttpUtility.ParseQueryString(query);

                    // ParseQueryString joins repeated keys with commas, so each key appears once;
                    // trimming can still merge two keys that differ only by spaces, which makes
                    // ToDictionary throw.
                    Dictionary<string, string> myParam = dict.Cast<string>()
                                                        .ToDictionary(k => k.Trim(), v => dict[v].Trim());

                    short[] paymentMethod = null;
                    List<uint> operatorId = null;

                    // Without startDate or endDate the range is today from 00:00:00 through
                    // 23:59:59.
                    DateTime startDate = DateTime.Now.Date;
                    DateTime endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1.0);

                    TimeSpan startTime = TimeSpan.Parse("00:00:00");
                    TimeSpan endTime = TimeSpan.Parse("23:59:59");

                    // Set when either startTime or endTime is given; otherwise the 00:00:00 and
                    // 23:59:59 defaults are still passed, but with this flag false.
                    bool TimeFilter = false;

                    // Builds the JSON shape of a FreeSql DynamicFilterInfo, {Logic: And, Filters:
                    // [...]}, where each entry is a Field/Operator/Value triple and all entries
                    // must hold together.
                    JObject myQuery = new JObject();
                    myQuery.Add("Logic", "And");
                    JArray filter = new JArray();

                    List<string> operators = null;

                    foreach (var param in myParam)
                    {
                        // Comparing against a lowercased literal matches the already lowercased
                        // keys; the date and time keys set the window instead of adding a filter.
                        if (param.Key.ToLower() == "startDate".ToLower())
                        {
                            startDate = DateTime.Parse(param.Value);
                        }
                        else if (param.Key.ToLower() == "endDate".ToLower())
                        {
                            endDate = DateTime.Parse(param.Value);

                            // A bare date is widened to the end of that day: an endDate at
                            // 00:00:00 becomes 23:59:59 of the same day, while a value with a time
                            // such as 18:30 is kept as given.
                            if (endDate.TimeOfDay == TimeSpan.Parse("00:00:00"))
                            {
                                endDate = DateTime.Parse(param.Value).AddDays(1).AddSeconds(-1.0);
                            }
                            else
                            {
                                endDate = DateTime.Parse(param.Value);
                            }
                        }
                        else if (param.Key.ToLower() == "paymentMethod".ToLower())
                        {
                            // paymentmethod and paymenttype become equality filters on the Method
                            // and Type columns.
                            JObject item = new JObject
                                {
                                    { "Field", "Method"},
                                    { "Operator", "Eq"},
                                    { "Value", param.Value}
                                };
                            filter.Add(item);
                        }
                        else if (param.Key.ToLower() == "paymentType".ToLower())
                        {
                            JObject item = new JObject
                                {
                                    { "Field", "Type"},
                                    { "Operator", "Eq"},
                                    { "Value", param.Value}
                                };
                            filter.Add(item);
                        }
                        else if (param.Key.ToLower() == "operatorIds".ToLower())
                        {
                            // The raw comma list, e.g. '3,7', goes to the Any operator as one
                            // string value.
                            JObject item = new JObject
                                {
                                    { "Field", "OperatorId"},
                                    { "Operator", "Any"},
                                    { "Value", param.Value}
                                };

                            // The trimmed ids, as strings, are handed to the print template along
                            // with the payment list.
                            operators = param.Value.Split(',').Select(n => n.Trim()).ToList();
                            operatorId = param.Value.Split(',').Select(n => uint.Parse(n)).ToList();

                            filter.Add(item);
                        }
                        else if(param.Key.ToLower() == "startTime".ToLower())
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
                            // Any other key becomes an equality filter on a field of that
                            // lowercased name, so unknown keys reach the query as they are.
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

                    // Serializes the built JSON and deserializes it with Json.NET into a typed
                    // DynamicFilterInfo for the report service.
                    DynamicFilterInfo dfi = JsonConvert.DeserializeObject<DynamicFilterInfo>(myQuery.ToString());

                    // Find Data

                    List<OrderPayments> paymentList = ralnoTia.Service.Reports.PaymentReport.Details(dfi, startDate, endDate, startTime, endTime, TimeFilter);

                    // Print Payment Report

                    SettingPrinterLists receiptPrinter = GlobalCache.SettingListCache.SettingPrinterLists.Find(p => p.Id == myStation.ReceiptPrinter && p.Type == 1);

                    // The report query has already run here; a station without a matching type-1
                    // printer still ends in a 400 'No Printer!'.
                    if (receiptPrinter != null)
                    {
                        // The task is not awaited, so the reply does not wait for printing and
                        // errors inside the task never reach the catch below.
                        Task.Run(() =>
                        {
                            LocalPrintServer localPrintServer = new LocalPrintServer();

                            PrintQueueCollection localPrinterCollection = localPrintServer.GetPrintQueues(new[] {
                                       EnumeratedPrintQueueTypes.Local,
                                       EnumeratedPrintQueueTypes.Connections });

                            // Candidate names are serial port names first, then local and
                            // connected print queue names.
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
                                // Case-insensitive match against the trimmed configured name.
                                // Every match constructs a template, so a name found both as a
                                // port and as a queue is printed twice, and no match prints
                                // nothing.
                                if (printerName.ToLower() == receiptPrinter.PrinterName.Trim().ToLower())
                                {
                                    new DetailReportPrintTemplate(paymentList, receiptPrinter, myParam, operators);
                                }
                            }

                        });
                    }
                    else
                    {
                        throw new InvalidOperationException("No Printer!");
                    }


                    // Success only means printing was queued; AsText sends an empty body with
                    // text/html.
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    myResponse.AsText("",  "text/html");
                }
                catch (Exception se)
                {
                    // Every exception raised in the try, from header checks and parsing to the
                    // database query, answers 400 with the exception message as the body.
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(se.Message, myRequest, myResponse);
                }
            }, Method.GET.ToString());
        }
    }
}
