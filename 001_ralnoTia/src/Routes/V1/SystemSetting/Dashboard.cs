/*
 * Exposes HTTP CRUD endpoints for dashboard list rows, all registered in the constructor on one
 * base path obtained from GetRoutePath. Reads go straight to the database through MySqlORM.DB.
 * Writes upsert or delete rows, then pass the affected entity to a sync service for background
 * upload, but only when the first cloud settings row exists and has CloudSyncEnabled set. Every
 * handler serializes its result, adds CORS and a status code, and sends the response through
 * GZipResponse; any exception becomes a 400 whose body is the exception message.
 */
using FreeScheduler;
using FreeSql.Internal.Model;
using FreeSql.Internal;
using FreeSql;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using ralnoTia.Common;
using ralnoTia.Sync.Clients;
using ralnoTia.Sync.Models;
using ralnoTia.Sync.Repositories;
using ralnoTia.Sync.Services;
using SimpleHttp;
using SimpleHTTP.Common;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Entity.Sync;
using System.Collections.Concurrent;

namespace ralnoTia.Routes.V1.SystemSetting
{
    /// <summary>
    /// Creating an instance is what registers its five handlers, and the class has no other members
    /// to call.
    /// </summary>
    public class Dashboard : BaseRoute
    {
        /// <summary>
        /// Base path shared by every handler; the single-item routes append "/{id}", and that value
        /// arrives in the data dictionary under the key "id".
        /// </summary>
        private string route;
        /// <summary>
        /// Built once per instance and shared by the three write handlers, so every queued change
        /// passes through the same service and repository.
        /// </summary>
        private readonly SystemDashboardListsSyncService _syncService;

