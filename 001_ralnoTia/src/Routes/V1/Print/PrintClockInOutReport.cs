/*
 * Handles a GET that prints a clock-in/out report on the station's receipt printer. Query
 * parameters are split into a date range, an optional operator id, and equality filters on any
 * other fields. Those filters are combined into a FreeSql dynamic filter with And logic. The
 * matching ClockInOutList rows, newest Id first, go into a ReportClockInOutModel together with all
 * users. Printing then runs on a background task that matches the printer name against serial
 * ports and print queues. The caller gets 200 with 1 once the task is started, or 400 with the
 * exception message.
 */
using FreeSql;
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHTTP;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Setting;
using ralnoTia.Entity.User;
using ralnoTia.GlobalCache;
using ralnoTia.Models.Report;
using ralnoTia.PrintTemplate;
using static SimpleHTTP.Common.HttpMethods;

namespace ralnoTia.Routes.V1.Print
{
    public class PrintClockInOutReport : BaseRoute
    {
        private string route;

        public PrintClockInOutReport()
        {
            route = GetRoutePath(this);
            // The route carries a query placeholder, so all parameters arrive in the URL query.
            Route.Add(
                route + "/filter?{query}",
                (myRequest, myResponse, data) =>
                {
                    try
                    {
                        // Station
                        var stationID = myRequest.Headers.Get("StationID");
                        SettingStationLists myStation = null;
                        uint? operatorId;

                        // The station is mandatory here: a missing header or an unknown id throws,
                        // and the request becomes a 400.
                        if (stationID == null)
                        {
                            throw new InvalidOperationException("No Station Selected!");
                        }

                        myStation = MySqlORM.DB.Select<SettingStationLists>().Where(s => s.Id == uint.Parse(stationID)).ToOne();

                        if (myStation == null)
                        {
                            throw new InvalidOperationException("No Station!");
                        }

                        // Strips the leading '?' and lowercases the whole query, keys and values
                        // alike. An empty query makes Remove throw, which ends in a 400.
                        var url = myRequest.Url.Query.Remove(0, 1).ToLower();

                        NameValueCollection dict = HttpUtility.ParseQueryString(url);
                        // Keys and values are trimmed. A parameter without '=' has a null key and
                        // makes Trim throw, and two keys that are equal after trimming make
                        // ToDictionary throw.
                        var sm = dict.Cast<string>().ToDictionary(k => k.Trim(), v => dict[v].Trim());

                        // These defaults cover the current day, midnight to 23:59:59, but are only
                        // applied as a filter when a date parameter is present.
                        DateTime startDate = DateTime.Now.Date;
                        DateTime endDate = (DateTime.Now.Date.AddDays(1)).AddSeconds(-1);

                        // chk turns on the ClockIn range as soon as either date parameter appears,
                        // while the other bound keeps its default. So startdate alone reports from
                        // that moment to the end of today.
                        bool chk = false;
                        var json = new JObject();
                        operatorId = null;

                        // Builds JSON in the shape DynamicFilterInfo reads: a Logic of And plus a
                        // Filters array.
                        json.Add("Logic", "And");
                        var filterArray = new JArray();

                        foreach (var item in sm)
                        {
                            // Keys are already lowercase, so each one is compared with the
                            // lowercased parameter name.
                            if (item.Key.ToLower() == "startDate".ToLower())
                            {
                                chk = true;
                                startDate = DateTime.Parse(item.Value);
                            }
                            else if (item.Key.ToLower() == "endDate".ToLower())
                            {
                                chk = true;
                                endDate = DateTime.Parse(item.Value);
                                // A date-only end value, such as day D, parses to midnight and is
                                // widened to D 23:59:59 so that day is included.
                                if (endDate.TimeOfDay == TimeSpan.Parse("00:00:00"))
                                {
                                    endDate = DateTime.Parse(item.Value).AddDays(1).AddSeconds(-1);
                                }
                            }
                            else if (item.Key.ToLower() == "operatorId".ToLower())
                            {
                                operatorId = uint.Parse(item.Value);
                            }
                            else
                            {
                                // Every other parameter becomes an equality test on the field of
                                // that name, so status=1 gives Field status, Operator EQ, Value 1.
                                // Both the name and the value are already lowercase.
                                var obj = new JObject { { "Field", item.Key }, { "Operator", "EQ" }, { "Value", item.Value } };
                                filterArray.Add(obj);
                            }
                        }

                        json.Add("Filters", filterArray);

                        DynamicFilterInfo filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(json.ToString());

                        var query = MySqlORM.DB.Select<ClockInOutList>();

                        if (chk)
                        {
                            query.Where(d => d.ClockIn.Between(startDate, endDate));
                        }

                        // An empty Filters array is skipped rather than passed to
                        // WhereDynamicFilter.
                        if (filter.Filters.Count > 0)
                        {
                            query.WhereDynamicFilter(filter);
                        }

                        if (operatorId.HasValue)
                        {
                            // operatorId is matched exactly; without the parameter, rows of every
                            // operator are kept.
                            query.Where(c => c.OperatorId == operatorId);
                        }

                        query.OrderByDescending(c => c.Id);
                        var list = query.ToList();
                        // Every user is loaded, not only those appearing in the rows, and is
                        // handed to the template with the report.
                        var userList = MySqlORM.DB.Select<UserList>().ToList();


                        var report = new ReportClockInOutModel();
                        report.ClockInOutList = list;
                        report.UserLists = userList;
                        report.StartDate = startDate;
                        report.EndDate = endDate;

                        // Only a printer with the station's ReceiptPrinter Id and Type 1
                        // qualifies; with none found, the request fails with "No Printer!".
                        var receiptPrinter = SettingListCache.SettingPrinterLists.Find(p => p.Id == myStation.ReceiptPrinter && p.Type == 1);
                        if (receiptPrinter != null)
                        {
                            // Printing runs in the background and is not awaited. The response
                            // goes out right away, and any exception inside the task never reaches
                            // the catch below.
                            Task.Run(() =>
                            {
                                var print_server = new System.Printing.LocalPrintServer();
                                var print_queues = print_server.GetPrintQueues(new[] { System.Printing.EnumeratedPrintQueueTypes.Local, System.Printing.EnumeratedPrintQueueTypes.Connections });
                                var printers = new List<string>();

                                string[] serialPorts = System.IO.Ports.SerialPort.GetPortNames();
                                foreach (string sp in serialPorts)
                                {
                                    printers.Add(sp);
                                }

                                foreach (System.Printing.PrintQueue pq in print_queues)
                                {
                                    printers.Add(pq.Name);
                                }

                                foreach (var printer in printers)
                                {
                                    // Names compare case-insensitively after the configured name
                                    // is trimmed. Each matching entry constructs a template, so a
                                    // name present as both a port and a queue is used twice.
                                    if (printer.ToLower() == receiptPrinter.PrinterName.Trim().ToLower())
                                    {
                                        var clockInOutPrintTemplate = new ClockInOutPrintTemplate(report, receiptPrinter, operatorId);
                                    }
                                }
                            });
                        }
                        else
                        {
                            throw new InvalidOperationException("No Printer!");
                        }

                        // The success body is the serialized value 1.
                        string data1 = SerializeData(1);
                        myResponse.WithContentType("application/json");
                        myResponse.WithCORS();
                        myResponse.WithCode(HttpStatusCode.OK);
                        GZipResponse(data1, myRequest, myResponse);
                    }
                    catch (Exception e)
                    {
                        myResponse.WithContentType("application/json");
                        myResponse.WithCORS();
                        myResponse.WithCode(HttpStatusCode.BadRequest);
                        GZipResponse(e.Message, myRequest, myResponse);
                    }
                },
                Method.GET.ToString()
            );
        }
    }
}
