/*
 * Registers HTTP routes for OrderItemRefundSummary rows under a path derived from the class: a
 * paged list, a filtered list, a lookup by Id, and a POST that saves a summary together with its
 * OrderItemRefund items. Each handler queries MySqlORM.DB, serializes the result with
 * SerializeData and sends the text through GZipResponse. Any exception becomes a 400 whose body is
 * the exception message. The POST saves the summary before its items, because each item needs the
 * summary's Id as its RefundId.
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
using ralnoTia.Entity;
using ralnoTia.Entity.Order;
using static SimpleHTTP.Common.HttpMethods;

namespace ralnoTia.Routes.V1.Orders
{
    /// <summary>
    /// Order Group: OrderItemRefundSummary
    /// </summary>
    public class OrderRefund : BaseRoute
    {
        /// <summary>
        /// Base path set once in the constructor; every route pattern below uses it as its prefix.
        /// </summary>
        string route = null;
        public OrderRefund()
        {
            route = GetRoutePath(this);

            #region List Page
            // Page and perpage come from the path and go through int.Parse, so a non-numeric
            // segment throws and ends in the 400 branch. Rows are returned newest Id first.
            Route.Add($"{route}/{{page}}/{{perpage}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    var ret = MySqlORM.DB.Select<OrderItemRefundSummary>()
                    .Count(out var tsCount)
                    .Page(int.Parse(data["page"]), int.Parse(data["perpage"]))
                    .OrderByDescending(o => o.Id)
                    .ToList();
                    string plainText = SerializeData(ret);
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(plainText, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    // Parse errors and database errors alike are reported as 400, with only the
                    // exception message as the body.
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            }, Method.GET.ToString());
            #endregion

            #region Filter List Page
            Route.Add($"{route}/filter?{{query}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Query begins with '?', which Remove strips. The whole string, values
                    // included, is then lowercased, so keys compare without regard to case and
                    // filter values are matched in lowercase. An empty query makes Remove throw,
                    // which ends in the 400 branch.
                    var querystring = myRequest.Url.Query.Remove(0, 1).ToLower();
                    var dict = HttpUtility.ParseQueryString(querystring);
                    //convert to dictionary<tkKey,tkValue> by LINQ
                    var dictionary = dict.Cast<string>().ToDictionary(k => k, v => dict[v]);
                    // The default window covers all of today, from midnight to 23:59:59; the
                    // startDate and endDate keys override either end.
                    var startDate = DateTime.Now.Date;
                    var endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
                    var filter = new JObject(){
                        { "Logic", "And" }
                    };
                    var filterFields = new JArray();
                    // When a key is repeated, ParseQueryString joins its values with commas, so
                    // one entry carries a value such as "a,b". Every key other than the two dates
                    // becomes an EQ filter, and the filters are combined with And.
                    foreach (var keyValuePair in dictionary)
                    {
                        if (keyValuePair.Key.ToLower() == "startDate".ToLower())
                        {
                            startDate = DateTime.Parse(keyValuePair.Value);
                        }
                        else if (keyValuePair.Key.ToLower() == "endDate".ToLower())
                        {
                            // An endDate whose time is 00:00:00 is widened to 23:59:59 of the same
                            // day, so a bare day includes all of its records. A value with a time,
                            // such as 14:30, is used as given.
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
                            
                            var filterField = new JObject() {
                                { "Field", keyValuePair.Key },
                                { "Operator", "EQ" },
                                { "Value", keyValuePair.Value }
                            };
                            filterFields.Add(filterField);
                        }
                    }
                    filter.Add("Filters", filterFields);
                    // The hand-built Logic/Filters JObject is serialized and read back so that it
                    // takes the shape of FreeSql's DynamicFilterInfo.
                    var dynamicFilters = JsonConvert.DeserializeObject<DynamicFilterInfo>(filter.ToString());
                    var Select = MySqlORM.DB.Select<OrderItemRefundSummary>()
                    .OrderByDescending(o => o.Id)
                    .Where(d => d.CreatedAt.Between(startDate, endDate))
                    ;
                    // The dynamic filter is applied only when at least one non-date key was given;
                    // otherwise only the CreatedAt window limits the rows.
                    if (dynamicFilters.Filters.Count > 0)
                    {
                        Select.WhereDynamicFilter(dynamicFilters);
                    }
                    var ret = Select.ToList();
                    string plainText = SerializeData(ret);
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
            // The id segment is parsed as ulong, so a negative or non-numeric id throws and
            // returns 400.
            Route.Add($"{route}/{{id}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    var ret = MySqlORM.DB.Select<OrderItemRefundSummary>()
                    .Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();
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

            #region Insert or Update
            //insert or update
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var s = myRequest.InputStream)
                    {
                        using (var sr = new System.IO.StreamReader(s, myRequest.ContentEncoding))
                        {
                            // The Authorization header goes to JWT_Token.GetToken before the body
                            // is read or deserialized.
                            var auth = myRequest.Headers.Get("Authorization");
                            var authData = JWT_Token.GetToken(auth);
                            var postData = sr.ReadToEnd();
                            //update or insert data
                            var d = Newtonsoft.Json.JsonConvert.DeserializeObject<OrderItemRefundSummary>(postData);
                            // InsertOrUpdate returns the stored entity. Its Id is needed as the
                            // RefundId of every child item, so the summary must be saved first.
                            var item = MySqlORM.DB.GetRepository<OrderItemRefundSummary>().InsertOrUpdate(d);
                            if (d.Items != null)
                            {
                                List<OrderItemRefund> orderItemRefundList = new List<OrderItemRefund>();
                                // Each posted item is linked to the saved summary and saved in
                                // turn. The stored versions then replace Items, so the response
                                // shows the rows as saved. When Items is null, only the summary is
                                // written.
                                foreach (var itemVal in d.Items)
                                {
                                    itemVal.RefundId = item.Id;
                                    var itemRefundinsert = MySqlORM.DB.GetRepository<OrderItemRefund>().InsertOrUpdate(itemVal);
                                    orderItemRefundList.Add(itemRefundinsert);
                                }
                                item.Items = orderItemRefundList;
                            }
                            string plainText = SerializeData(item);
                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(plainText, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, Method.POST.ToString());
            #endregion
        }

    }
}
