/*
 * Handles a POST that asks for a summary report for one station. The JSON body is read into a
 * report model, and the StationID header must name an existing station. Date, time, payment
 * method, operator and type filters are parsed into typed values, with today as the default range.
 * A "csv" download format hands the raw request strings to a Python script; any other format, or
 * none, builds a normalized model and passes it to Report. Success answers 200 with an empty JSON
 * object and any exception answers 400 with its message, both gzipped through GZipResponse.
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
    public partial class PdfSummaryReport : BaseRoute
    {
        private readonly string route;
        public PdfSummaryReport()
        {
            route = GetRoutePath(this);
            // The handler is registered once, in the constructor, for POST only, and every
            // matching request runs the lambda below.
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var sr1 = myRequest.InputStream)
                    {
                        using (var sr = new StreamReader(sr1, myRequest.ContentEncoding))
                        {
                            String stationID = myRequest.Headers.Get("StationID");
                            short[] paymentMethod = null;
                            List<uint> operatorId = null;
                            // If the body is empty or the literal null, DeserializeObject yields
                            // null, and the first member access below throws, which ends in a 400.
                            var reportSummaryModel = JsonConvert.DeserializeObject<ReportSummaryModel>(sr.ReadToEnd());
                            // The default range is the whole current day, midnight to 23:59:59, so
                            // a request without a date pair reports today.
                            var startDate = DateTime.Now.Date;
                            var endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
                            // Both times default to 00:00:00 and only change when the body
                            // supplies both startTime and endTime.
                            var startTime = new TimeSpan(0, 0, 0);
                            var endTime = new TimeSpan(0, 0, 0);
                            SettingStationLists myStation = null;
                            bool printText = false;
                            // The StationID header is required: a missing or empty header throws
                            // and becomes a 400.
                            if (!string.IsNullOrEmpty(stationID))
                            {
                                // uint.Parse throws on a non-numeric header, which also ends in a
                                // 400.
                                myStation = MySqlORM.DB.Select<SettingStationLists>().Where(s => s.Id == uint.Parse(stationID)).ToOne();

                                if (myStation == null)
                                {
                                    // A numeric id that matches no station returns here without
                                    // setting a status or writing a body.
                                    return;
                                }
                            }
                            else
                            {
                                throw new Exception("no station");
                            }

                            // Dates are only taken when both are given; a single date is ignored
                            // and the default day stays in place.
                            if (!string.IsNullOrEmpty(reportSummaryModel.startDate) && !string.IsNullOrEmpty(reportSummaryModel.endDate))
                            {
                                startDate = DateTime.Parse(reportSummaryModel.startDate);

                                endDate = DateTime.Parse(reportSummaryModel.endDate);
                                // A date-only end value parses to midnight, so it is pushed to
                                // 23:59:59 of the same day to make that day inclusive. For
                                // example, an end of day D becomes D 23:59:59, while an end with a
                                // time such as 18:00 is kept as sent.
                                if (endDate.TimeOfDay == TimeSpan.Parse("00:00:00"))
                                {
                                     endDate = DateTime.Parse(reportSummaryModel.endDate).AddDays(1).AddSeconds(-1);
                                }


                            }

                            if (!string.IsNullOrEmpty(reportSummaryModel.paymentMethod))
                            {
                                // Comma-separated codes are parsed, so "1,3" becomes {1, 3}. An
                                // empty entry such as "1,,3", or any non-number, throws
                                // FormatException and the request gets a 400.
                                paymentMethod = reportSummaryModel.paymentMethod.Split(',').Select(n => Int16.Parse(n)).ToArray();
                            }

                            if (!string.IsNullOrEmpty(reportSummaryModel.OperatorId))
                            {
                                // This uses the same parsing as the payment methods, into unsigned
                                // operator ids; null means no operator filter.
                                operatorId = reportSummaryModel.OperatorId.Split(',').Select(n => UInt32.Parse(n)).ToList();
                            }

                            // Times also need both values. When the date pair is present too, the
                            // start time is merged into startDate.
                            if (!string.IsNullOrEmpty(reportSummaryModel.startTime) && !string.IsNullOrEmpty(reportSummaryModel.endTime))
                            {
                                startTime = TimeSpan.Parse(reportSummaryModel.startTime);
                                endTime = TimeSpan.Parse(reportSummaryModel.endTime);

                                if (!string.IsNullOrEmpty(reportSummaryModel.startDate) && !string.IsNullOrEmpty(reportSummaryModel.endDate))
                                {
                                    // Rebuilds startDate from its short date text plus the time,
                                    // so day D with startTime 08:30 becomes D 08:30:00. The round
                                    // trip relies on DateTime.Parse reading the current culture's
                                    // own short date format.
                                    startDate = DateTime.Parse(startDate.ToShortDateString() + " " + startTime.ToString());
                                    if (string.IsNullOrEmpty(reportSummaryModel.endDate))
                                    {
                                        if (TimeSpan.Parse("00:00:00") == endTime)
                                        {
                                            endDate = DateTime.Parse(startDate.ToShortDateString() + " " + endTime.ToString());
                                        }
                                        else
                                        {
                                            endDate = DateTime.Parse(startDate.ToShortDateString() + " " + endTime.ToString());
                                        }

                                    }
                                }
                            }

                            List<uint> typeFilter = null;
                            if (!string.IsNullOrEmpty(reportSummaryModel.typeFilter))
                            {
                                // Type ids parse like operator ids; null means no type filter.
                                typeFilter = reportSummaryModel.typeFilter.Split(',').Select(n => UInt32.Parse(n)).ToList();
                            }

                            if (!string.IsNullOrEmpty(reportSummaryModel.DownloadFormat))
                            {
                                // Only the exact lowercase value "csv" takes this branch; any
                                // other value, such as "CSV", falls through to the printed report.
                                if (reportSummaryModel.DownloadFormat == "csv")
                                {
                                    // Save Summary in CSV
                                    if (!string.IsNullOrEmpty(reportSummaryModel.startDate))
                                    {
                                        // These parses discard their results. Their only effect is
                                        // that a malformed date or time throws here, so the
                                        // request gets a 400 before the script is started.
                                        DateTime.Parse(reportSummaryModel.startDate);
                                    }
                                    if (!string.IsNullOrEmpty(reportSummaryModel.endDate))
                                    {
                                        DateTime.Parse(reportSummaryModel.endDate);
                                    }
                                    if (!string.IsNullOrEmpty(reportSummaryModel.startTime))
                                    {
                                        TimeSpan.Parse(reportSummaryModel.startTime);
                                    }
                                    if (!string.IsNullOrEmpty(reportSummaryModel.endTime))
                                    {
                                        TimeSpan.Parse(reportSummaryModel.endTime);
                                    }

                                    // The script path is resolved against the application base
                                    // directory rather than the process working directory.
                                    string downloadPath =  AppDomain.CurrentDomain.BaseDirectory + "assets/scripts/Reports/SaveSummaryReport.py";

                                    List<string> scriptArgs = new List<string>();
                                    // The first array holds only the script path; the per-request
                                    // values travel in the second array.
                                    scriptArgs.Add(downloadPath);

                                    List<string> subArgData = new List<string>();
                                    // Values are passed in a fixed order. First comes the client
                                    // endpoint. Next come the raw startDate, endDate,
                                    // paymentMethod, OperatorId, typeFilter, startTime and endTime
                                    // strings exactly as sent, any of which may be null. Last
                                    // comes the StationID header, or an empty string.
                                    subArgData.Add(myRequest.RemoteEndPoint.ToString());
                                    subArgData.Add(reportSummaryModel.startDate);
                                    subArgData.Add(reportSummaryModel.endDate);
                                    subArgData.Add(reportSummaryModel.paymentMethod);
                                    subArgData.Add(reportSummaryModel.OperatorId);
                                    subArgData.Add(reportSummaryModel.typeFilter);
                                    subArgData.Add(reportSummaryModel.startTime);
                                    subArgData.Add(reportSummaryModel.endTime);
                                    subArgData.Add(string.IsNullOrEmpty(myRequest.Headers.Get("StationID")) ? "" : myRequest.Headers.Get("StationID"));

                                    PythonCaller.Call(scriptArgs.ToArray(),subArgData.ToArray());
                                }
                                else {
                                    printText = true;
                                }
                            }
                            else
                            {
                                printText = true;
                            }

                            if (printText)
                            {
                                // A fresh model carries the normalized values. Dates and times are
                                // turned back into strings in the current culture's format, lists
                                // are rejoined with commas, and unset filters stay null.
                                var reportSummaryModel1 = new ReportSummaryModel();
                                reportSummaryModel1.startDate = Convert.ToString(startDate);
                                reportSummaryModel1.endDate = Convert.ToString(endDate);
                                reportSummaryModel1.paymentMethod = paymentMethod == null ? null : String.Join(",", paymentMethod);
                                reportSummaryModel1.OperatorId = operatorId == null ? null : String.Join(",", operatorId.ToArray());
                                reportSummaryModel1.startTime = Convert.ToString(startTime);
                                reportSummaryModel1.endTime = Convert.ToString(endTime);
                                reportSummaryModel1.typeFilter = typeFilter == null ? null : String.Join(",", typeFilter.ToArray());
                                // ClientAddress holds only the IP, while ClientHost holds the IP
                                // with its port.
                                reportSummaryModel1.ClientAddress = myRequest.RemoteEndPoint.Address.ToString();
                                reportSummaryModel1.ClientHost = myRequest.RemoteEndPoint.ToString();
                                // int.Parse here, unlike the uint.Parse used for the lookup,
                                // throws for a station id above int.MaxValue.
                                reportSummaryModel1.stationId = int.Parse(stationID);

                                Report(reportSummaryModel1);
                            }

                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);

                            // The success body is an empty JSON object, and the CSV branch returns
                            // this same response whatever the script produced.
                            string data1 = SerializeData(new object());
                            GZipResponse(data1, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Errors are sent back as the bare exception message with status 400, still
                    // labelled as JSON.
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, Method.POST.ToString());
        }
		}
}
