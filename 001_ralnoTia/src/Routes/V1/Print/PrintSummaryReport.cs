/*
 * Registers a POST handler that reads report options from a JSON body and runs
 * PaymentReport.Summary over a date/time window with payment-method, operator and type filters.
 * The result is printed on the requesting station's receipt printer. The body is used twice: bound
 * to a ReportSummaryModel whose Item1 and Item2 flags pick types, and read as raw properties that
 * set dates, times, payment methods and operators. The StationID header is checked only after the
 * report query; a type-1 printer is then taken from the settings cache, and printing runs on an
 * unawaited task. The reply is an empty 200 once printing is queued, and any exception becomes a
 * 400 with its message.
 */
using FreeSql;
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHTTP.Common;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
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
using ralnoTia.Models.Report;
using ralnoTia.PrintTemplate;
using static SimpleHTTP.Common.HttpMethods;

namespace ralnoTia.Routes.V1.Print
{
    /// <summary>
    /// Print Summary Report
    /// </summary>
    public class PrintSummaryReport : BaseRoute
    {
        /// <summary>
        /// Set once from GetRoutePath(this) in the constructor.
        /// </summary>
        private readonly string route;
        /// <summary>
        /// Only registers the POST handler; each request gets fresh locals inside the lambda.
        /// </summary>
        public PrintSummaryReport()
        {
            // /v1/print/summaryreport
            // 生成报表报价打印
            this.route = GetRoutePath(this);

            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // The body is read fully in the request's encoding and parsed once as a
                    // JObject, which both readings below use.
                    using (Stream body = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            string BodyDATA = reader.ReadToEnd();

                            // Read now but checked only after the report has been built.
                            string stationID = myRequest.Headers.Get("StationID");

                            JObject requestObj = JsonConvert.DeserializeObject<JObject>(BodyDATA);

                            // Stays null unless paymentMethod is given; it goes to Summary
                            // directly rather than into the dynamic filter.
                            short[] paymentMethod = null;
                            List<uint> operatorId = null;

                            // Without date keys the window is today from 00:00:00 through
                            // 23:59:59.
                            DateTime startDate = DateTime.Now.Date;
                            DateTime endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1.0);

                            TimeSpan startTime = TimeSpan.Parse("00:00:00");
                            TimeSpan endTime = TimeSpan.Parse("23:59:59");

                            // Becomes true if either time key is present, and is passed to Summary
                            // together with both TimeSpans.
                            bool TimeFilter = false;

                            JObject myQuery = new JObject();
                            myQuery.Add("Logic", "And");
                            JArray filter = new JArray();

                            // The same body is also bound to ReportSummaryModel: Item1 adds type 1
                            // and Item2 adds type 2, so both false leave typeFilter empty.
                            ReportSummaryModel reportSummaryModel = JsonConvert.DeserializeObject<ReportSummaryModel>(requestObj.ToString());

                            List<uint> typeFilter = new List<uint>();

                            if (reportSummaryModel.Item1)
                            {
                                typeFilter.Add(1);
                            }

                            if (reportSummaryModel.Item2)
                            {
                                typeFilter.Add(2);
                            }

                            List<string> operators = null;

                            // Keys are compared case-insensitively and values keep their case,
                            // because the body is not lowercased. Keys other than the six handled
                            // below are ignored.
                            foreach (var param in requestObj)
                            {
                                if (param.Key.ToLower() == "startDate".ToLower())
                                {
                                    startDate = DateTime.Parse(param.Value.ToString());
                                }
                                else if (param.Key.ToLower() == "endDate".ToLower())
                                {
                                    endDate = DateTime.Parse(param.Value.ToString());

                                    // A midnight endDate is widened to 23:59:59 of that day; a
                                    // value with a time such as 18:30 is kept as given.
                                    if (endDate.TimeOfDay == TimeSpan.Parse("00:00:00"))
                                    {
                                        endDate = DateTime.Parse(param.Value.ToString()).AddDays(1).AddSeconds(-1.0);
                                    }
                                    else
                                    {
                                        endDate = DateTime.Parse(param.Value.ToString());
                                    }

                                }
                                else if (param.Key.ToLower() == "startTime".ToLower())
                                {
                                    TimeFilter = true;
                                    startTime = TimeSpan.Parse(param.Value.ToString());
                                }
                                else if (param.Key.ToLower() == "endTime".ToLower())
                                {
                                    TimeFilter = true;
                                    endTime = TimeSpan.Parse(param.Value.ToString());
                                }
                                else if (param.Key.ToLower() == "paymentMethod".ToLower())
                                {
                                    // A comma list such as '1,4' becomes {1, 4}; a non-numeric or
                                    // out-of-range entry makes short.Parse throw and ends in a
                                    // 400.
                                    paymentMethod = param.Value.ToString().Split(',').Select(n => short.Parse(n)).ToArray();
                                }
                                else if (param.Key.ToLower() == "operatorIds".ToLower())
                                {
                                    // The comma list goes to the Any operator on OperatorId as one
                                    // string.
                                    JObject item = new JObject
                                {
                                    { "Field", "OperatorId"},
                                    { "Operator", "Any"},
                                    { "Value", param.Value.ToString()}
                                };

                                    // The trimmed ids, kept as strings, are passed to the print
                                    // template.
                                    operators = param.Value.ToString().Split(',').Select(n => n.Trim()).ToList();
                                    operatorId = param.Value.ToString().Split(',').Select(n => uint.Parse(n)).ToList();

                                    filter.Add(item);
                                }
                            }

                            myQuery.Add("Filters", filter);

                            // Json.NET turns the built JSON into the DynamicFilterInfo; with no
                            // operatorIds key it holds an empty filter list.
                            DynamicFilterInfo dfi = JsonConvert.DeserializeObject<DynamicFilterInfo>(myQuery.ToString());

                            // Find Data

                            var reportData = ralnoTia.Service.Reports.PaymentReport.Summary(paymentMethod, dfi, startDate, endDate, startTime, endTime, TimeFilter, typeFilter, null, null);

                            // Print Summary Report

                            SettingStationLists myStation = null;
                            // The station check happens after the report query, so a missing or
                            // unknown StationID fails only after the data has been loaded.
                            if (stationID == null)
                            {
                                throw new InvalidOperationException("No Station Selected!");
                            }
                            else
                            {
                                myStation = MySqlORM.DB.Select<SettingStationLists>().Where(s => s.Id == uint.Parse(stationID)).ToOne();

                                if(myStation == null)
                                {
                                    throw new InvalidOperationException("No Station!");
                                }
                            }

                            // Takes the first cached printer with the station's ReceiptPrinter id
                            // and Type 1; if none exists, the request fails with 'No Printer!'.
                            SettingPrinterLists receiptPrinter = GlobalCache.SettingListCache.SettingPrinterLists.Find(p => p.Id == myStation.ReceiptPrinter && p.Type == 1);
                            if (receiptPrinter != null)
                            {
                                // The task is not awaited, so the reply does not wait for printing
                                // and print errors never reach the catch below.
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
                                        // Case-insensitive match against the trimmed configured
                                        // name; a name listed both as a port and as a queue is
                                        // printed twice, and no match prints nothing.
                                        if (printerName.ToLower() == receiptPrinter.PrinterName.Trim().ToLower())
                                        {
                                            // Besides the data and operator names, the template
                                            // receives the parsed body model.
                                            new SummaryReportPrintTemplate(reportData, receiptPrinter, reportSummaryModel, operators);
                                        }
                                    }

                                });
                            }
                            else
                            {
                                throw new InvalidOperationException("No Printer!");
                            }


                            // Success only means printing was queued; the body is empty text/html.
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            myResponse.AsText("", "text/html");
                        }
                    }
                }
                catch (Exception se)
                {
                    // Any exception in the try, including parse failures of body values, answers
                    // 400 with its message.
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(se.Message, myRequest, myResponse);
                }
            }, Method.POST.ToString());
        }
    }
}
