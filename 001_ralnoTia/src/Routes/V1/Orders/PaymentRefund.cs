/*
 * Serves refund records over HTTP with the same paged-list, filter and single-record handlers as
 * the void records, plus a POST that saves one record in a transaction and a DELETE that removes
 * one by id. The filter handler turns the query string into a CreatedAt date window and AND-joined
 * equality filters. GET and DELETE on the id path are told apart only by the HTTP method each
 * route is registered with. Replies are gzipped JSON with CORS headers: 200 on success, 400 with
 * the exception message on any failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using SimpleHTTP.Common;
using FreeSql.Internal;
using FreeSql.Internal.Model;
using Newtonsoft.Json.Serialization;
using FreeSql.Extensions.EntityUtil;
using ralnoTia.Entity.Order;
using System.Collections.Specialized;
using System.Web;

namespace ralnoTia.Routes.V1.Orders
{
    public class PaymentRefund : BaseRoute
    {
        String route;
        public PaymentRefund()
        {
            route = GetRoutePath(this);
            // Page is 1-based in FreeSql: page 3 with perpage 10 returns the 21st to 30th newest
            // rows by Id. Non-numeric values throw and give 400.
            Route.Add(route + "/{page}/{perpage}", (myRequest, myResponse, data) => {
                try
                {
                    var myEntity = MySqlORM.DB.Select<PaymentRefundLists>()
                        .Count(out long total)
                        .Page(int.Parse(data["page"]), int.Parse(data["perpage"]))
                        .OrderByDescending(o => o.Id)
                        .ToList();

                    string json = SerializeData(myEntity);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(json, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());
            Route.Add(route + "/filter?{query}", (myRequest, myResponse, data) => {
                try
                {
                    // The '?' is dropped and everything is lowercased, so startDate and endDate
                    // are recognized in any case, and other keys become field filters with
                    // lowercased values.
                    var newQuery = myRequest.Url.Query.Remove(0, 1).ToLower();
                    NameValueCollection dict = HttpUtility.ParseQueryString(newQuery);
                    var dictionary = dict.Cast<string>().ToDictionary(k => k, v => dict[v]);
                    // The default window is today from 00:00:00 to 23:59:59. Supplying only one
                    // date keeps the default for the other, so a startDate alone makes the window
                    // end at 23:59:59 today.
                    DateTime startDate = DateTime.Now.Date;
                    DateTime endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
                    JObject requestPayload = new JObject();
                    requestPayload.Add("Logic","And");
                    JArray filt = new JArray(); 
                    foreach (var item in dictionary)
                    {
                        if(item.Key.ToLower() == "startDate".ToLower()){
                            startDate = DateTime.Parse(item.Value);
                        }else if (item.Key.ToLower() == "endDate".ToLower()){
                            // A date with no time part parses to midnight and would cut off the
                            // rest of that day, so it is moved to 23:59:59; a date with a time is
                            // taken exactly.
                            if(DateTime.Parse( item.Value).TimeOfDay == TimeSpan.Parse("00:00:00")){
                                endDate = DateTime.Parse(item.Value).AddDays(1).AddSeconds(-1);
                            }else{
                                endDate = DateTime.Parse(item.Value);
                            }
                        }else{
                            // Each unrecognized key becomes an EQ filter on that field name, and
                            // all of them are joined by the And logic set above.
                            JObject filter1 = new JObject 
                            {
                                { "Field", item.Key },
                                { "Operator", "EQ" },
                                { "Value", item.Value}
                            };
                            filt.Add(filter1);
                        }

                    }

                    requestPayload.Add("Filters", filt);

                    var filters = JsonConvert.DeserializeObject<DynamicFilterInfo>(requestPayload.ToString());

                    var iselect = MySqlORM.DB.Select<PaymentRefundLists>()
                        .OrderByDescending(o => o.Id)
                        .Where(d => d.CreatedAt.Between(startDate, endDate));

                    // With an empty Filters array only the date range applies.
                    if (filters.Filters.Count > 0)
                    {
                        iselect.WhereDynamicFilter(filters);
                    }

                    var myEntity = iselect.ToList();
                    string json = SerializeData(myEntity);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(json, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());
            Route.Add(route + "/{id}", (myRequest, myResponse, data) => {
                try
                {
                    // An id with no row yields a null result serialized with 200; a non-numeric id
                    // throws and gives 400.
                    var myEntity = MySqlORM.DB.Select<PaymentRefundLists>()
                        .Where(ul => ul.Id == ulong.Parse(data["id"]))
                        .ToOne();

                    string json = SerializeData(myEntity);
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(json, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());

            Route.Add(route, (myRequest, myResponse, data) => {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (var reader = new StreamReader(body, myRequest.ContentEncoding))
                        {

                            string stringJSON = reader.ReadToEnd();
                            // The body is deserialized whole into one record, and InsertOrUpdate
                            // below chooses insert or update by its primary key.
                            PaymentRefundLists order = JsonConvert.DeserializeObject<PaymentRefundLists>(stringJSON);
                            PaymentRefundLists myEntity = null;
                            // A failure inside rolls back the write, and the catch returns 400
                            // with the exception message.
                            MySqlORM.DB.Transaction(() => {
                                myEntity = MySqlORM.DB.GetGuidRepository<PaymentRefundLists>().InsertOrUpdate(order);

                            });

                            string json = SerializeData(myEntity);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(json, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.POST.ToString());

            // Same path as the GET by id; only the DELETE method registration routes requests
            // here.
            Route.Add(route + "/{id}", (myRequest, myResponse, data) => {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (var reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            PaymentRefundLists order = new PaymentRefundLists();
                            // Only Id is set on this blank entity, and Where(entity) matches by
                            // primary key, so only the row with that id is deleted. The reply is
                            // the affected row count: 1 when the row existed, 0 when it did not.
                            order.Id = uint.Parse(data["id"]);
                            var myEntity = MySqlORM.DB.Delete<PaymentRefundLists>().Where(order).ExecuteAffrows();

                            string json = SerializeData(myEntity);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(json, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.DELETE.ToString());
        }
    }
}
