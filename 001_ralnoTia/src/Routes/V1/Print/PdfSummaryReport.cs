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
                            var reportSummaryModel = JsonConvert.DeserializeObject<ReportSummaryModel>(data["query"]);
                            var startDate = DateTime.Now.Date;
                            var endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
                            var startTime = new TimeSpan(0, 0, 0);
                            var endTime = new TimeSpan(0, 0, 0);
                            SettingStationLists myStation = null;
                            bool printText = false;
                            if (!string.IsNullOrEmpty(stationID))
                            {
                                myStation = MySqlORM.DB.Select<SettingStationLists>().Where(s => s.Id == uint.Parse(stationID)).ToOne();

                                if (myStation == null)
                                {
                                    return;
                                }
                            }
                            else
                            {
                                throw new Exception("no station");
                            }

                            if (!string.IsNullOrEmpty(reportSummaryModel.StartDate) && !string.IsNullOrEmpty(reportSummaryModel.EndDate))
                            {
                                startDate = DateTime.Parse(reportSummaryModel.StartDate);

                                endDate = DateTime.Parse(reportSummaryModel.EndDate);
                                if (endDate.TimeOfDay == TimeSpan.Parse("00:00:00"))
                                {
                                     endDate = DateTime.Parse(reportSummaryModel.EndDate).AddDays(1).AddSeconds(-1);
                                }


                            }

                            if (!string.IsNullOrEmpty(reportSummaryModel.PaymentMethod))
                            {
                                paymentMethod = reportSummaryModel.PaymentMethod.Split(',').Select(n => Int16.Parse(n)).ToArray();
                            }

                            if (!string.IsNullOrEmpty(reportSummaryModel.OperatorId))
                            {
                                operatorId = reportSummaryModel.OperatorId.Split(',').Select(n => UInt32.Parse(n)).ToList();
                            }

                            if (!string.IsNullOrEmpty(reportSummaryModel.StartTime) && !string.IsNullOrEmpty(reportSummaryModel.EndTime))
                            {
                                startTime = TimeSpan.Parse(reportSummaryModel.StartTime);
                                endTime = TimeSpan.Parse(reportSummaryModel.EndTime);

                                if (!string.IsNullOrEmpty(reportSummaryModel.StartDate) && !string.IsNullOrEmpty(reportSummaryModel.EndDate))
                                {
                                    startDate = DateTime.Parse(startDate.ToShortDateString() + " " + startTime.ToString());
                                    if (string.IsNullOrEmpty(reportSummaryModel.EndDate))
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
                            if (!string.IsNullOrEmpty(reportSummaryModel.TypeFilter))
                            {
                                typeFilter = reportSummaryModel.TypeFilter.Split(',').Select(n => UInt32.Parse(n)).ToList();
                            }

                            if (!string.IsNullOrEmpty(reportSummaryModel.DownloadFormat))
                            {
                                if (reportSummaryModel.DownloadFormat == "csv")
                                {
                                    // Save Summary in CSV
                                    if (!string.IsNullOrEmpty(reportSummaryModel.StartDate))
                                    {
                                        DateTime.Parse(reportSummaryModel.StartDate);
                                    }
                                    if (!string.IsNullOrEmpty(reportSummaryModel.EndDate))
                                    {
                                        DateTime.Parse(reportSummaryModel.EndDate);
                                    }
                                    if (!string.IsNullOrEmpty(reportSummaryModel.StartTime))
                                    {
                                        TimeSpan.Parse(reportSummaryModel.StartTime);
                                    }
                                    if (!string.IsNullOrEmpty(reportSummaryModel.EndTime))
                                    {
                                        TimeSpan.Parse(reportSummaryModel.EndTime);
                                    }

                                    string downloadPath =  AppDomain.CurrentDomain.BaseDirectory + "assets/scripts/Reports/SaveSummaryReport.py";

                                    List<string> scriptArgs = new List<string>();
                                    scriptArgs.Add(downloadPath);

                                    List<string> subArgData = new List<string>();
                                    subArgData.Add(myRequest.RemoteEndPoint.ToString());
                                    subArgData.Add(reportSummaryModel.StartDate);
                                    subArgData.Add(reportSummaryModel.EndDate);
                                    subArgData.Add(reportSummaryModel.PaymentMethod);
                                    subArgData.Add(reportSummaryModel.OperatorId);
                                    subArgData.Add(reportSummaryModel.TypeFilter);
                                    subArgData.Add(reportSummaryModel.StartTime);
                                    subArgData.Add(reportSummaryModel.EndTime);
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
                                var reportSummaryModel1 = new ReportSummaryModel();
                                reportSummaryModel1.StartDate = Convert.ToString(startDate);
                                reportSummaryModel1.EndDate = Convert.ToString(endDate);
                                reportSummaryModel1.PaymentMethod = Convert.ToString(paymentMethod);
                                reportSummaryModel1.OperatorId = operatorId == null ? null : String.Join(",", operatorId.ToArray());
                                reportSummaryModel1.StartTime = Convert.ToString(startTime);
                                reportSummaryModel1.EndTime = Convert.ToString(endTime);
                                reportSummaryModel1.TypeFilter = typeFilter == null ? null : String.Join(",", typeFilter.ToArray());
                                reportSummaryModel1.ClientAddress = data["clientIp"];
                                reportSummaryModel1.ClientHost = data["clientHost"];
                                reportSummaryModel1.StationId = string.IsNullOrEmpty(myRequest.Headers.Get("StationID")) ? "" : myRequest.Headers.Get("StationID");

                                Report(reportSummaryModel1);
                            }

                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);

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
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, Method.POST.ToString());
        }
		}
}
