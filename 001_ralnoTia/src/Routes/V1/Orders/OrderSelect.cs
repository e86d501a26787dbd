/*
 * Registers three order routes on the shared Route table: a paged, filtered GET list of orders
 * whose Selected flag is 1, a GET for one order matched by id and flag value, and a PATCH that
 * sets that flag. Each handler reads path values from data, builds a FreeSql query on OrderLists,
 * serializes the result and sends it through GZipResponse. Any exception in a handler becomes a
 * 400 reply whose body is the exception message.
 */
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Models;
using static SimpleHTTP.Common.HttpMethods;

namespace ralnoTia.Routes.V1.Orders
{
    /// <summary>
    /// Order Group: OrderSelect
    /// </summary>
    public class OrderSelect : BaseRoute
    {
        string route = null;
        /// <summary>
        /// Static, so one lock is shared by every OrderSelect instance and PATCH updates run one at
        /// a time.
        /// </summary>
        static object lockme = new object();
        public OrderSelect()
        {
            route = GetRoutePath(this);

            #region Filter List Page
            Route.Add($"{route}/{{page}}/{{perpage}}/filter?{{query}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Drops the leading '?' and lowercases the whole query string, so filter
                    // values as well as keys reach the database in lower case.
                    var querystring = myRequest.Url.Query.Remove(0, 1).ToLower();
                    var dict = HttpUtility.ParseQueryString(querystring);
                    //convert to dictionary<tkKey,tkValue> by LINQ
                    var dictionary = dict.Cast<string>().ToDictionary(k => k, v => dict[v]);
                    // Set when either date key is present, which turns on the CreatedAt range
                    // below.
                    bool _or = false;
                    // The default range is all of today, from midnight to 23:59:59, and applies
                    // only if the request gives startDate or endDate.
                    var startDate = DateTime.Now.Date;
                    var endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
                    var filter = new JObject(){
                        { "Logic", "And" }
                    };
                    var filterFields = new JArray();
                    foreach (var keyValuePair in dictionary)
                    {
                        if (keyValuePair.Key.ToLower() == "startDate".ToLower())
                        {
                            _or = true;
                            startDate = DateTime.Parse(keyValuePair.Value);
                        }
                        else if (keyValuePair.Key.ToLower() == "endDate".ToLower())
                        {
                            _or = true;
                            // A value at exactly midnight is taken as a whole day, so it is pushed
                            // to 23:59:59 of that day; a value with a time is used as given.
                            if (DateTime.Parse(keyValuePair.Value).TimeOfDay == TimeSpan.Parse("00:00:00"))
                            {
                                endDate = DateTime.Parse(keyValuePair.Value).AddDays(1).AddSeconds(-1);
                            }
                            else
                            {
                                endDate = DateTime.Parse(keyValuePair.Value);
                            }
                        }
                        else
                        {
                            // Every key other than the two dates becomes an equality filter on the
                            // column of that name, and the filters are joined with And.
                            var filterField = new JObject() {
                                { "Field", keyValuePair.Key },
                                { "Operator", "EQ" },
                                { "Value", keyValuePair.Value }
                            };
                            filterFields.Add(filterField);
                        }
                    }
                    filter.Add("Filters", filterFields);
                    // Round-trips through JSON so FreeSql can read the built filter as its
                    // DynamicFilterInfo type.
                    var dynamicFilters = JsonConvert.DeserializeObject<DynamicFilterInfo>(filter.ToString());
                    var Select = MySqlORM.DB.Select<OrderLists>();
                    if (_or)
                    {
                        Select.Where(d => d.CreatedAt.Between(startDate, endDate));
                    }
                    // Adds the dynamic filter only when at least one non-date key was sent.
                    if (dynamicFilters.Filters.Count > 0)
                    {
                        Select.WhereDynamicFilter(dynamicFilters);
                    }
                    Select.Where(o => o.Selected == 1);
                    // Counts before paging, so Count is the total number of matches and not the
                    // size of the returned page.
                    Select.Count(out var tsCount);
                    // A perpage of zero or less skips paging and returns every match; for example
                    // page 2 with perpage 20 returns rows 21 to 40.
                    if (int.Parse(data["perpage"]) > 0)
                    {
                        Select.Page(int.Parse(data["page"]), int.Parse(data["perpage"]));
                    }
                    // Highest Id first, so newer rows lead each page.
                    Select.OrderByDescending(c => c.Id);
                    var ret = Select.ToList();
                    var retData = new ListPageModel();
                    retData.List = ret;
                    retData.Count = tsCount;
                    string plainText = SerializeData(retData);
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(plainText, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            }, Method.GET.ToString());
            #endregion

            #region Get Record
            // Uses the same path as the PATCH below, and the two are told apart only by HTTP
            // method.
            Route.Add($"{route}/{{orderId}}/{{code}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Matches on both the id and the Selected value, so an order whose flag
                    // differs from code is not returned.
                    var ret = MySqlORM.DB.Select<OrderLists>()
                    .Where(ul => ul.Id == ulong.Parse(data["orderId"])).Where(o => o.Selected == Convert.ToInt32(data["code"])).ToOne();
                    string plainText = SerializeData(ret);
                    myResponse.WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(plainText, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            }, Method.GET.ToString());
            #endregion

            #region update select flag
            Route.Add($"{route}/{{orderId}}/{{code}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    lock (lockme)
                    {
                        int ret = 0;
                        var status = Convert.ToInt32(data["code"]);
                        var orderId = ulong.Parse(data["orderId"]);
                        // Sets Selected for the given id to the code value, whatever that number
                        // is, and the reply body is the affected row count, which is 0 when no
                        // order has that id.
                        ret = MySqlORM.DB.Update<OrderLists>()
                        .Where(ul => ul.Id == orderId).Set(o => o.Selected, status)
                        .ExecuteAffrows();
                        string plainText = SerializeData(ret);
                        myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                        GZipResponse(plainText, myRequest, myResponse);
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            }, Method.PATCH.ToString());
            #endregion
        }
    }
}
