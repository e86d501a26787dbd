/*
 * Registers a GET report that sums order-item totals per menu category for orders created in a
 * date range, optionally limited to one menu type. The caller must send a StationID header that
 * names an existing station, or the request fails before any report work. Orders are loaded once
 * with their items, and the items are bucketed by the cached menu types. Each bucket is then
 * spread over the cached categories by item membership. The reply is a gzipped JSON object of
 * category name to summed total, or a 400 with the exception message.
 */
using FreeSql;
using FreeSql.DataAnnotations;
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
using ralnoTia.Entity.Menus;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Helper;

namespace ralnoTia.Routes.V1.Reports
{
    public class ReportMenuType : BaseRoute
    {
        private string route;
        public ReportMenuType()
        {
            route = GetRoutePath(this);
            Route.Add($"{route}/filter?{{query}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Drops the leading '?' and lowercases names and values alike, so the key
                    // comparisons below see lower case and filter values are sent lowercased.
                    string query = myRequest.Url.Query.Remove(0, 1).ToLower();
                    var dict = HttpUtility.ParseQueryString(query);
                    Dictionary<string, string> pair = dict.Cast<string>().ToDictionary(k => k.Trim(), v => dict[v].Trim());
                    // data1 pairs each cached menu type with its matching items, and data2 is the
                    // category-name-to-total map that gets serialized.
                    var data1 = new Dictionary<SettingMenuType, List<OrderItems>>();
                    var data2 = new Dictionary<object, object>();

                    string stationID = myRequest.Headers.Get("StationID");
                    SettingStationLists station = null;
                    // A missing header or an id with no matching row throws, and so does a
                    // non-numeric id through uint.Parse. Each case comes back as 400 with the
                    // message text.
                    if (stationID == null)
                    {
                        throw new InvalidOperationException("No Station Selected!");
                    }
                    station = MySqlORM.DB.Select<SettingStationLists>().Where(s => s.Id == uint.Parse(stationID)).ToOne();
                    if (station == null)
                    {
                        throw new InvalidOperationException("No Station!");
                    }
                    var startDate = DateTime.Now.Date;
                    var endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
                    // Null means every menu type contributes; a value restricts the category sums
                    // to that one type.
                    uint? typeId = null;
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
                            // A bare end date becomes 23:59:59 of that day so the whole day is
                            // covered.
                            if (DateTime.Parse(itm.Value).TimeOfDay == TimeSpan.Parse("00:00:00"))
                            {
                                endDate = DateTime.Parse(itm.Value).AddDays(1).AddSeconds(-1);
                            }
                            else
                            {
                                endDate = DateTime.Parse(itm.Value);
                            }
                        }
                        else if (itm.Key.ToLower() == "typeId".ToLower())
                        {
                            typeId = uint.Parse(itm.Value);
                        }
                        else
                        {
                            // Extra parameters become equality filters on OrderLists fields here,
                            // not on order items as in the other reports.
                            var filterFields = new JObject { { "Field", itm.Key }, { "Operator", "EQ" }, { "Value", itm.Value } };
                            arrayJson.Add(filterFields);
                        }
                    }
                    newJson.Add("Filters", arrayJson);
                    var dynamicFilter = JsonConvert.DeserializeObject<DynamicFilterInfo>(newJson.ToString());
                    var MyOrderQuery = MySqlORM.DB.Select<OrderLists>();
                    MyOrderQuery.Where(d => d.CreatedAt.Between(startDate, endDate));
                    if (arrayJson.Count > 0) MyOrderQuery.WhereDynamicFilter(dynamicFilter);
                    // Each order comes back with its Payments and OrderItemList collections
                    // loaded, so item totals below are read from memory.
                    var MyOrderLists = MyOrderQuery.IncludeMany(a => a.Payments).IncludeMany(a => a.OrderItemList).ToList();

                    // Include Order Items by Menu Type
                    foreach (var m1 in GlobalCache.SettingListCache.SettingMenuType)
                    {
                        List<OrderItems> MyListOrderItem = new List<OrderItems>();
                        foreach (var v in MyOrderLists)
                        {
                            if (v.OrderItemList == null || !v.OrderItemList.Any()) continue;
                            foreach (var kv in v.OrderItemList)
                            {
                                // Items with status -1 are left out and every other status counts,
                                // which is broader than the status == 1 rule in the item-count
                                // reports.
                                if (kv.Status == -1 || kv.MenuType != m1.Id) continue;
                                MyListOrderItem.Add(kv);
                            }
                        }
                        // Add throws if the cached menu type list holds the same instance twice.
                        data1.Add(m1, MyListOrderItem);
                    }


                    foreach (var myMenuType in data1)
                    {
                        if (typeId != null && myMenuType.Key.Id != typeId) continue;

                        foreach (var category in GlobalCache.MenuListCache.MenuCategories)
                        {
                            // Holds the item ids linked to this category; an item mapped to
                            // several categories adds its total to each of them.
                            var catIDs = GlobalCache.MenuListCache.MenuCategoriesToItems.Where(c => c.CategoryId == category.Id).Select(c => c.ItemId).ToList();

                            var vv = myMenuType.Value.Where(m => catIDs.Contains(m.ItemId) && m.MenuType == myMenuType.Key.Id).Sum(m => m.Total);
                            // A category with a zero sum for this menu type is skipped, so it
                            // appears only once some type gives it a non-zero total.
                            if (vv == 0) continue;
                            // Totals for the same category name add up across menu types. For
                            // example, 12.50 from one type and 7.50 from another give 20.00, and
                            // categories sharing a name merge into one entry.
                            data2[category.Name] = (data2.TryGetValue(category.Name, out var sum) ? (decimal)sum : 0) + vv;
                        }
                    }

                    var ret = SerializeData(data2);
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(ret, myRequest, myResponse);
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
