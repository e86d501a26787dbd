/*
 * Serves payment void records straight from MySQL through the FreeSql-based ORM, with no cache.
 * GET routes give a paged list, a list filtered by date range and equality rules built from the
 * query string, and a single record by id. POST saves a record inside a transaction, and DELETE
 * removes one by id. Each handler gzips a JSON reply and turns any exception into a 400 carrying
 * the exception message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleHttp;
using SimpleHTTP.Common;
using System.Net;
using System.Net.Sockets;
using ralnoTia;
using System.IO;
using ralnoTia.Entity.Common;
using System.Web;
using System.Security.Cryptography;
using Newtonsoft.Json;
using System.ComponentModel.Design;
using ralnoTia.Entity.Order;
using ralnoTia.GlobalCache;
using FreeSql.Internal.Model;
using Newtonsoft.Json.Linq;
using FreeSql;
using ralnoTia.Models;


namespace ralnoTia.Routes.V1.Orders
{
    public class PaymentVoid : BaseRoute
    {
        private string route;
        public PaymentVoid()
        {
            route = GetRoutePath(this);

            Route.Add($"{route}/{{page}}/{{perpage}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // The page and perpage path values become the page number and page size, with
                    // the highest Id first. A non-numeric value makes int.Parse throw, and the
                    // catch answers 400.
                    List<PaymentVoidLists> voidLists = ralnoTia.Common.MySqlORM.DB.Select<PaymentVoidLists>().Count(out long total).Page(int.Parse(data["page"]), int.Parse(data["perpage"])).OrderByDescending(o => o.Id).ToList();

                    string jsonStr = SerializeData(voidLists);

                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(jsonStr, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());

            Route.Add($"{route}/filter?{{query}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Drops the leading '?' and lowercases the whole query, so both the keys and
                    // the values reach the filter in lower case.
                    string query = myRequest.Url.Query.Remove(0, 1).ToLower();

                    var dict = System.Web.HttpUtility.ParseQueryString(query);
                    Dictionary<string, string> queryValue = dict.Cast<string>().ToDictionary(k => k, v => dict[v]);

                    // Without startDate and endDate the range is the current day, from 00:00:00 to
                    // 23:59:59.
                    var startDate = DateTime.Now.Date;
                    var endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);

                    JObject jobject = new JObject();
                    jobject.Add("Logic", "And");
                    JArray rules = new JArray();
                    foreach (var item in queryValue)
                    {
                        if (item.Key.ToLower() == "startDate".ToLower())
                        {
                            startDate = DateTime.Parse(item.Value);
                            continue;
                        }

                        if (item.Key.ToLower() == "endDate".ToLower())
                        {
                            // An endDate with no time part is widened to the end of that day:
                            // midnight plus one day minus one second gives 23:59:59. An endDate
                            // with a time is used exactly as given.
                            if (DateTime.Parse(item.Value).TimeOfDay == TimeSpan.Parse("00:00:00"))
                            {
                                endDate = DateTime.Parse(item.Value).AddDays(1).AddSeconds(-1);
                            }
                            else
                            {
                                endDate = DateTime.Parse(item.Value);
                            }
                            continue;
                        }

                        // Every key other than the two dates becomes an equality rule, and the
                        // rules are combined with And. For example, status=1 adds Field status,
                        // Operator EQ, Value 1.
                        JObject rule = new JObject
                        {
                            ["Field"] = item.Key,
                            ["Operator"] = "EQ",
                            ["Value"] = item.Value
                        };

                        rules.Add(rule);
                    }
                    jobject.Add("Filters", rules);

                    // The rule set is built as JSON and deserialized so that it takes the
                    // DynamicFilterInfo shape the ORM expects.
                    DynamicFilterInfo filterInfo = JsonConvert.DeserializeObject<DynamicFilterInfo>(jobject.ToString());

                    // The creation-date range always applies. Because Between includes both ends,
                    // 23:59:59 as the end covers the whole last day.
                    var dbQuery = ralnoTia.Common.MySqlORM.DB.Select<PaymentVoidLists>().OrderByDescending(o => o.Id).Where(d => d.CreatedAt.Between(startDate, endDate));

                    // The dynamic filter is added only when at least one rule exists; with no
                    // rules, just the date range limits the results.
                    if (filterInfo.Filters.Count > 0)
                    {
                        dbQuery.WhereDynamicFilter(filterInfo);
                    }
                    List<PaymentVoidLists> voidLists = dbQuery.ToList();

                    string jsonStr = SerializeData(voidLists);

                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(jsonStr, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());

            Route.Add($"{route}/{{id}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // ToOne gives null when no row has this id, and that null is what gets
                    // serialized.
                    PaymentVoidLists voidList = ralnoTia.Common.MySqlORM.DB.Select<PaymentVoidLists>().Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();


                    string jsonStr = SerializeData(voidList);

                    myResponse.WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(jsonStr, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());


            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream stream = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(stream, myRequest.ContentEncoding))
                        {
                            string receivedText = reader.ReadToEnd();

                            PaymentVoidLists order = JsonConvert.DeserializeObject<PaymentVoidLists>(receivedText);

                            PaymentVoidLists myEntity = null;
                            // myEntity is assigned inside the lambda. If the insert or update
                            // throws, the transaction is rolled back and the exception reaches the
                            // catch, giving a 400.
                            ralnoTia.Common.MySqlORM.DB.Transaction(() =>
                            {
                                myEntity = ralnoTia.Common.MySqlORM.DB.GetGuidRepository<PaymentVoidLists>().InsertOrUpdate(order);
                            });

                            string jsonStr = SerializeData(myEntity);

                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(jsonStr, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.POST.ToString());


            Route.Add($"{route}/{{id}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream stream = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(stream, myRequest.ContentEncoding))
                        {
                            PaymentVoidLists paymentVoidLists = new PaymentVoidLists();
                            // Only the Id is set, and the row matching it is deleted. The body is
                            // opened but not read, and the reply is the affected-row count, 0 when
                            // no row matched.
                            paymentVoidLists.Id = uint.Parse(data["id"]);

                            int execute = ralnoTia.Common.MySqlORM.DB.Delete<PaymentVoidLists>().Where(paymentVoidLists).ExecuteAffrows();

                            string jsonStr = SerializeData(execute);

                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(jsonStr, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.DELETE.ToString());
        }
    }
}