        public Dashboard()
        {
            route = GetRoutePath(this);

            var syncRepository = new SyncRepository();
            // The typed cloud client is only handed to the sync service; this class never calls it
            // directly.
            var cloudClient = new SystemEntityCloudClient<SystemDashboardLists>(null, null);
            _syncService = new SystemDashboardListsSyncService(syncRepository, cloudClient);

            // Returns every row with no filter or paging, so the response grows with the table; an
            // empty table gives an empty list to serialize.
            Route.Add(route, delegate (HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data)
            {
                try
                {
                    List<SystemDashboardLists> items = MySqlORM.DB.Select<SystemDashboardLists>().ToList();
                    string json = SerializeData(items);
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(json, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    // Database and serialization failures all end up here; the status is 400 and
                    // the body is the raw exception message rather than a JSON object.
                    myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());

            // A non-numeric id makes ulong.Parse throw inside the query, which ends in the 400
            // branch.
            Route.Add(route + "/{id}", delegate (HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data)
            {
                try
                {
                    // ToOne yields null when no row matches, and that null is still serialized and
                    // sent with 200.
                    SystemDashboardLists items = MySqlORM.DB.Select<SystemDashboardLists>().Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();
                    string json = SerializeData(items);
                    myResponse.WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(json, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());

            // Create to table
            Route.Add(route, async (myRequest, myResponse, data) =>
            {
                try
                {
                    // The body must be a JSON array of entities; a single object makes
                    // deserialization throw, and the caller gets 400.
                    using (var body = myRequest.InputStream) // here we have data
                    {
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            string stringJSON = reader.ReadToEnd();

                            // Get the entity and insert or update
                            List<SystemDashboardLists> items = JsonConvert.DeserializeObject<List<SystemDashboardLists>>(stringJSON);
                            List<SystemDashboardLists> MyList = new List<SystemDashboardLists>();

                            // Rows are upserted one at a time with no surrounding transaction. If
                            // the third of five items fails, the first two stay stored and may
                            // already be queued, while the caller still gets 400.
                            foreach (var item in items)
                            {
                                // InsertOrUpdate chooses insert or update from the primary key,
                                // and the entity it returns, not the request item, is what gets
                                // reported and queued.
                                SystemDashboardLists myEntity = MySqlORM.DB.GetGuidRepository<SystemDashboardLists>().InsertOrUpdate(item);
                                // Add to return list too
                                MyList.Add(myEntity);

                                // Settings are read again for every item. First returns null when
                                // the settings table is empty, and the check below treats that as
                                // sync disabled.
                                Entity.SystemSetting.SystemCloudSettings cloudSettings = MySqlORM.DB.Select<Entity.SystemSetting.SystemCloudSettings>().First();

                                if (cloudSettings != null && cloudSettings.CloudSyncEnabled)
                                {
                                    // Queue for background sync
                                    await _syncService.QueueForSync(myEntity, SyncOperation.Create);
                                }
                            }

                            string json = SerializeData(MyList);

                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(json, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.POST.ToString());

            // Update to table
            Route.Add(route + "/{id}", async (myRequest, myResponse, data) =>
            {
                // This handler takes the id from the JSON body; the {id} path value in data is
                // never read.
                try
                {

                    using (var body = myRequest.InputStream) // here we have data
                    {
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            string stringJSON = reader.ReadToEnd();
                            // Get the entity and insert or update
                            SystemDashboardLists items = JsonConvert.DeserializeObject<SystemDashboardLists>(stringJSON);
                            
                            // Preserve cloud id if set but missing in update request
                            var existingEntity = MySqlORM.DB.Select<SystemDashboardLists>().Where(e => e.Id == items.Id).First();
                            // Example: the stored row has a CloudId and the request omits it, so
                            // items.CloudId is null and the stored value is copied over. A request
                            // that sends its own CloudId keeps that value, and a body whose Id
                            // matches no row copies nothing.
                            if (existingEntity != null && existingEntity.CloudId != null && items.CloudId == null)
                            {
                                items.CloudId = existingEntity.CloudId;
                            }
                            
                            // The upsert runs after the CloudId copy, so the saved row and the
                            // queued entity both keep the cloud link.
                            SystemDashboardLists myEntity = MySqlORM.DB.GetGuidRepository<SystemDashboardLists>().InsertOrUpdate(items);
                            Entity.SystemSetting.SystemCloudSettings cloudSettings = MySqlORM.DB.Select<Entity.SystemSetting.SystemCloudSettings>().First();

                            if (cloudSettings != null && cloudSettings.CloudSyncEnabled)
                            {
                                // Queue for background sync
                                await _syncService.QueueForSync(myEntity, SyncOperation.Update);
                            }

                            // The response returns the entity as stored, including any CloudId
                            // restored above.
                            string json = SerializeData(myEntity);

                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(json, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.PUT.ToString());

            // Delete to table
            Route.Add(route + "/{id}", async (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var body = myRequest.InputStream) // here we have data
                    {
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            // A bare entity carrying only the id serves as the delete condition.
                            SystemDashboardLists item = new SystemDashboardLists();
                            // uint.Parse throws on a non-numeric, negative or out-of-range id,
                            // which leads to 400.
                            item.Id = uint.Parse(data["id"]);

                            // The full row is read before deletion because it no longer exists
                            // afterwards, and the sync queue receives this stored copy rather than
                            // the id-only item.
                            var entityToDelete = MySqlORM.DB.Select<SystemDashboardLists>().Where(e => e.Id == item.Id).First();

                            // Where(item) matches on the bare entity's primary key; the result is
                            // the affected row count, which is 0 when the id does not exist.
                            int myEntity = MySqlORM.DB.Delete<SystemDashboardLists>().Where(item).ExecuteAffrows();
                            Entity.SystemSetting.SystemCloudSettings cloudSettings = MySqlORM.DB.Select<Entity.SystemSetting.SystemCloudSettings>().First();

                            // The null check stops a delete of a missing id from queueing
                            // anything, even when sync is enabled.
                            if (cloudSettings != null && cloudSettings.CloudSyncEnabled && entityToDelete != null)
                            {
                                await _syncService.QueueForSync(entityToDelete, SyncOperation.Delete);
                            }

                            // The response body is the affected-row count, not the deleted entity.
                            string json = SerializeData(myEntity);

                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(json, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.DELETE.ToString());
        }
    }
}
