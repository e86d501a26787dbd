/*
 * Serves a paged list of loyalty point log entries, each paired with the order it refers to. The
 * handler is registered in the constructor under GetRoutePath's path for this class. The query
 * string becomes equality filters on the log rows, one page is fetched, and a second query loads
 * that page's orders by id. The response carries the items plus the unpaged total, which is also
 * sent in a total header. Failures return the exception message with status 400.
 */
using FreeSql;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static SimpleHTTP.Common.HttpMethods;
using System;
using System.Collections.Generic;
using System.Linq;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Models;
using SimpleHttp;

namespace ralnoTia.Routes.V1.Orders
{
    public class LoyaltyFilter : BaseRoute
    {
        string route = null;
        public LoyaltyFilter()
        {
            route = GetRoutePath(this);
            SimpleHttp.Route.Add(route + "/{page}/{perpage}/filter?{query}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Strips the '?' and lowercases the query, so field names and values reach the
                    // filter in lower case.
                    string kv = myRequest.Url.Query.Remove(0, 1).ToLower();
                    var dict = System.Web.HttpUtility.ParseQueryString(kv);
                    var queryParams = dict.Cast<string>().ToDictionary(k => k, v => dict[v]);
                    JObject filter = new JObject();
                    filter.Add("Logic", "And");
                    JArray jArray = new JArray();

                    foreach (var d in queryParams)
                    {
                        // Every query pair becomes an EQ condition, all joined by And. There are
                        // no special keys here.
                        JObject j = new JObject
                        {
                            { "Field", d.Key },
                            { "Operator", "EQ" },
                            { "Value", d.Value }
                        };
                        jArray.Add(j);
                    }
                    filter.Add("Filters", jArray);
                    var dyFilter = JsonConvert.DeserializeObject<FreeSql.Internal.Model.DynamicFilterInfo>(filter.ToString());
                    var select = MySqlORM.DB.Select<LoyaltyPointsLogs>();

                    if (dyFilter.Filters.Count > 0)
                    {
                        select.WhereDynamicFilter(dyFilter);
                    }
                    // The join and the Status filter below narrow the logs. The single-parameter
                    // lambda means Status is read from the log row.
                    select.LeftJoin<OrderLists>((a, b) => a.OrderId == b.Id);
                    select.Where(o => o.Status == 1);
                    select.OrderByDescending(s => s.Id);
                    // Total is counted before Page, so it is the size of all matches, not of this
                    // page.
                    select.Count(out long total);
                    // Unlike the customer listing, paging always runs here.
                    select.Page(int.Parse(data["page"]), int.Parse(data["perpage"]));
                    var logs = select.ToList();
                    var orderIds = logs.Select(log => log.OrderId).Distinct().ToList();

                    // One query fetches all orders for the page's logs instead of one query per
                    // log.
                    var orderLists = MySqlORM.DB.Select<OrderLists>().Where(o => orderIds.Contains(o.Id)).ToList();

                    // A log whose order is not found gets a null OrderList.
                    var items = logs.Select(log => new
                    {
                        LoyaltyPointsLog = log,
                        OrderList = orderLists.FirstOrDefault(order => order.Id == log.OrderId)
                    }).ToList();
                    var result = new { items, total };

                    string json = SerializeData(result);
                    myResponse.WithContentType("application/json").WithCORS().WithHeader("total", total.ToString()).WithCode(System.Net.HttpStatusCode.OK);
                    GZipResponse(json, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, Method.GET.ToString());
        }
    }
}
