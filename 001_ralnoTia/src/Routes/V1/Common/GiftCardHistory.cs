/*
 * Exposes gift card history records over HTTP: the constructor registers handlers for paged
 * listing, query-string filtering, fetching one record by id, creating or updating from a JSON
 * body, and deleting by id. Every handler reads or writes GiftCardHistories through the shared
 * MySqlORM.DB instance, serializes the result with SerializeData, and sends it through
 * GZipResponse. Each handler catches any exception and answers 400 BadRequest with the exception
 * message as the body, so parse errors, validation failures and database errors all reach the
 * client the same way. The routes exist only after this constructor has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using SimpleHttp;
using SimpleHTTP.Common;
using uServe.Utils;
using ralnoTia.Common;
using ralnoTia.Entity;
using ralnoTia.Entity.Common;

namespace ralnoTia.Routes.V1.Common
{
    public class GiftCardHistory : BaseRoute
    {
        /// <summary>
        /// Base path from GetRoutePath; every route below is this path plus a suffix, so changing
        /// it moves all six handlers together.
        /// </summary>
        String route;
        public GiftCardHistory()
        {
            route = GetRoutePath(this);

            // Paged list: the page and perpage segments are parsed with int.Parse, so a
            // non-numeric segment throws and ends in the 400 branch.
            SimpleHttp.Route.Add(route + "/{page}/{perpage}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Profiler.Print sits in the finally block, so it runs after Start whether the
                    // handler succeeds or fails.
                    Profiler.Start();
                    List<Entity.Common.GiftCardHistories> oData;
                    long totalRecord;
                    // The FreeSql builder assembles one query, so the Id-descending order applies
                    // before paging; page 1 with perpage 20 holds the 20 highest Ids, and page 2
                    // holds the next 20.
                    oData = MySqlORM.DB.Select<Entity.Common.GiftCardHistories>()
                            .Count(out totalRecord)
                            .Page(int.Parse(data["page"]), int.Parse(data["perpage"]))
                            .OrderByDescending(d => d.Id).ToList();
                    string jsonStr = SerializeData(oData);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(jsonStr, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
                finally { Profiler.Print(); }
            }, HttpMethods.Method.POST.ToString());

            // Filter route: query-string pairs become equality filters, except startDate and
            // endDate, which set a CreatedAt range.
            SimpleHttp.Route.Add(route + "/filter?{query}", (myRequest, myResponse, data) =>
            {
                try
                {
                    Profiler.Start();
                    // Query includes the leading '?', which Remove strips; an empty query throws
                    // here and ends in the 400 branch. Lowercasing affects values as well as keys,
                    // so filter values are compared in lower case.
                    var queryString = myRequest.Url.Query.Remove(0, 1).ToLower();
                    var dict = System.Web.HttpUtility.ParseQueryString(queryString);
                    // Flattens the NameValueCollection into a dictionary; a key repeated in the
                    // query keeps the combined value that dict[v] returns.
                    Dictionary<string, string> query = dict.Cast<string>().ToDictionary(k => k, v => dict[v]);
                    bool hasBetween = false;
                    // Defaults span the whole current day, 00:00:00 to 23:59:59, but they are only
                    // applied when a start or end key is present.
                    DateTime startDate = DateTime.Now.Date;
                    DateTime endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
                    var filter = new Newtonsoft.Json.Linq.JObject();
                    filter.Add("Logic", "And");
                    Newtonsoft.Json.Linq.JArray filters = new Newtonsoft.Json.Linq.JArray();
                    foreach (var q in query)
                    {
                        // Keys are already lowercased at this point, so matching against the
                        // lowercased names makes the comparison case-insensitive.
                        if (q.Key.ToLower() == "startDate".ToLower())
                        {
                            hasBetween = true;
                            startDate = DateTime.Parse(q.Value);
                        }
                        else if (q.Key.ToLower() == "endDate".ToLower())
                        {
                            hasBetween = true;
                            // An end value with no time part is treated as the whole day: midnight
                            // plus one day minus one second gives 23:59:59 of that day. An end
                            // value with an explicit time is used as given.
                            if (DateTime.Parse(q.Value).TimeOfDay == TimeSpan.Parse("00:00:00"))
                            {
                                endDate = DateTime.Parse(q.Value).AddDays(1).AddSeconds(-1);
                            }
                            else
                            {
                                endDate = DateTime.Parse(q.Value);
                            }
                        }
                        else
                        {
                            // Any other key becomes an EQ condition on the field of that name,
                            // with the lowercased key used as the field name.
                            Newtonsoft.Json.Linq.JObject child = new Newtonsoft.Json.Linq.JObject{
                                { "Field", q.Key },
                                { "Operator", "EQ" },
                                { "Value", q.Value },
                            };
                            filters.Add(child);
                        }
                    }
                    filter.Add("Filters", filters);
                    // Round-trips the JObject through JSON to build FreeSql's DynamicFilterInfo,
                    // with all filters combined by And.
                    var fs = JsonConvert.DeserializeObject<FreeSql.Internal.Model.DynamicFilterInfo>(filter.ToString());
                    var exp = ralnoTia.Common.MySqlORM.DB.Select<Entity.Common.GiftCardHistories>();
                    // The range is added only when startDate or endDate was sent; if only one was
                    // sent, the other keeps its today default.
                    if (hasBetween)
                    {
                        exp.Where(d => d.CreatedAt.Between(startDate, endDate));
                    }
                    // An empty filter list is skipped, so a query holding only dates filters on
                    // CreatedAt alone.
                    if (fs.Filters.Count > 0)
                    {
                        exp.WhereDynamicFilter(fs);
                    }

                    List<Entity.Common.GiftCardHistories> oData;
                    exp.OrderByDescending(d => d.Id);
                    oData = exp.ToList();
                    string jsonStr = SerializeData(oData);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(jsonStr, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
                finally { Profiler.Print(); }
            }, HttpMethods.Method.POST.ToString());

            // Fetches one record by id. On success no content type is set, unlike the other
            // handlers.
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    Entity.Common.GiftCardHistories oData;
                    // ToOne gives the first matching row or null when no row matches; a
                    // non-numeric id throws and ends in the 400 branch.
                    oData = MySqlORM.DB.Select<Entity.Common.GiftCardHistories>().Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();

                    string jsonStr = SerializeData(oData);
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(jsonStr, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.POST.ToString());

            // Create-or-update from a JSON body posted to the base path.
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var inputStream = myRequest.InputStream)
                    {
                        using (var streamReader = new System.IO.StreamReader(inputStream, myRequest.ContentEncoding))
                        {
                            String jsonStr = streamReader.ReadToEnd();
                            var newData = JsonConvert.DeserializeObject<Entity.Common.GiftCardHistories>(jsonStr);
                            // Negative amounts are rejected before any database call, and zero
                            // passes; the message "Amount Error!" becomes the 400 body.
                            if (newData.Amount < 0)
                            {
                                throw new InvalidOperationException("Amount Error!");
                            }

                            Entity.Common.GiftCardHistories oData;
                            // InsertOrUpdate decides between insert and update from the entity's
                            // key, and the returned entity is what gets serialized back.
                            oData = MySqlORM.DB.GetGuidRepository<Entity.Common.GiftCardHistories>().InsertOrUpdate(newData);

                            jsonStr = SerializeData(oData);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(jsonStr, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.POST.ToString());


            // The PUT handler runs the same body-driven InsertOrUpdate as the POST handler; the id
            // segment is not read, so the Id inside the JSON body decides which row is written.
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var inputStream = myRequest.InputStream)
                    {
                        using (var streamReader = new System.IO.StreamReader(inputStream, myRequest.ContentEncoding))
                        {
                            String jsonStr = streamReader.ReadToEnd();
                            var newData = JsonConvert.DeserializeObject<Entity.Common.GiftCardHistories>(jsonStr);
                            if (newData.Amount < 0)
                            {
                                throw new InvalidOperationException("Amount Error!");
                            }

                            Entity.Common.GiftCardHistories oData;
                            oData = MySqlORM.DB.GetGuidRepository<Entity.Common.GiftCardHistories>().InsertOrUpdate(newData);

                            jsonStr = SerializeData(oData);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(jsonStr, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.PUT.ToString());

            // Delete by id; the response body is the serialized count of affected rows, so 0 means
            // no row had that id.
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var inputStream = myRequest.InputStream)
                    {
                        using (var streamReader = new System.IO.StreamReader(inputStream, myRequest.ContentEncoding))
                        {
                            Entity.Common.GiftCardHistories jsonData = new Entity.Common.GiftCardHistories();
                            // The id is parsed as uint, so a negative value or one above uint
                            // range throws and gives 400.
                            jsonData.Id = uint.Parse(data["id"]);
                            // Where with an entity instance matches on its primary key, so only
                            // the Id set above constrains the delete.
                            var result = MySqlORM.DB.Delete<Entity.Common.GiftCardHistories>().Where(jsonData).ExecuteAffrows();
                            string jsonStr = SerializeData(result);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(jsonStr, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.DELETE.ToString());
        }
    }
}
