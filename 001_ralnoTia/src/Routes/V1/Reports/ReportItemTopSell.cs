/*
 * Builds a per-menu-item sales report for a date window. Query parameters set the window and any
 * extra equality filters, matching order items are loaded once, and their quantity and Total are
 * summed in memory against the cached menu items. The window defaults to today, from 00:00:00 to
 * 23:59:59. Any exception gives status 400 with its message, and the profiler is printed in
 * finally on both paths.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using ralnoTia.Common;
using ralnoTia.Entity.Menus;
using ralnoTia.Entity.Order;
using ralnoTia.Models.Report;

namespace ralnoTia.Routes.V1.Reports
{
    public class ReportItemTopSell : BaseRoute
    {
        string route;
        public ReportItemTopSell()
        {
            route = GetRoutePath(this);


            Route.Add(route + "/filter?{query}", (myRequest, myResponse, data) =>
            {
                try
                {
                    uServe.Utils.Profiler.Start();

                    // Remove(0, 1) drops the leading '?', so an empty query makes it throw and
                    // ends in 400. Values are lowercased along with keys.
                    var Params = myRequest.Url.Query.Remove(0, 1).ToLower();
                    NameValueCollection dict = HttpUtility.ParseQueryString(Params);
                    // Keys that differ only by surrounding spaces collide after Trim and make
                    // ToDictionary throw.
                    Dictionary<string, string> query =
                        dict.Cast<string>().ToDictionary(k => k.Trim(), v => dict[v].Trim());

                    DateTime startDate = DateTime.Now.Date;
                    DateTime endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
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
                                // A bare day D is widened to D 23:59:59 so that Between covers the
                                // whole day. A value that carries any other time is used as given.
                                endDate = DateTime.Parse(item.Value).Date.AddDays(1).AddSeconds(-1);
                            }
                            else
                            {
                                endDate = DateTime.Parse(item.Value);
                            }

                        }
                        else
                        {
                            // Every other key becomes an EQ condition on the field named by the
                            // lowercased key, ANDed with the rest.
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

                    var filterInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<FreeSql.Internal.Model.DynamicFilterInfo>(filter.ToString());

                    List<ReportTopSellModel> result = new List<ReportTopSellModel>();



                    using (uServe.Utils.Profiler.Step("report.order_item_list"))
                    {
                        var qry = MySqlORM.DB.Select<OrderItems>()
                            .Where(d => d.CreatedAt.Between(startDate, endDate));

                        if (filterInfo.Filters.Count > 0)
                        {
                            // The return value is discarded, so this relies on the builder being
                            // changed in place. An empty filter group is skipped.
                            qry.WhereDynamicFilter(filterInfo);
                        }

                        // Rows with Status -1 are dropped before the list is materialised, and
                        // everything after this runs in memory.
                        var items = qry.Where(a => a.Status != -1).ToList();

                        // Each cached menu item scans the whole list twice. Rows whose ItemId
                        // matches no cached item are not reported.
                        foreach (MenuItems item in GlobalCache.MenuListCache.MenuItems)
                        {
                            ReportTopSellModel model = new ReportTopSellModel();
                            model.Name = item.Name;
                            model.Quantity = items.Where(i => i.ItemId == item.Id).Sum(c => c.Quantity);
                            model.Amount = items.Where(i => i.ItemId == item.Id).Sum(c => c.Total);

                            // Unsold items are dropped, and result keeps cache order. Example:
                            // rows of quantity 2 and 3 with Total 40 and 60 give Quantity 5 and
                            // Amount 100.
                            if (model.Quantity == 0) continue;

                            result.Add(model);
                        }
                    }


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
                finally
                {
                    uServe.Utils.Profiler.Print();
                }
            }, SimpleHTTP.Common.HttpMethods.Method.GET.ToString());

        }


    }
}
