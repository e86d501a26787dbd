/*
 * Registers the HTTP routes for customer address records under one base path: a filtered and paged
 * list, fetch by id, create, update and delete. Each handler reads its route values from data and
 * works through the FreeSql DB object. It then serializes the result and sends it gzipped with
 * CORS headers and a 200 code. Any exception in a handler becomes a 400 whose body is the
 * exception message. The list handler turns query-string keys into an AND filter, with special
 * cases for a date range and a phone number. It counts the matches before paging and returns the
 * list and the count together.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using ralnoTia.Common;
using static ralnoTia.Common.MySqlORM;

namespace ralnoTia.Routes.V1.Orders
{
    public class CustomAddress : BaseRoute
    {
        /// <summary>
        /// Base path from GetRoutePath(this); every pattern registered below is built on it.
        /// </summary>
        private string route;
        /// <summary>
        /// All routes are registered while the constructor runs, so creating an instance is what
        /// makes these endpoints reachable; the lambdas run later, once per request.
        /// </summary>
        public CustomAddress()
        {
            route = GetRoutePath(this);

            #region 取得客户地址中

            // The page and perpage path segments arrive in data; the filter criteria are read from
            // the raw query string, not from data.
            Route.Add($"{route}/{{page}}/{{perpage}}/filter?{{query}}", (request, response, data) =>
            {
                try
                {
                    // Remove(0, 1) drops the leading '?', and the whole query is lowercased, so
                    // both keys and values reach the filters in lower case; an empty query makes
                    // Remove throw, which the catch turns into a 400.
                    var queryData = request.Url.Query.Remove(0, 1).ToLower();
                    var dict = HttpUtility.ParseQueryString(queryData);
                    // For a repeated key, ParseQueryString joins the values with commas, so the
                    // dictionary holds one comma-joined string per key.
                    var requestQuery = dict.Cast<string>().ToDictionary(k => k, v => dict[v]);
                    // The defaults cover today from 00:00:00 to 23:59:59; they are only applied
                    // when a startdate or enddate key was present, and either one alone keeps the
                    // other's default.
                    DateTime startDate = DateTime.Now.Date;
                    DateTime endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
                    string phone = "";
                    var dateFlag = false;
                    JObject queryObj = new JObject();
                    queryObj.Add("Logic", "And");
                    JArray jArray = new JArray();
                    foreach (var item in requestQuery)
                    {
                        if (item.Key.ToLower() == nameof(startDate).ToLower())
                        {
                            dateFlag = true;
                            startDate = DateTime.Parse(item.Value);
                        }
                        else if (item.Key.ToLower() == nameof(endDate).ToLower())
                        {
                            dateFlag = true;
                            // An end date given without a time parses as midnight and is widened
                            // to 23:59:59 of that day so the whole day is included; a value with a
                            // time is used as is.
                            if (DateTime.Parse(item.Value).TimeOfDay == TimeSpan.Parse("00:00:00"))
                            {
                                endDate = DateTime.Parse(item.Value).AddDays(1).AddSeconds(-1);
                            }
                            else
                            {
                                endDate = DateTime.Parse(item.Value);
                            }
                        }
                        else if (item.Key.ToLower() == nameof(phone).ToLower())
                        {
                            phone = item.Value;
                        }
                        else
                        {
                            // Every other key becomes an equality test on the column of that name,
                            // using the lowercased key as the field name.
                            JObject cmd = new JObject()
                            {
                                {"Field",item.Key },
                                {"Operator","EQ" },
                                {"Value",item.Value}
                            };
                            jArray.Add(cmd);
                        }
                    }
                    queryObj.Add("Filters", jArray);
                    // The JObject {"Logic":"And","Filters":[...]} is serialized and read back so
                    // FreeSql receives its own DynamicFilterInfo type.
                    var filer = JsonConvert.DeserializeObject<FreeSql.Internal.Model.DynamicFilterInfo>($"{queryObj}");
                    var order = DB.Select<Entity.Order.CustomerAddress>();
                    if (!string.IsNullOrEmpty(phone))
                    {
                        // Phone matching is prefix or suffix on the customer's phone; the matching
                        // customer ids then limit addresses through their Pid.
                        var customerIds = DB.Select<Entity.Order.Customers>().Where(c => c.Phone.StartsWith(phone) || c.Phone.EndsWith(phone)).ToList(c => c.Id);
                        order.Where(d => customerIds.Contains(d.Pid));
                    }
                    if (dateFlag)
                    {
                        // Between includes both bounds, which is why the end is pushed to
                        // 23:59:59.
                        order.Where(d => d.CreatedAt.Between(startDate, endDate));
                    }
                    // The dynamic filter is only attached when at least one generic key was sent.
                    if (filer.Filters.Count > 0)
                    {
                        order.WhereDynamicFilter(filer);
                    }
                    // Counting happens before Page, so count is the total number of matches, not
                    // the size of the returned page.
                    order.Count(out long count);
                    // A perpage of 0 or less skips paging and returns every match; otherwise, for
                    // example, page=2 and perpage=20 asks FreeSql's 1-based Page for rows 21 to
                    // 40.
                    if (int.Parse(data["perpage"]) > 0)
                    {
                        order.Page(int.Parse(data["page"]), int.Parse(data["perpage"]));
                    }

                    {
                        // The select is only a builder until ToList runs, so this newest-id-first
                        // order still applies to the paged SQL.
                        order.OrderByDescending(c => c.Id);
                    }
                    var data_list = order.ToList();
                    // The list and the total count go out together so a client can work out how
                    // many pages there are.
                    Models.ListPageModel obj = new Models.ListPageModel();
                    obj.List = data_list;
                    obj.Count = count;
                    var serializeData = SerializeData(obj);
                    response.WithContentType("application/json");
                    response.WithCORS();
                    response.WithCode(HttpStatusCode.OK);
                    GZipResponse(serializeData, request, response);
                }
                catch (Exception ex)
                {
                    response.WithContentType("application/json");
                    response.WithCORS();
                    response.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, request, response);
                }

            }, SimpleHTTP.Common.HttpMethods.Method.GET.ToString());
            #endregion
            #region API-By ID            ;
            // This pattern is shared with PUT and DELETE; the method string passed as the last
            // argument is what tells them apart.
            Route.Add($"{route}/{{id}}", (request, response, data) =>
            {
                try
                {
                    // The id segment is parsed as ulong, so a non-numeric id throws into the
                    // catch; when no row matches, whatever ToOne returns is serialized with a 200.
                    var CustomerAddress = DB.Select<Entity.Order.CustomerAddress>().Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();
                    var serializeData = SerializeData(CustomerAddress);
                    response.WithCORS();
                    response.WithCode(HttpStatusCode.OK);
                    GZipResponse(serializeData, request, response);
                }
                catch (Exception ex)
                {
                    response.WithContentType("application/json");
                    response.WithCORS();
                    response.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, request, response);
                }
            }, SimpleHTTP.Common.HttpMethods.Method.GET.ToString());
            #endregion

            #region POST            
            // POST on the bare base path creates or updates the record described by the JSON body.
            Route.Add($"{route}", (request, response, data) =>
            {
                try
                {
                    using (Stream body = request.InputStream)
                    {
                        using (var reader = new StreamReader(body, request.ContentEncoding))
                        {
                            string reqBody = reader.ReadToEnd();
                            var reqObj = JsonConvert.DeserializeObject<Entity.Order.CustomerAddress>(reqBody);
                            // InsertOrUpdate decides between insert and update from the entity's
                            // key values, and the returned entity is what gets sent back.
                            var CustomerAddress = DB.GetGuidRepository<Entity.Order.CustomerAddress>().InsertOrUpdate(reqObj);
                            var serializeData = SerializeData(CustomerAddress);
                            response.WithContentType("application/json");
                            response.WithCORS();
                            response.WithCode(HttpStatusCode.OK);
                            GZipResponse(serializeData, request, response);
                        }
                    }
                }
                catch (Exception ex)
                {
                    response.WithContentType("application/json");
                    response.WithCORS();
                    response.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, request, response);
                }

            }, SimpleHTTP.Common.HttpMethods.Method.POST.ToString());
            #endregion
            #region Put
            // The record to change is identified by the Id inside the JSON body; otherwise the
            // handling is the same as POST.
            Route.Add($"{route}/{{id}}", (request, response, data) =>
            {
                try
                {
                    using (Stream body = request.InputStream)
                    {
                        using (var reader = new StreamReader(body, request.ContentEncoding))
                        {
                            string reqBody = reader.ReadToEnd();
                            var reqObj = JsonConvert.DeserializeObject<Entity.Order.CustomerAddress>(reqBody);
                            var CustomerAddress = DB.GetGuidRepository<Entity.Order.CustomerAddress>().InsertOrUpdate(reqObj);
                            var serializeData = SerializeData(CustomerAddress);
                            response.WithContentType("application/json");
                            response.WithCORS();
                            response.WithCode(HttpStatusCode.OK);
                            GZipResponse(serializeData, request, response);
                        }
                    }
                }
                catch (Exception ex)
                {
                    response.WithContentType("application/json");
                    response.WithCORS();
                    response.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, request, response);
                }
            }, SimpleHTTP.Common.HttpMethods.Method.PUT.ToString());
            #endregion
            #region Delete
            // The response body for a delete is the affected row count, so 0 means no record had
            // that id.
            Route.Add($"{route}/{{id}}", (request, response, data) =>
            {
                try
                {
                    using (Stream body = request.InputStream)
                    {
                        using (var reader = new StreamReader(body, request.ContentEncoding))
                        {
                            Entity.Order.CustomerAddress obj = new Entity.Order.CustomerAddress();
                            // The id is parsed as uint here, so a value outside that range throws
                            // and yields a 400.
                            obj.Id = uint.Parse(data["id"]);
                            // Where with an entity instance filters on that entity's primary key,
                            // so only the Id set above takes part in the match.
                            int flag = DB.Delete<Entity.Order.CustomerAddress>().Where(obj).ExecuteAffrows();
                            var serializeData = SerializeData(flag);
                            response.WithContentType("application/json");
                            response.WithCORS();
                            response.WithCode(HttpStatusCode.OK);
                            GZipResponse(serializeData, request, response);
                        }
                    }
                }
                catch (Exception ex)
                {
                    response.WithContentType("application/json");
                    response.WithCORS();
                    response.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, request, response);
                }
            }, SimpleHTTP.Common.HttpMethods.Method.DELETE.ToString());
            #endregion

        }
    }
}
