/*
 * Serves order data for synchronisation through two endpoints. A GET with page, page size and a
 * query string turns each query parameter into an equality filter and treats startDate and endDate
 * as a creation-time range. It then counts the matching orders, optionally pages them, and loads
 * each order's items with their additionals, returning the rows with the total count. A PUT with
 * an order id sets that order's IsSyncronized to 1 and returns the affected-row count. Both
 * endpoints answer errors with 400 and the exception message.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using ralnoTia.Entity.Order;
using ralnoTia.Models;
using HTTP_METHOD = ralnoTia.Enum.ApiMethods.Method;
using SimpleHttp;

namespace ralnoTia.Routes.V1.Orders
{
    public class OrderSync : BaseRoute
    {
        private string route;
        public OrderSync()
        {
            route = GetRoutePath(this);

            SimpleHttp.Route.Add(route + "/{page}/{perpage}/filter?{query}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // The whole query string, values included, is lower-cased before parsing. That
                    // is why key matching below compares lower-case names, and why filter values
                    // reach the database in lower case.
                    var filter = myRequest.Url.Query.ToLower();
                    var dict = HttpUtility.ParseQueryString(filter);
                    Dictionary<string, string> parameters = dict.Cast<string>().ToDictionary(k => k, v => dict[v]);
                    bool hasStartEndDate = false;
                    // Without dates in the query, the range defaults to today from midnight to
                    // 23:59:59. It is applied only when hasStartEndDate is set.
                    var sd = DateTime.Now;
                    var startDate = sd.Date;
                    var endDate = sd.Date.AddDays(1).AddSeconds(-1);

                    var filterObject = new JObject();
                    filterObject.Add("Logic", "And");
                    var filters = new JArray();
                    foreach (KeyValuePair<string, string> pair in parameters)
                    {
                        if (pair.Key.ToLower() == "startDate".ToLower())
                        {
                            hasStartEndDate = true;
                            startDate = DateTime.Parse(pair.Value);
                        }
                        else if (pair.Key.ToLower() == "endDate".ToLower())
                        {
                            hasStartEndDate = true;
                            // An end date with no time part is widened to cover its whole day:
                            // midnight plus one day minus one second gives 23:59:59 of that same
                            // day. An end date that has a time is used exactly as given.
                            if (DateTime.Parse(pair.Value).TimeOfDay == TimeSpan.Parse("00:00:00"))
                            {
                                endDate = DateTime.Parse(pair.Value).AddDays(1).AddSeconds(-1);
                            }
                            else
                            {
                                endDate = DateTime.Parse(pair.Value);
                            }
                        }
                        else
                        {
                            // Every other parameter becomes an EQ condition on the field of that
                            // name, and all of them are joined with And.
                            var obj = new JObject {
                            {"Field", pair.Key },
                            {"Operator","EQ" },
                            {"Value",pair.Value }
                        };
                            filters.Add(obj);
                        }
                    }
                    filterObject.Add("Filters", filters);
                    // The JObject is built in the shape of DynamicFilterInfo, so it deserializes
                    // straight into FreeSql's filter model.
                    var filterInfo = JsonConvert.DeserializeObject<FreeSql.Internal.Model.DynamicFilterInfo>(filterObject.ToString());

                    var selected = ralnoTia.Common.MySqlORM.DB.Select<OrderLists>();
                    if (hasStartEndDate)
                    {
                        selected.Where(d => d.CreatedAt.Between(startDate, endDate));
                    }
                    // When there are no plain filters, the dynamic filter is skipped entirely.
                    if (filterInfo.Filters.Count > 0)
                        selected.WhereDynamicFilter(filterInfo);
                    var count = 0L;
                    // The count runs before paging, so Count holds the total of all matching
                    // orders, not just the current page.
                    selected.Count(out count);
                    // A perpage of zero or less turns paging off and returns every matching order.
                    // Otherwise page and perpage go to Page; for example, page 2 with perpage 20
                    // yields rows 21 to 40.
                    if (int.Parse(data["perpage"]) > 0)
                        selected.Page(int.Parse(data["page"]), int.Parse(data["perpage"]));

                    selected.IncludeMany(o => o.OrderItemList,
                                    then => then.IncludeMany(i => i.Additionals)
                                    );

                    var rows = selected.ToList();

                    ListPageModel page = new ListPageModel();
                    page.List = rows;
                    page.Count = count;
                    string jsonString = SerializeData(page);

                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(jsonString, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HTTP_METHOD.GET.ToString());

            SimpleHttp.Route.Add(route + "/{orderId}", (myRequest, myResponse, data) =>
            {
                try
                {
                    int result = 0;

                    ulong orderId = ulong.Parse(data["orderId"]);
                    // The update targets the primary key and sets IsSyncronized to 1. result is
                    // the number of affected rows, which is 0 when no order has that id.
                    result = ralnoTia.Common.MySqlORM.DB.Update<OrderLists>(orderId).
                        Set(o => o.IsSyncronized == 1).
                        ExecuteAffrows();
                    string jsonString = SerializeData(result);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(jsonString, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HTTP_METHOD.PUT.ToString());
        }
        private static object lockme = new object();
    }
}
