/*
 * Parses a platform summary request into a date window, an optional time-of-day window and ANDed
 * equality filters. It then passes them all to PlatformReport.SummaryReport and returns its
 * serialized result. The date window defaults to today and the time window to 00:00:00 through
 * 23:59:59. Parse or report errors give status 400 with the exception message.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using ralnoTia.Service.Reports;

namespace ralnoTia.Routes.V1.Reports
{
    public class ReportPlatform : BaseRoute
    {
        string route;
        public ReportPlatform()
        {
            route = GetRoutePath(this);

            Route.Add(route + "/filter?{query}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // The leading '?' is stripped and the query, values included, is lowercased.
                    // An empty query makes Remove throw.
                    var Params = myRequest.Url.Query.Remove(0, 1).ToLower();
                    NameValueCollection dict = HttpUtility.ParseQueryString(Params);
                    Dictionary<string, string> query =
                        dict.Cast<string>().ToDictionary(k => k.Trim(), v => dict[v].Trim());

                    DateTime startDate = DateTime.Now.Date;
                    DateTime endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
                    // These are full-day defaults, so a request giving only startTime or only
                    // endTime keeps the other bound at the day edge.
                    TimeSpan startTime = TimeSpan.Parse("00:00:00");
                    TimeSpan endTime = TimeSpan.Parse("23:59:59");
                    // Turns true as soon as startTime or endTime is present, whatever its value,
                    // and is passed along with both times.
                    bool byTime = false;
                    JObject filter = new JObject();
                    filter.Add("Logic", "And");
                    JArray filters = new JArray();
                    foreach (KeyValuePair<string, string> item in query)
                    {
                        if (item.Key.ToLower() == "startDate".ToLower())
                        {
                            startDate = DateTime.Parse(item.Value);
                        }
                        else if (item.Key.ToLower() == "endDate".ToLower())
                        {
                            //如果時間是00:00:00，就需要算到23:59:59
                            if (DateTime.Parse(item.Value).TimeOfDay == TimeSpan.Parse("00:00:00"))
                            {
                                // Only an exact midnight is treated as a bare day and stretched to
                                // its last second.
                                endDate = DateTime.Parse(item.Value).Date.AddDays(1).AddSeconds(-1);
                            }
                            else
                            {
                                endDate = DateTime.Parse(item.Value);
                            }

                        }
                        else if (item.Key.ToLower() == "startTime".ToLower())
                        {
                            byTime = true;

                            // TimeSpan.Parse accepts values such as "14:30". An unparsable value
                            // throws and ends in 400.
                            startTime = TimeSpan.Parse(item.Value);
                        }
                        else if (item.Key.ToLower() == "endTime".ToLower())
                        {
                            byTime = true;

                            endTime = TimeSpan.Parse(item.Value);
                        }
                        else
                        {
                            // Any key other than the four date and time keys becomes an EQ
                            // condition on that lowercased field name.
                            JObject child = new JObject
                            {
                                {"Field",item.Key},
                                {"Operator","EQ"},
                                {"Value",item.Value}
                            };
                            filters.Add(child);
                        }
                    }
                    filter.Add("Filters", filters);

                    // Turns the built JObject into FreeSql's DynamicFilterInfo with Logic And.
                    // Filters is empty when only date and time keys were sent.
                    var filterInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<FreeSql.Internal.Model.DynamicFilterInfo>(filter.ToString());

                    // SummaryReport decides how the date window, time window and filters combine;
                    // this route only collects them.
                    var result = PlatformReport.SummaryReport(filterInfo, startDate, endDate, startTime, endTime, byTime);

                    string json = SerializeData(result);

                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.OK);
                    GZipResponse(json, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, SimpleHTTP.Common.HttpMethods.Method.GET.ToString());

        }


    }
}
