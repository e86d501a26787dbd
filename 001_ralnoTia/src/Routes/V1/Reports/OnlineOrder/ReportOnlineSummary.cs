/*
 * Serves a GET report that totals online orders over a date range. The range can be narrowed to a
 * daily time window and by extra column equality filters taken from the query string. The handler
 * parses the query into a dictionary: four reserved keys set the date and time bounds, and every
 * other key becomes an EQ condition in a FreeSql DynamicFilterInfo. It then loads the matching
 * OnlineOrders rows, sums their money columns in memory and returns the totals as a JSON object of
 * names mapped to decimals. Any parse or database failure yields a 400 with the exception message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ralnoTia.Common;
using static SimpleHTTP.Common.HttpMethods;
using SimpleHttp;

namespace ralnoTia.Routes.V1.Reports.OnlineOrder
{
    public class ReportOnlineSummary : BaseRoute
    {
        private string route;

        public ReportOnlineSummary()
        {
            route = GetRoutePath(this);


            // Registered under {route}/filter with a query string; the query is read from
            // myRequest.Url rather than from data.
            SimpleHttp.Route.Add($"{route}/filter?{{query}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    Dictionary<string,decimal> retDict = new Dictionary<string,decimal>();
                    // Url.Query starts with '?', which Remove(0, 1) drops. The whole string is
                    // lowercased first, so keys and values both arrive in lowercase, including the
                    // values used in the dynamic filters.
                    string s = myRequest.Url.Query.Remove(0, 1).ToLower();
                    var dict = HttpUtility.ParseQueryString(s);
                    // ParseQueryString joins a repeated parameter into one comma-separated value,
                    // so ToDictionary does not see it as a duplicate key.
                    var get = dict.Cast<string>().ToDictionary(k => k.Trim(), v => dict[v].Trim());


                    // Without startDate or endDate, the range is today from 00:00:00 through
                    // 23:59:59.
                    DateTime startDate = DateTime.Now.Date;
                    DateTime endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
                    TimeSpan startTime = TimeSpan.Parse("00:00:00");
                    TimeSpan endTime = TimeSpan.Parse("23:59:59");
                    bool isTimeFilter = false;

                    JObject filters = new JObject();
                    filters.Add("Logic", "And");
                    JArray filtersArray = new JArray();

                    foreach (var item in get)
                    {
                        if (item.Key.ToLower() == "startDate".ToLower())
                        {
                            startDate = DateTime.Parse(item.Value);
                        }
                        else if (item.Key.ToLower() == "endDate".ToLower())
                        {
                            // An endDate with no time part is stretched to the last second of that
                            // day, so an endDate equal to startDate covers one full day; an
                            // endDate that has a time is used exactly as given.
                            if ((DateTime.Parse(item.Value).TimeOfDay == TimeSpan.Parse("00:00:00")))
                            {
                                endDate = DateTime.Parse(item.Value).AddDays(1).AddSeconds(-1);
                            }
                            else
                            {
                                endDate = DateTime.Parse(item.Value);
                            }

                        }
                        else if (item.Key.ToLower() == "startTime".ToLower())
                        {
                            // Supplying either time key turns on the time-of-day filter while the
                            // other bound keeps its default, so startTime=18:00 alone keeps orders
                            // from 18:00 to 23:59:59 on each day.
                            isTimeFilter = true;
                            startTime = TimeSpan.Parse(item.Value);
                        }
                        else if (item.Key.ToLower() == "endTime".ToLower())
                        {
                            isTimeFilter = true;
                            endTime = TimeSpan.Parse(item.Value);
                        }
                        else
                        {
                            // Every other key becomes an equality condition whose Field is the key
                            // and whose Value is the parameter value.
                            JObject filtersObj = new JObject()
                            {
                                {"Field",item.Key},
                                {"Operator","EQ"},
                                {"Value",item.Value}
                            };
                            filtersArray.Add(filtersObj);
                        }

                    }


                    filters.Add("Filters", filtersArray);

                    // The JSON shape matches FreeSql's DynamicFilterInfo, with all conditions
                    // joined by And.
                    DynamicFilterInfo dynamicFilterInfo = JsonConvert.DeserializeObject<DynamicFilterInfo>(filters.ToString());
                    var orderCount = 0;
                    var tips = 0M;
                    var tax = 0M;
                    var discount = 0M;
                    var delivery = 0M;
                    var serviceFee = 0M;
                    var cdpTotal = 0M;
                    var total = 0M;

                    var select = MySqlORM.DB.Select<Entity.Order.OnlineOrders>();
                    // Between is inclusive at both ends, which is why the end bounds sit one
                    // second before midnight.
                    select.Where(d => d.OrderDate.Between(startDate, endDate));
                    if(isTimeFilter)
                    {
                        // Compares only the time of day, so a window such as 11:00 to 14:00
                        // applies to every day inside the date range.
                        select.Where(o=>o.OrderDate.TimeOfDay >= startTime && o.OrderDate.TimeOfDay <= endTime);
                    }
                    // Skipped when no extra keys were given, so an empty filter list is never
                    // passed to WhereDynamicFilter.
                    if (dynamicFilterInfo.Filters.Count > 0)
                        select.WhereDynamicFilter(dynamicFilterInfo);
                    var list = select.ToList();

                    // The sums run in memory over the loaded rows; an empty result gives zero for
                    // every total and an orderCount of 0.
                    var subTotal = list.Sum(t => t.Subtotal);
                    
                    retDict.Add("subTotal",subTotal);
                    orderCount = list.Count();
                    tips = list.Sum(t => t.Tips);
                    retDict.Add("paymentTips",tips);
                    tax = list.Sum(t => t.Tax);
                    discount = list.Sum(t => t.Discount);
                    delivery = list.Sum(t => t.Shipping);
                    cdpTotal = list.Sum(t => t.CdpTotal);
                    total = list.Sum(t => t.Total);
                    retDict.Add("total",total);
                    // orderCount is an int, converted to decimal to fit the dictionary's value
                    // type.
                    retDict.Add("orderCount",orderCount);
                    retDict.Add("taxTotal",tax);
                    retDict.Add("orderDiscountTotal",discount);
                    retDict.Add("deliveryFeeTotal",delivery);
                    retDict.Add("serviceFeeTotal",serviceFee);
                    
                    
                    var resText = SerializeData(retDict);
                    myResponse.WithContentType(@"application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(resText, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType(@"application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            },
            Method.Get.ToString());

        }



    }
}
