/*
 * Builds a report of order items in a date window, grouped by the cached menu types, giving each
 * type's quantity, total with tax, total and tax. Query parsing matches the other report routes:
 * startDate and endDate set the window, defaulting to today, and every other key becomes an ANDed
 * equality filter. Rows with negative Status are excluded. Errors, including a duplicate menu-type
 * title, give status 400 with the exception message.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;

namespace ralnoTia.Routes.V1.Reports
{
    public class ReportMenuItem : BaseRoute
    {
        string route;
        public ReportMenuItem()
        {
            route = GetRoutePath(this);

            Route.Add(route + "/filter?{query}", (myRequest, myResponse, data) =>
            {
                try
                {
                    Dictionary<string, JArray> result = new Dictionary<string, JArray>();

                    // The leading '?' is stripped and the whole query, values included, is
                    // lowercased before parsing. An empty query makes Remove throw.
                    var Params = myRequest.Url.Query.Remove(0, 1).ToLower();
                    NameValueCollection dict = HttpUtility.ParseQueryString(Params);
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
                                // Only an exact midnight counts as a bare day, so D 00:00:01 is
                                // used as given while D 00:00:00 becomes D 23:59:59.
                                endDate = DateTime.Parse(item.Value).Date.AddDays(1).AddSeconds(-1);
                            }
                            else
                            {
                                endDate = DateTime.Parse(item.Value);
                            }

                        }
                        else
                        {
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

                    // When only date keys were sent, Filters is empty and no dynamic filter is
                    // applied below.
                    var filterInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<FreeSql.Internal.Model.DynamicFilterInfo>(filter.ToString());

                    var qry = MySqlORM.DB.Select<OrderItems>()
                        .Where(d => d.CreatedAt.Between(startDate, endDate));

                    if (filterInfo.Filters.Count > 0)
                    {
                        // The return value is discarded, so this relies on the builder being
                        // changed in place.
                        qry.WhereDynamicFilter(filterInfo);
                    }

                    // Only rows with Status 0 or above are kept. IncludeMany loads each row's
                    // Additionals whose ParentId equals the row's Id.
                    var items = qry.Where(o => o.Status >= 0)
                        .IncludeMany(m => m.Additionals.Where(a => a.ParentId == m.Id))
                        .ToList();

                    // Every cached menu type gets an entry, with zeros when nothing matched. Rows
                    // whose MenuType matches no cached type are not counted.
                    foreach (SettingMenuType item in GlobalCache.SettingListCache.SettingMenuType)
                    {
                        int quantity = 0;
                        quantity = items.Where(i => i.MenuType == item.Id).Sum(a => a.Quantity);

                        decimal totalWithTax = 0;
                        // Example: rows of quantity 1, Total 100, Tax 5 and quantity 2, Total 50,
                        // Tax 2.5 give quantity 3, totalWithTax 157.5, total 150 and tax 7.5.
                        totalWithTax = items.Where(i => i.MenuType == item.Id).Sum(a => a.Total + a.Tax);

                        decimal total = 0;
                        total = items.Where(o => o.MenuType == item.Id).Sum(a => a.Total);

                        decimal tax = 0;
                        tax = items.Where(o => o.MenuType == item.Id).Sum(a => a.Tax);


                        // Positions are fixed, so clients read by index: 0 is quantity, 1 total
                        // with tax, 2 total, 3 tax, and 4 an object mapping the type's Id to its
                        // Title.
                        JArray arrayValue = new JArray()
                        {
                            quantity,
                            totalWithTax,
                            total,
                            tax
                        };
                        JObject temp = new JObject();
                        temp.Add(item.Id.ToString(), item.Title);
                        arrayValue.Add(temp);

                        // The dictionary is keyed by Title, so two types sharing a title make Add
                        // throw and the request ends in 400.
                        result.Add(item.Title, arrayValue);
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
            }, SimpleHTTP.Common.HttpMethods.Method.GET.ToString());

        }
    }
}
