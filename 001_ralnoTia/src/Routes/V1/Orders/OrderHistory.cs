/*
 * Serves one page of a customer's orders, newest first, together with the count of all matching
 * orders. The query string is parsed the same way as the other order filters. startDate, endDate
 * and customerId are taken out, and every other key becomes an equality condition in a dynamic
 * filter. A customerId is required, and a date range is applied only when at least one date key is
 * present. Page and page size come from path segments. The reply is a ListPageModel holding List
 * and Count, or 400 with the exception message.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using SimpleHTTP.Common;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Web;
using FreeSql.DataAnnotations;
using static FreeSql.Internal.GlobalFilter;
using ralnoTia.Models;
using static ralnoTia.Common.MySqlORM;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.User;

namespace ralnoTia.Routes.V1.Orders
{
    public class OrderHistory : BaseRoute
    {
        string route;

        public OrderHistory()
        {
            route = GetRoutePath(this);
            
                Route.Add($"{route}/{{page}}/{{perpage}}/filter?{{query}}", (request, response, data) =>
                {
                    try
                    {
                        var queryString = request.Url.Query.Remove(0, 1).ToLower();
                        NameValueCollection queryParameters = HttpUtility.ParseQueryString(queryString);
                        //NameValueCollection didn't implement IEnumerable<KeyValuePair<string,string>>
                        Dictionary<string, string> dict = queryParameters.Cast<string>()
                                                                .ToDictionary(k => k, v => queryParameters[v]);
                        // The defaults cover today from 00:00:00 to 23:59:59. Giving only
                        // startDate ends the range at the end of today, and giving only endDate
                        // starts it at the beginning of today.
                        DateTime dt = DateTime.Now;
                        DateTime startDate = dt.Date;
                        DateTime endDate = dt.Date.AddDays(1).AddSeconds(-1);
                        int? customerId = null;
                        bool isDate = false;
                        JObject obj = new JObject();
                        obj.Add("Logic", "And");
                        JArray myArray = new JArray();

                        foreach (KeyValuePair<string, string> arr in dict)
                        {
                            if (arr.Key.ToLower() == "startDate".ToLower())
                            {
                                isDate = true;
                                startDate = DateTime.Parse(arr.Value);
                            }
                            else if (arr.Key.ToLower() == "endDate".ToLower())
                            {
                                isDate = true;
                                endDate = DateTime.Parse(arr.Value);
                                // A bare date parses to midnight, so it is widened to 23:59:59 of
                                // that day to take in the whole day. A value with an explicit time
                                // is kept as given.
                                if (endDate.TimeOfDay == TimeSpan.Parse("00:00:00"))
                                {
                                    endDate = DateTime.Parse(arr.Value).AddDays(1).AddSeconds(-1);
                                }
                                else
                                {
                                    endDate = DateTime.Parse(arr.Value);
                                }

                            }
                            else if (arr.Key.ToLower() == "customerId".ToLower())
                            {
                                // int.Parse throws on a non-numeric id, which ends in 400 like the
                                // other parse errors.
                                customerId = int.Parse(arr.Value) ;
                            }
                            else
                            {
                                JObject ob = new JObject
                                {
                                    {"Field", arr.Key },
                                    {"Operator", "EQ" },
                                    {"Value", arr.Value }
                                };
                                myArray.Add(ob);
                            }

                        }

                        obj.Add("Filters", myArray);

                        // json 字符串反序列化
                        var filters = JsonConvert.DeserializeObject<FreeSql.Internal.Model.DynamicFilterInfo>(obj.ToString());
                        // Without customerId the handler fails before any query runs, so this
                        // endpoint only ever lists one customer's orders.
                        if (!customerId.HasValue) throw new InvalidOperationException("No Customer");
                        var predicate = DB.Select<OrderLists>();
                        predicate.Where(o => o.CustomerId == customerId);
                         
                        if (isDate)
                        {
                            // Between includes both ends, which matches the inclusive 23:59:59 end
                            // set above.
                            predicate.Where(d => d.CreatedAt.Between(startDate, endDate));
                        }
                        if (filters.Filters.Count > 0)
                        {
                            predicate.WhereDynamicFilter(filters);
                        }
                        // Count runs before paging is added, so total is the number of all
                        // matching orders, not just those on this page.
                        predicate.Count(out long total);
                        // A perpage of zero or less skips paging and returns every match.
                        // Otherwise page is a one-based page number: page 2 with perpage 20 gives
                        // rows 21 to 40.
                        if (int.Parse(data["perpage"]) > 0)
                            predicate.Page(int.Parse(data["page"]), int.Parse(data["perpage"]));
                        predicate.OrderByDescending(c => c.Id);
                        var returnList = predicate.ToList();

                        var responseData = new ListPageModel();
                        responseData.List = returnList;
                        responseData.Count = total;
                        var retultObj = SerializeData(responseData);
                        response.WithContentType("application/json");
                        response.WithCORS();
                        response.WithCode(HttpStatusCode.OK);
                        GZipResponse(retultObj, request, response);
                    }
                    catch (Exception e)
                    {
                        response.WithContentType("application/json");
                        response.WithCORS();
                        response.WithCode(HttpStatusCode.BadRequest);
                        GZipResponse(e.Message, request, response);
                    }

                }, HttpMethods.Method.GET.ToString());
            
        }
    }
}
