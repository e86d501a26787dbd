/*
 * Serves a GET report of sales per menu category over a date range, built from OrderItems rows and
 * the in-memory menu cache. The query string sets startDate and endDate, and every other key
 * becomes an EQ condition in a FreeSql DynamicFilterInfo. The matching order items are loaded
 * once. Each cached category then gathers the items mapped to it and sums their Quantity and Total
 * into a ReportTopSellModel. Categories with no sold quantity are dropped, and failures return 400
 * with the exception message.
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

namespace ralnoTia.Routes.V1.Reports
{
    public class ReportCategoryTopSell : BaseRoute
    {
        private string route;

        public ReportCategoryTopSell()
        {
            route = GetRoutePath(this);


            SimpleHttp.Route.Add($"{route}/filter?{{query}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Strips the leading '?' and lowercases keys and values alike before parsing.
                    string s = myRequest.Url.Query.Remove(0, 1).ToLower();
                    var dict = HttpUtility.ParseQueryString(s);
                    var get = dict.Cast<string>().ToDictionary(k => k.Trim(), v => dict[v].Trim());


                    // The defaults cover today from midnight to 23:59:59. A bare endDate is
                    // extended to that day's last second, so the inclusive Between takes in the
                    // whole day.
                    DateTime startDate = DateTime.Now.Date;
                    DateTime endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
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
                            if ((DateTime.Parse(item.Value).TimeOfDay == TimeSpan.Parse("00:00:00")))
                            {
                                endDate = DateTime.Parse(item.Value).AddDays(1).AddSeconds(-1);
                            }
                            else
                            {
                                endDate = DateTime.Parse(item.Value);
                            }

                        }
                        else
                        {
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

                    DynamicFilterInfo dynamicFilterInfo = JsonConvert.DeserializeObject<DynamicFilterInfo>(filters.ToString());

                    List<Models.Report.ReportTopSellModel> list = new List<Models.Report.ReportTopSellModel>();
                    var select = MySqlORM.DB.Select<Entity.Order.OrderItems>();
                    select.Where(d => d.CreatedAt.Between(startDate, endDate));
                    if (dynamicFilterInfo.Filters.Count > 0)
                        select.WhereDynamicFilter(dynamicFilterInfo);
                    // Order items with Status -1 are left out of every category total.
                    select.Where(item => item.Status != -1);

                    // All filtering happens in the database; the grouping by category below works
                    // on this one in-memory list.
                    var items = select.ToList();

                    // Categories and their item links come from GlobalCache.MenuListCache as it
                    // was loaded, not from the database at request time; output order follows the
                    // cache's category order.
                    foreach (var category in GlobalCache.MenuListCache.MenuCategories)
                    {
                        // An item linked to several categories is counted in each of them, so the
                        // category totals can add up to more than overall sales.
                        var cmIt = GlobalCache.MenuListCache.MenuCategoriesToItems.FindAll(item => item.CategoryId == category.Id).ToList();
                        var ids = cmIt.Select(i => i.ItemId).ToArray();
                        var orginItem = items.Where(item => ids.Contains(item.ItemId)).ToList();
                        var reportModel = new Models.Report.ReportTopSellModel();
                        reportModel.Name = category.Name;
                        reportModel.Quantity = orginItem.Sum(c => c.Quantity);
                        reportModel.Amount = orginItem.Sum(c => c.Total);

                        // A category with a quantity of 0 is left out of the response, for example
                        // one whose linked items sold nothing in the range.
                        if (reportModel.Quantity == 0)
                        {
                            continue;
                        }
                        list.Add(reportModel);
                    }
                    var resText = SerializeData(list);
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
