/*
 * Exposes order void records over HTTP: a paged list, a list filtered by creation date and
 * equality fields, a single record by id, and a POST that records a void. A POST saves the void,
 * and when its ItemId is 0 it also marks the order with its items, add-ons and kitchen display
 * rows as status -1, all in one transaction. After the commit it notifies kitchen display clients
 * for the order. If sync is enabled in the first SystemCloudSettings row, it then queues the saved
 * record through a sync service built once per route object. Every handler replies gzipped with
 * CORS headers: 200 on success, 400 with the exception text on any failure.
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
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Sync.Repositories;
using ralnoTia.Sync.Clients;

namespace ralnoTia.Routes.V1.Orders
{
    public class OrderVoid : BaseRoute
    {
        String route;
        
        /// <summary>
        /// Shared by every POST this instance handles, because it is created once in the
        /// constructor rather than per request.
        /// </summary>
        private readonly ralnoTia.Sync.Services.OrderVoidListsSyncService _syncService;
        
        public OrderVoid()
        {
            route = GetRoutePath(this);
            
            // Initialize the sync service once in the constructor
            var syncRepository = new SyncRepository();
            var cloudClient = new OrderVoidCloudClient(null, null);
            _syncService = new ralnoTia.Sync.Services.OrderVoidListsSyncService(syncRepository, cloudClient);
            
            // page and perpage go to FreeSql's Page, which takes a 1-based page number: page 2
            // with perpage 20 returns the 21st to 40th rows in descending Id order. Non-numeric
            // values throw and give 400.
            Route.Add(route + "/{page}/{perpage}", (myRequest, myResponse, data) => {
                try
                {
                    var myEntity = MySqlORM.DB.Select<OrderVoidLists>()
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
                    // Remove(0, 1) drops the leading '?', and the whole query, keys and values
                    // alike, is lowercased. Keys therefore match startDate and endDate in any
                    // case, and equality filters compare lowercased values.
                    var newQuery = myRequest.Url.Query.Remove(0, 1).ToLower();
                    NameValueCollection dict = HttpUtility.ParseQueryString(newQuery);
                    var dictionary = dict.Cast<string>().ToDictionary(k => k, v => dict[v]);
                    // Without startDate or endDate the window is today from 00:00:00 to 23:59:59,
                    // one second before the next midnight; supplying only one keeps the default
                    // for the other.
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
                            // An endDate given as a bare day parses to midnight, so it is widened
                            // to 23:59:59 of that day to take in the whole day; an endDate with a
                            // time of day is used as given.
                            if(DateTime.Parse( item.Value).TimeOfDay == TimeSpan.Parse("00:00:00")){
                                endDate = DateTime.Parse(item.Value).AddDays(1).AddSeconds(-1);
                            }else{
                                endDate = DateTime.Parse(item.Value);
                            }
                        }else{
                            // Every other query key becomes an equality filter on the field of
                            // that name, and with Logic "And" all of them must match:
                            // ?status=1&tableid=4 keeps only rows where both hold.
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

                    var iselect = MySqlORM.DB.Select<OrderVoidLists>()
                        .OrderByDescending(o => o.Id)
                        .Where(d => d.CreatedAt.Between(startDate, endDate));

                    // Skipped when only dates were given, which leaves just the CreatedAt range.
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
            // ulong.Parse sits inside the expression, so a non-numeric id throws and returns 400,
            // while an id with no row serializes a null result with 200.
            Route.Add(route + "/{id}", (myRequest, myResponse, data) => {
                try
                {
                    var myEntity = MySqlORM.DB.Select<OrderVoidLists>()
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

            Route.Add(route, async (myRequest, myResponse, data) => {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (var reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            // The Authorization header is turned into a user id by
                            // JWT_Token.GetToken and stamped as OperatorId; any failure here
                            // throws before the transaction, so nothing is written.
                            var token = myRequest.Headers.Get("Authorization");
                            var userID = JWT_Token.GetToken(token);

                            string stringJSON = reader.ReadToEnd();
                            OrderVoidLists order = JsonConvert.DeserializeObject<OrderVoidLists>(stringJSON);
                            order.OperatorId = uint.Parse(userID);
                            OrderVoidLists myEntity = null;
                            List<ulong> kdsId = new List<ulong>();
                            MySqlORM.DB.Transaction(() => {
                                // The repository decides between insert and update by the entity's
                                // key; its return value is what both the response and the sync
                                // queue receive.
                                myEntity = MySqlORM.DB.GetGuidRepository<OrderVoidLists>().InsertOrUpdate(order);

                                // ItemId 0 means the void covers the whole order rather than one
                                // item, so every row of the order across the six tables is set to
                                // -1 together. If any of these updates throws, the void record
                                // saved above is rolled back too.
                                if(order.ItemId == 0){
                                    MySqlORM.DB.Update<OrderLists>(order.OrderId).Set(a=>a.Status,-1).ExecuteAffrows();
                                    MySqlORM.DB.Update<OrderItems>().Set(a=>a.Status,-1).Where(item => item.OrderId == order.OrderId).ExecuteAffrows();
                                    MySqlORM.DB.Update<OrderItemAdditionals>().Set(a=>a.Status,-1).Where(item => item.OrderId == order.OrderId).ExecuteAffrows();

                                    MySqlORM.DB.Update<OrderKds>().Where(o => o.OrderId == (ulong)order.OrderId).Set(i => i.Status == -1).ExecuteAffrows();
                                    MySqlORM.DB.Update<OrderKdsItems>().Where(o => o.OrderId == (ulong)order.OrderId).Set(i => i.Status == -1).ExecuteAffrows();
                                    MySqlORM.DB.Update<OrderKdsItemsAdditionals>().Where(o => o.OrderId == (ulong)order.OrderId).Set(i => i.Status == -1).ExecuteAffrows();

                                }
                            });
                            // Runs after the commit and whatever ItemId is, so kitchen display
                            // clients holding this order are notified even for a single-item void.
                            kdsId = MySqlORM.DB.Select<OrderKds>().Where(o => o.OrderId ==  (ulong)order.OrderId).ToList(a=> a.Id);
                            NotifyClient(kdsId, 13, false);
                            
                            // First() returns null when no settings row exists, and that counts as
                            // sync disabled.
                            var cloudSettings = MySqlORM.DB.Select<SystemCloudSettings>().First();
                            
                            // Queue for sync using the OrderVoidLists-specific sync service
                            if (cloudSettings != null && cloudSettings.CloudSyncEnabled)
                            {
                                // Awaited before the reply, so a queueing failure turns an already
                                // committed void into a 400 response.
                                await _syncService.QueueForSync(myEntity, ralnoTia.Entity.Sync.SyncOperation.Create);
                            }

                            string json = SerializeData(myEntity);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(json, myRequest, myResponse);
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
        }
    }
}
