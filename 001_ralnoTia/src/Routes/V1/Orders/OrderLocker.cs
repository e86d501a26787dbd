/*
 * Registers four SimpleHttp routes, all built in the constructor, that list locked orders and
 * read, lock or unlock a single order through the OrderLists table. The filter route turns
 * query-string pairs into a FreeSql dynamic filter plus an optional creation-date range and
 * returns one page with the total count. Two GET routes fetch one order by id, one of them also
 * requiring the lock code to match. The PUT route reads and then updates an order's Locked field
 * inside a static lock and replies with an integer result. Every handler answers 400 with the
 * exception message when anything throws.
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
    /// <summary>
    /// 点餐
    /// </summary>
    public class OrderLocker : BaseRoute
    {
        /// <summary>
        /// Base path from GetRoutePath(this); all four patterns are built on it.
        /// </summary>
        private string route;
        public OrderLocker()
        {
            route = GetRoutePath(this);


            SimpleHttp.Route.Add(route + "/{page}/{perpage}/filter?{query}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Remove(0, 1) drops the leading '?'. An empty query throws here, which the
                    // catch turns into a 400. Lowercasing the whole query lowercases values as
                    // well as keys.
                    var filter = myRequest.Url.Query.Remove(0, 1).ToLower();
                    var dict = HttpUtility.ParseQueryString(filter);
                    // ParseQueryString joins repeated keys into one comma-separated value, so
                    // ToDictionary sees each key only once.
                    Dictionary<string, string> parameters = dict.Cast<string>().ToDictionary(k => k, v => dict[v]);
                    bool hasStartEndDate = false;
                    // Default range runs from today 00:00:00 to 23:59:59. It is used only if
                    // startDate or endDate is present, so sending only startDate ends the range at
                    // the end of today.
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
                            // A date-only value parses to midnight, so it is widened to 23:59:59
                            // of that day and the whole day is included. A value with a time is
                            // used exactly.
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
                            // Any key other than the two dates becomes a Field EQ Value condition,
                            // and all of them are joined with And.
                            var obj = new JObject {
                            {"Field", pair.Key },
                            {"Operator","EQ" },
                            {"Value",pair.Value }
                        };
                            filters.Add(obj);
                        }
                    }
                    filterObject.Add("Filters", filters);
                    // The JObject is serialized and read back to get FreeSql's DynamicFilterInfo
                    // type.
                    var filterInfo = JsonConvert.DeserializeObject<FreeSql.Internal.Model.DynamicFilterInfo>(filterObject.ToString());

                    var selected = ralnoTia.Common.MySqlORM.DB.Select<OrderLists>();
                    if (hasStartEndDate)
                    {
                        selected.Where(d => d.CreatedAt.Between(startDate, endDate));
                    }
                    // With no field keys the Filters array is empty, so no dynamic filter is
                    // added.
                    if (filterInfo.Filters.Count > 0)
                        selected.WhereDynamicFilter(filterInfo);
                    // "0" is the unlocked value written by the PUT route, so this route lists only
                    // orders that hold a lock code.
                    selected.Where(o => o.Locked != "0");
                    var count = 0L;
                    // The count is taken before paging, so it is the total number of matches and
                    // not the size of the page.
                    selected.Count(out count);
                    // A perpage of zero or less skips paging and returns every matching row.
                    if (int.Parse(data["perpage"]) > 0)
                        selected.Page(int.Parse(data["page"]), int.Parse(data["perpage"]));

                    // The select is a builder, so ordering added after Page still applies when
                    // ToList runs the query.
                    selected.OrderByDescending(c => c.Id);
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
            // Returns the order only when both the id and the current lock code match. Otherwise
            // ToOne gives null, which is serialized as the body.
            SimpleHttp.Route.Add(route + "/{orderId}/{code}", (myRequest, myResponse, data) =>
            {
                try
                {
                    var order = ralnoTia.Common.MySqlORM.DB.Select<OrderLists>()
                        .Where(ul => ul.Id == ulong.Parse(data["orderId"]))
                        .Where(o => o.Locked == data["code"])
                        .ToOne();
                    string jsonString = SerializeData(order);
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
            // Looks up by id alone, whatever the lock state.
            SimpleHttp.Route.Add(route + "/{orderId}", (myRequest, myResponse, data) =>
            {
                try
                {
                    var order = ralnoTia.Common.MySqlORM.DB.Select<OrderLists>()
                        .Where(ul => ul.Id == ulong.Parse(data["orderId"]))
                        .ToOne();
                    string jsonString = SerializeData(order);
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
            SimpleHttp.Route.Add(route + "/{orderId}/{code}/{operation}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // The static lockme keeps concurrent PUTs in this process from interleaving
                    // between reading Locked and writing it.
                    lock (lockme)
                    {
                        int r = 0;
                        var code = data["code"];
                        // Operation 1 locks and 0 unlocks. Any other value, or one outside the
                        // sbyte range (which throws and gives a 400), never changes r from 0.
                        var op = SByte.Parse(data["operation"]);

                        var orderId = ulong.Parse(data["orderId"]);

                        var select = ralnoTia.Common.MySqlORM.DB.Select<OrderLists>();
                        // An orderId of 0 means the order is found by its lock code instead of its
                        // id.
                        if(orderId != 0)
                        {
                            select.Where(ul => ul.Id == orderId);
                        }
                        if(orderId == 0)
                        {
                            select.Where(o => o.Locked == code);
                        }

                        var cl = select.ToOne();
                        // When no order matches, r stays 0.
                        if (cl != null)
                        {
                            string orginCode = cl.Locked;
                            //0 0 空为合法且可被加锁 1
                            //0 X X合法且可被控制 1
                            //X 0 空，不合法 -1
                            //X X X合法，可被控制1
                            //X X Y不符合，不可 -1
                            if (op == 1 && orderId != 0)
                            {
                                // Locking needs a nonzero id; with orderId 0 and op 1 nothing
                                // happens and r is 0. An unlocked order takes the code, and r is
                                // the affected-row count, normally 1.
                                if (orginCode == "0")
                                {
                                    r = ralnoTia.Common.MySqlORM.DB.Update<OrderLists>().Where(ul => ul.Id == orderId).Set(o => o.Locked, code).ExecuteAffrows();
                                }
                                else if (orginCode == code)
                                {
                                    // Locking again with the same code succeeds without writing.
                                    r = 1;
                                }
                                else
                                {
                                    // The order is held by a different code, so the request is
                                    // refused with -1.
                                    r = -1;
                                }
                            }
                            else if (op == 0)
                            {
                                if (orginCode == "0")
                                {
                                    // Unlocking an order that is already unlocked returns 0.
                                    r = 0;
                                }
                                else if (orginCode != code)
                                {
                                    // Only the code that holds the lock can release it.
                                    r = -1;
                                }
                                else if (orginCode != "0")
                                {
                                    var update = ralnoTia.Common.MySqlORM.DB.Update<OrderLists>();
                                    if (orderId != 0)
                                    {
                                        update.Where(ul => ul.Id == orderId);
                                        update.Set(o => o.Locked, "0");
                                    }
                                    // Clearing by code resets every order holding that code. For
                                    // example, two orders locked with "ab" and orderId 0 give r =
                                    // 2.
                                    if (orderId == 0)
                                    {
                                        update.Where(o => o.Locked == code);
                                        update.Set(o => o.Locked, "0");
                                    }
                                    r = update.ExecuteAffrows();
                                }
                            }

                        }
                        // r is sent with status 200 even when it is -1 or 0, so callers must read
                        // the number to know the outcome.
                        string jsonString = SerializeData(r);
                        myResponse.WithContentType("application/json");
                        myResponse.WithCORS();
                        myResponse.WithCode(HttpStatusCode.OK);
                        GZipResponse(jsonString, myRequest, myResponse);
                    }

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
        /// <summary>
        /// Static, so one lock object is shared by every OrderLocker instance, but only within this
        /// process.
        /// </summary>
        private static object lockme = new object();
    }
}
