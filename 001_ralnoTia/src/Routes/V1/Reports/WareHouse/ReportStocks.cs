/*
 * Serves a GET stock report that lists active, inventory-tracked menu items, with the lowest
 * Quantity first. The query keys categoryId and name narrow the result by category link and by
 * name substring. Any other key becomes an EQ condition in a FreeSql DynamicFilterInfo on
 * MenuItems. Item ids are resolved first from MenuCategoriesToItems and then used as a membership
 * condition on the MenuItems query, and parse or query failures return 400 with the exception
 * message.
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

namespace ralnoTia.Routes.V1.Reports.WareHouse
{
    public class ReportStocks : BaseRoute
    {
        private string route;

        public ReportStocks()
        {
            route = GetRoutePath(this);


            SimpleHttp.Route.Add($"{route}/filter?{{query}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    Dictionary<string,decimal> retDict = new Dictionary<string,decimal>();
                    int categoryId = 0;
                    string name = "";
                    // The query is lowercased as a whole, so the name value is matched in
                    // lowercase as well.
                    string s = myRequest.Url.Query.Remove(0, 1).ToLower();
                    var dict = HttpUtility.ParseQueryString(s);
                    var get = dict.Cast<string>().ToDictionary(k => k.Trim(), v => dict[v].Trim());


                    JObject filters = new JObject();
                    filters.Add("Logic", "And");
                    JArray filtersArray = new JArray();

                    foreach (var item in get)
                    {
                        if (item.Key.ToLower() == "categoryId".ToLower())
                        {
                            // Int32.Parse throws on a non-numeric categoryId, which sends the
                            // request to the 400 branch; 0 or a negative value means no category
                            // restriction.
                            categoryId = Int32.Parse(item.Value);
                        }
                        else if (item.Key.ToLower() == "name".ToLower())
                        {
                            name = item.Value;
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
                    // With a categoryId above 0, only that category's links are read; otherwise
                    // ids from all links are taken, so an item linked to no category never appears
                    // in the report.
                    var items = MySqlORM.DB.Select<Entity.Menus.MenuCategoriesToItems>().WhereIf(categoryId > 0, m => m.CategoryId == categoryId).ToList(m => m.ItemId);


                    filters.Add("Filters", filtersArray);

                    DynamicFilterInfo dynamicFilterInfo = JsonConvert.DeserializeObject<DynamicFilterInfo>(filters.ToString());

                    List<KeyValuePair<string, int>> list = new List<KeyValuePair<string, int>>();

                    var select = MySqlORM.DB.Select<Entity.Menus.MenuItems>();
                    if (dynamicFilterInfo.Filters.Count > 0)
                        select.WhereDynamicFilter(dynamicFilterInfo);
                    if (!string.IsNullOrEmpty(name))
                    {
                        select.Where(o => o.Name.Contains(name));
                    }
                    // Membership in the id list computed above becomes part of the SQL condition.
                    select.Where(o=>items.Contains(o.Id));
                    // Only items with both Inventory and Status equal to 1 are listed.
                    select.Where(o=>o.Inventory == 1);
                    select.Where(o => o.Status == 1);
                    // Ascending Quantity puts the items with the least stock first.
                    select.OrderBy(o => o.Quantity);

                    var resList = select.ToList();


                    var resText = SerializeData(resList);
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
