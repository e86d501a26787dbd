/*
 * Offers a paged, filterable listing of ShiftLists and a delete by id. The filter handler splits
 * the query string into three kinds of key. The startDate and endDate keys form a CreatedAt range
 * and operatorId matches OperatorId. Each other key becomes an equality filter, built as JSON and
 * deserialized into a FreeSql DynamicFilterInfo. The total is counted before paging, rows are
 * ordered by Id descending, and the result is wrapped in a ListPageModel with List and Count.
 */
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Models;

namespace ralnoTia.Routes.V1.Common
{
    public class ShiftList : BaseRoute
    {
        private string route;

        public ShiftList()
        {
            route = GetRoutePath(this);

            // Shifts Filter
            Route.Add(route + "/{page}/{perpage}/filter?{query}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Drops the leading '?' and lowercases the whole query, keys and values alike,
                    // so field names and values reach the dynamic filter in lowercase. An empty
                    // query makes Remove throw, which ends in a 400.
                    var url = myRequest.Url.Query.Remove(0, 1).ToLower();
                    NameValueCollection dict = HttpUtility.ParseQueryString(url);
                    // Repeated keys arrive as one comma-joined value, as NameValueCollection
                    // combines them.
                    var whereData = dict.Cast<string>().ToDictionary(k => k, v => dict[v]);

                    DateTime startDate = DateTime.Now.Date;
                    // These defaults span today from 00:00:00 to 23:59:59. They apply only when a
                    // date key is present, so sending only endDate keeps startDate at today's
                    // midnight.
                    DateTime endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1); // 23:59:59
                    var haveDate = false;

                    uint? operatorId = null;

                    JObject mainQuery = new JObject();
                    mainQuery.Add("Logic", "And");
                    JArray newFilter = new JArray();
                    foreach (var val in whereData)
                    {
                        if (val.Key.ToLower() == "startDate".ToLower())
                        {
                            haveDate = true;
                            startDate = DateTime.Parse(val.Value);
                        }
                        else if (val.Key.ToLower() == "endDate".ToLower())
                        {
                            haveDate = true;

                            var endDateTime = DateTime.Parse(val.Value);
                            // A date-only end such as a day at 00:00:00 is widened to 23:59:59 of
                            // that day so the whole day is included. An end with a time of day is
                            // used exactly.
                            if (endDateTime.TimeOfDay == TimeSpan.Parse("00:00:00"))
                            {
                                endDate = DateTime.Parse(val.Value).AddDays(1).AddSeconds(-1);
                            }
                            else
                            {
                                endDate = DateTime.Parse(val.Value);
                            }
                        }
                        else if (val.Key.ToLower() == "operatorId".ToLower())
                        {
                            // Non-numeric values throw and give a 400.
                            operatorId = uint.Parse(val.Value);
                        }
                        else
                        {
                            // Each remaining key becomes an equality filter on the column named by
                            // the key, e.g. status=open becomes Field "status", Operator "EQ",
                            // Value "open".
                            JObject newQuery = new JObject()
                            {
                                {"Field", val.Key},
                                 {
                                     "Operator", "EQ"
                                 },
                                  {"Value", val.Value},
                            };

                            newFilter.Add(newQuery);
                        }
                    }
                    mainQuery.Add("Filters", newFilter);

                    // The filter is built as a JObject and round-tripped through JSON to get
                    // FreeSql's DynamicFilterInfo shape.
                    var filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(mainQuery.ToString());

                    var find = MySqlORM.DB.Select<ShiftLists>();

                    if (haveDate)
                    {
                        // Applied only when at least one date key was sent; otherwise shifts are
                        // not limited by date.
                        find.Where(d => FreeSqlGlobalExpressionCallExtensions.Between(d.CreatedAt, startDate, endDate));
                    }

                    // With no generic keys the Filters array is empty and no dynamic filter is
                    // added.
                    if (filter.Filters.Count > 0)
                    {
                        find.WhereDynamicFilter(filter);
                    }

                    if (operatorId.HasValue)
                    {
                        find.Where(c => c.OperatorId == operatorId);
                    }

                    // Counted after all conditions but before Page, so Count is the number of all
                    // matching rows, not the page size.
                    find.Count(out long total);
                    // A perpage of 0 or less returns every matching row. Page numbers are 1-based,
                    // so page=2 with perpage=20 yields rows 21 to 40.
                    if (int.Parse(data["perpage"]) > 0)
                    {
                        find.Page(int.Parse(data["page"]), int.Parse(data["perpage"]));
                    }

                    // Ordering is added to the same query builder before ToList, so it still
                    // shapes the fetched page.
                    find.OrderByDescending(c => c.Id);
                    var items = find.ToList();

                    var dataG = new ListPageModel();
                    dataG.List = items;
                    dataG.Count = total;

                    var jsonResultString = SerializeData(dataG);

                    myResponse
                                .WithContentType("application/json")
                                .WithCORS()
                                .WithCode(HttpStatusCode.OK);
                    GZipResponse(jsonResultString, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse
                                .WithContentType("application/json")
                                .WithCORS()
                                .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, SimpleHTTP.Common.HttpMethods.Method.GET.ToString());

            // By Delete
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream) // here we have data
                    using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                    {
                        ShiftLists myEntity = new ShiftLists();
                        myEntity.Id = uint.Parse(data["id"]);
                        // Where with an entity matches by its primary key, so only Id needs
                        // setting. The response is the number of rows deleted.
                        int find = MySqlORM.DB.Delete<ShiftLists>().Where(myEntity).ExecuteAffrows();

                        var jsonResultString = SerializeData(find);

                        myResponse
                            .WithContentType("application/json")
                            .WithCORS()
                            .WithCode(HttpStatusCode.OK);
                        GZipResponse(jsonResultString, myRequest, myResponse);
                    }
                }
                catch (Exception e)
                {
                    myResponse
                                .WithContentType("application/json")
                                .WithCORS()
                                .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, SimpleHTTP.Common.HttpMethods.Method.DELETE.ToString());
        }
    }
}
