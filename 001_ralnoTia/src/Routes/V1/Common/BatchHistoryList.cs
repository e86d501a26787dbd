/*
 * Serves the BatchHistories table through four handlers: a paged list, a filtered list built from
 * query-string parameters, an insert-or-update from a JSON body, and a delete by id. Writes and
 * deletes go through FreeSql. When the first SystemCloudSettings row has CloudSyncEnabled set,
 * they are then handed to a BatchHistorySyncService that the constructor builds once. Each handler
 * catches any exception and answers 400 with its message, so a failure after the database write
 * still reports an error even though the row was saved.
 */
using FreeSql.Extensions.JsonMap;
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using static SimpleHTTP.Common.HttpMethods;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Sync;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Entity.User;
using static ralnoTia.GlobalCache.WSCache;
using ralnoTia.Models;
using ralnoTia.Sync.Clients;
using ralnoTia.Sync.Interfaces;
using ralnoTia.Sync.Repositories;
using ralnoTia.Sync.Services;
using static SimpleHttp.Route;
using static ralnoTia.Common.MySqlORM;

namespace ralnoTia.Routes.V1.Common
{
    public class BatchHistoryList : BaseRoute
    {
        private string route;
        /// <summary>
        /// Created once per route instance from a new SyncRepository and BatchHistoryCloudClient.
        /// The PUT and DELETE handlers both queue through this same instance.
        /// </summary>
        private readonly BatchHistorySyncService _syncService;
        public BatchHistoryList()
        {
            route = GetRoutePath(this);

            // Initialize sync service
            var syncRepository = new SyncRepository();
            var cloudClient = new BatchHistoryCloudClient();
            _syncService = new BatchHistorySyncService(syncRepository, cloudClient);

            // Both segments are parsed with int.Parse, so a non-numeric page or perpage ends in
            // the 400 branch. FreeSql's Page takes a 1-based page number and a page size: page 3
            // with perpage 20 skips 40 rows and returns rows 41 to 60.
            Add(route + "/{page}/{perpage}", new HttpAction((myRequest, myResponse, data) =>
            {
                try
                {
                    
                    // Count fills totalRecords from the query before paging is applied. The
                    // response carries only the selected page of entities.
                    List<BatchHistories> myEntity = DB.Select<BatchHistories>()
                        .Count(out var totalRecords)
                        .Page(int.Parse(data["page"]), int.Parse(data["perpage"])).ToList();

                    var responseData = SerializeData(myEntity);

                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(responseData, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }), ((Method)Method.POST).ToString());

            Add(route + "/filter?{query}", new HttpAction((myRequest, myResponse, data) =>
            {
                try
                {
                    // Reads the raw query string rather than the {query} route value, drops its
                    // leading '?' and lowercases the whole string. Both keys and values, including
                    // the values used in equality filters, therefore arrive in lowercase.
                    string query = myRequest.Url.Query.Remove(0, 1).ToLower();
                    System.Collections.Specialized.NameValueCollection dict = HttpUtility.ParseQueryString(query);
                    // Flattens the parsed collection into a dictionary. For a key repeated in the
                    // URL, the NameValueCollection indexer joins its values with commas into one
                    // entry.
                    Dictionary<string, string> requestData = dict.Cast<string>().ToDictionary(k => k, v => dict[v]);

                    // Without startDate or endDate, the window is today from 00:00:00 through
                    // 23:59:59.
                    DateTime startDate = DateTime.Now.Date;
                    DateTime endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
                    JObject input = new JObject();
                    input.Add("Logic", "And");

                    JArray _filters = new JArray();
                    foreach (KeyValuePair<string, string> pair in requestData)
                    {
                        // Keys are already lowercase, so these comparisons match startdate and
                        // enddate whatever case the client sent.
                        if (pair.Key.ToLower() == "startDate".ToLower())
                        {
                            startDate = DateTime.Parse(pair.Value);
                        }
                        else if (pair.Key.ToLower() == "endDate".ToLower())
                        {
                            // An end value with no time of day is widened to the last second of
                            // that day. For example, a value at 00:00:00 becomes 23:59:59 of the
                            // same date, so the inclusive Between below covers the whole day. A
                            // value with any other time is used as given.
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
                            // Every other parameter becomes an equality condition on the field of
                            // the same name, combined with the others through the And logic set
                            // above.
                            JObject filterSearch = new JObject {
                                { "Field", pair.Key },
                                { "Operator", "EQ" },
                                { "Value", pair.Value }
                            };
                            _filters.Add(filterSearch);
                        }
                    }
                    input.Add("Filters", _filters);

                    // Round-trips the JObject through JSON so Newtonsoft fills FreeSql's
                    // DynamicFilterInfo from the Logic and Filters entries.
                    DynamicFilterInfo dynamicSearchFilter = JsonConvert.DeserializeObject<DynamicFilterInfo>(input.ToString());

                    var selectQuery = DB.Select<BatchHistories>();
                    // The CreatedAt window always applies. The dynamic filters are added on top of
                    // it only when at least one non-date parameter was given.
                    selectQuery.Where(d => d.CreatedAt.Between(startDate, endDate));

                    if (dynamicSearchFilter.Filters.Count > 0)
                    {
                        selectQuery.WhereDynamicFilter(dynamicSearchFilter);
                    }
                    List<BatchHistories> myEntity = selectQuery.ToList();

                    var responseData = SerializeData(myEntity);

                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(responseData, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }), ((Method)Method.POST).ToString());

            // The {id} in the path is not read here. The row to update comes from the Id inside
            // the JSON body, and an Id of 0 is treated as a new entity.
            Add(route + "/{id}", new HttpActionAsync(async (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            string stringJSON = reader.ReadToEnd();
                            // An empty body or the JSON literal null leaves items null, and the Id
                            // check below then throws into the 400 branch.
                            BatchHistories items = JsonConvert.DeserializeObject<BatchHistories>(stringJSON);

                            // Handle CloudId preservation
                            if (items.Id != 0) // If this is an update operation (not a new entity)
                            {
                                // Get existing entity
                                BatchHistories existingEntity = DB.Select<BatchHistories>()
                                    .Where(e => e.Id == items.Id)
                                    .First();

                                // If existing entity has a CloudId and the incoming items has no CloudId, preserve the existing one
                                if (existingEntity != null && existingEntity.CloudId != null && items.CloudId == null)
                                {
                                    items.CloudId = existingEntity.CloudId;
                                }
                            }

                            // InsertOrUpdate writes by primary key and returns the stored entity.
                            // That returned entity is what gets queued for sync and sent back.
                            BatchHistories myEntity = DB.GetGuidRepository<BatchHistories>().InsertOrUpdate(items);

                            // Queue for sync if cloud sync is enabled
                            var cloudSettings = DB.Select<SystemCloudSettings>().First();
                            // The sync check runs only after the write succeeds, so a failed save
                            // queues nothing. A newly inserted row is still queued as
                            // SyncOperation.Update.
                            if (cloudSettings != null && cloudSettings.CloudSyncEnabled)
                            {
                                await _syncService.QueueForSync(myEntity, SyncOperation.Update);
                            }

                            var json = SerializeData(myEntity);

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
            }), ((Method)Method.PUT).ToString());

            // DELETE method
            Add(route + "/{id}", new HttpActionAsync(async (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            // A non-numeric or negative id makes uint.Parse throw, which lands in
                            // the 400 branch.
                            uint entityId = uint.Parse(data["id"]);

                            // Get entity before deletion
                            BatchHistories entityToDelete = DB.Select<BatchHistories>()
                                .Where(b => b.Id == entityId)
                                .ToOne();

                            // The row is loaded before deleting because the sync queue needs the
                            // full entity, which no longer exists afterwards. A missing row
                            // answers 404 and skips both the delete and the sync.
                            if (entityToDelete == null)
                            {
                                myResponse.WithContentType("application/json");
                                myResponse.WithCORS();
                                myResponse.WithCode(HttpStatusCode.NotFound);
                                GZipResponse("Entity not found", myRequest, myResponse);
                                return;
                            }

                            // Hard delete since BatchHistories doesn't have IsDeleted
                            var affectedRows = DB.Delete<BatchHistories>().Where(b => b.Id == entityId).ExecuteAffrows();

                            // Queue for sync if cloud sync is enabled
                            var cloudSettings = DB.Select<SystemCloudSettings>().First();
                            // As in PUT, the flag comes from the first SystemCloudSettings row,
                            // and having no row means no sync.
                            if (cloudSettings != null && cloudSettings.CloudSyncEnabled)
                            {
                                await _syncService.QueueForSync(entityToDelete, SyncOperation.Delete);
                            }

                            // The response body is the affected-row count, normally 1 for an
                            // existing id.
                            var json = SerializeData(affectedRows);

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
            }), ((Method)Method.DELETE).ToString());
        }
    }
}
