/*
 * Registers a GET report that counts, per cached menu item, how many status-1 order item rows fall
 * in a date range, optionally for one operator. startDate and endDate set the range, which
 * defaults to today, and operatorId narrows the rows by operator. Any other parameter becomes an
 * equality filter. One query fetches the rows, and the counting runs in memory over the menu item
 * cache. The reply is a gzipped JSON object of item name to row count, or a 400 with the exception
 * message.
 */
using FreeSql;
using FreeSql.Internal.Model;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using SimpleHTTP;
using static SimpleHTTP.Common.HttpMethods;
using SimpleHTTP.Responses;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Web;
using ralnoTia.Common;
using ralnoTia.Entity.Order;

namespace ralnoTia.Routes.V1.Reports
{
    public class ReportOperatorOrderItem : BaseRoute
    {
        private string route;
        public ReportOperatorOrderItem()
        {
            route = GetRoutePath(this);
            Route.Add($"{route}/filter?{{query}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    var data1 = new Dictionary<string, int>();
                    // The whole query, values included, is lowercased after its leading '?' is
                    // removed; an empty query throws here and returns 400.
                    string query = myRequest.Url.Query.Remove(0, 1).ToLower();
                    var dict = HttpUtility.ParseQueryString(query);
                    Dictionary<string, string> pair = dict.Cast<string>().ToDictionary(k => k.Trim(), v => dict[v].Trim());
                    var startDate = DateTime.Now.Date;
                    var endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);

                    // Zero stands for any operator, so an explicit operatorId=0 also disables the
                    // operator filter.
                    uint operatorId = 0;
                    var newJson = new JObject();
                    newJson.Add("Logic", "And");
                    var arrayJson = new JArray();
                    foreach (var itm in pair)
                    {
                        if (itm.Key.ToLower() == "startDate".ToLower())
                        {
                            startDate = DateTime.Parse(itm.Value);
                        }
                        else if (itm.Key.ToLower() == "endDate".ToLower())
                        {
                            // A midnight end value is extended to 23:59:59 of the same day so the
                            // whole day is included.
                            if (DateTime.Parse(itm.Value).TimeOfDay == TimeSpan.Parse("00:00:00"))
                            {
                                endDate = DateTime.Parse(itm.Value).AddDays(1).AddSeconds(-1);
                            }
                            else
                            {
                                endDate = DateTime.Parse(itm.Value);
                            }
                        }
                        else if (itm.Key.ToLower() == "operatorId".ToLower())
                        {
                            operatorId = uint.Parse(itm.Value);
                        }
                        else
                        {
                            // Each remaining parameter turns into an EQ condition on an OrderItems
                            // field, all combined with And.
                            var filterFields = new JObject { { "Field", itm.Key }, { "Operator", "EQ" }, { "Value", itm.Value } };
                            arrayJson.Add(filterFields);
                        }
                    }
                    newJson.Add("Filters", arrayJson);
                    var dynamicFilter = JsonConvert.DeserializeObject<DynamicFilterInfo>(newJson.ToString());

                    var MyOrderItemQuery = MySqlORM.DB.Select<OrderItems>();
                    MyOrderItemQuery.Where(d => d.CreatedAt.Between(startDate, endDate));
                    if (operatorId != 0)
                    {
                        MyOrderItemQuery.Where(d => d.OperatorId == operatorId);
                    }
                    // The dynamic filter is added only when extra parameters exist.
                    if (dynamicFilter.Filters.Count > 0)
                    {
                        MyOrderItemQuery.WhereDynamicFilter(dynamicFilter);
                    }
                    MyOrderItemQuery.Where(o => o.Status == 1);
                    var MyOrderItems = MyOrderItemQuery.ToList();


                    foreach (var item in GlobalCache.MenuListCache.MenuItems)
                    {
                        // Counts rows, not Quantity, so one line with quantity 3 counts as 1. The
                        // daily report differs here, since it sums Quantity.
                        int n = MyOrderItems.Where(i => i.ItemId == item.Id).Count();
                        // Items with no matching rows are left out of the result rather than
                        // reported as zero.
                        if (n == 0) continue;
                        // Menu item names must be unique in the cache, because Add throws on a
                        // repeated key and the request then returns 400.
                        data1.Add(item.Name, n);
                    }
                    var d1 = SerializeData(data1);
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(d1, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, Method.GET.ToString());
        }
    }
}
