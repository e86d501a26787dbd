/*
 * Serves HTTP CRUD endpoints for order types on one base path, with every handler registered in
 * the constructor. Reads pull rows from MySqlORM.DB, and the list read also loads each type's
 * OrderTypeToMenuCategory collection. Each write upserts or deletes a single row and then calls
 * InitCacheList.InitSetting. After that it queues the affected entity with the sync service when
 * the first cloud settings row has CloudSyncEnabled. Responses are serialized, given CORS and a
 * status, and sent through GZipResponse; any exception becomes a 400 carrying the exception
 * message.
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
    public class OrderTypeList : BaseRoute
    {
        /// <summary>
        /// Base path shared by every handler; the single-item routes append "/{id}", read back from
        /// data under the key "id".
        /// </summary>
        private string route;
        /// <summary>
        /// Shared by the three write handlers, so each queued change goes through one service and
        /// repository per instance.
        /// </summary>
        private readonly SystemOrderTypeSyncService _syncService;

        public OrderTypeList()
        {
            route = GetRoutePath(this);

            var syncRepository = new SyncRepository();
            var cloudClient = new SystemEntityCloudClient<SystemOrderType>(null, null);
            _syncService = new SystemOrderTypeSyncService(syncRepository, cloudClient);

            Route.Add(route, delegate (HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data)
            {
                try
                {
                    // IncludeMany fills each order type's OrderTypeToMenuCategory collection, so
                    // list items carry their related rows; the single-item route below does not
                    // call IncludeMany.
                    List<SystemOrderType> items = MySqlORM.DB.Select<SystemOrderType>().IncludeMany(t => t.OrderTypeToMenuCategory).ToList();
                    string json = SerializeData(items);
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(json, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    // Any failure, from the query, the include or serialization, returns 400 with
                    // the raw exception message as the body.
                    myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());

            Route.Add(route + "/{id}", delegate (HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data)
            {
                try
                {
                    // ulong.Parse throws on a non-numeric id, giving 400. When no row matches,
                    // ToOne yields null, which is still serialized and sent with 200.
                    SystemOrderType items = MySqlORM.DB.Select<SystemOrderType>().Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();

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

                    using (var body = myRequest.InputStream) // here we have data
                    {
                        // The body is one JSON object, not an array, so each request creates or
                        // updates a single order type.
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            string stringJSON = reader.ReadToEnd();

                            // Get the entity and insert or update
                            SystemOrderType items = JsonConvert.DeserializeObject<SystemOrderType>(stringJSON);
                            // InsertOrUpdate chooses insert or update from the primary key; its
                            // returned entity is what gets refreshed, queued and reported.
                            SystemOrderType myEntity = MySqlORM.DB.GetGuidRepository<SystemOrderType>().InsertOrUpdate(items);
                            // Refresh Setting
                            InitCacheList.InitSetting();

                            // InitSetting runs only after the upsert has returned. If the upsert
                            // throws, the catch skips both the refresh and the sync.
                            Entity.SystemSetting.SystemCloudSettings cloudSettings = MySqlORM.DB.Select<Entity.SystemSetting.SystemCloudSettings>().First();

                            // A missing settings row makes First return null, which counts as sync
                            // disabled. The queued operation is Create even when an existing row
                            // was updated.
                            if (cloudSettings != null && cloudSettings.CloudSyncEnabled)
                            {
                                // Queue for background sync
                                await _syncService.QueueForSync(myEntity, SyncOperation.Create);
                            }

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
            }, HttpMethods.Method.POST.ToString());

            // Update to table
            Route.Add(route + "/{id}", async (myRequest, myResponse, data) =>
            {
                try
                {

                    using (var body = myRequest.InputStream) // here we have data
                    {
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            // This handler takes the id from the JSON body; the {id} path value in
                            // data is never read.
                            string stringJSON = reader.ReadToEnd();
                            // Get the entity and insert or update
                            SystemOrderType items = JsonConvert.DeserializeObject<SystemOrderType>(stringJSON);
                            // Preserve cloud id if set but missing in update request
                            var existingEntity = MySqlORM.DB.Select<SystemOrderType>().Where(e => e.Id == items.Id).First();
                            // Example: the stored row has a CloudId and the request omits it, so
                            // the stored value is copied onto items. A request that sends its own
                            // CloudId keeps it, and an Id with no stored row copies nothing.
                            if (existingEntity != null && existingEntity.CloudId != null && items.CloudId == null)
                            {
                                items.CloudId = existingEntity.CloudId;
                            }
                            // The upsert runs after the CloudId copy so the stored row keeps its
                            // cloud link.
                            SystemOrderType myEntity = MySqlORM.DB.GetGuidRepository<SystemOrderType>().InsertOrUpdate(items);
                            // Refresh Setting
                            InitCacheList.InitSetting();

                            Entity.SystemSetting.SystemCloudSettings cloudSettings = MySqlORM.DB.Select<Entity.SystemSetting.SystemCloudSettings>().First();

                            if (cloudSettings != null && cloudSettings.CloudSyncEnabled)
                            {
                                // Queue for background sync
                                await _syncService.QueueForSync(myEntity, SyncOperation.Update);
                            }

                            // The response returns the entity as stored, with any restored
                            // CloudId.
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
                            SystemOrderType item = new SystemOrderType();
                            // uint.Parse throws on a non-numeric, negative or out-of-range id,
                            // giving 400; the resulting bare entity serves only as the delete
                            // condition.
                            item.Id = uint.Parse(data["id"]);

                            // The full row is read before deletion because it no longer exists
                            // afterwards, and the sync queue needs this stored copy rather than
                            // the id-only item.
                            var entityToDelete = MySqlORM.DB.Select<SystemOrderType>().Where(e => e.Id == item.Id).First();

                            // Where(item) matches the bare entity's primary key; the result is the
                            // affected row count, which is 0 for a missing id.
                            int myEntity = MySqlORM.DB.Delete<SystemOrderType>().Where(item).ExecuteAffrows();

                            // Refresh Setting
                            InitCacheList.InitSetting();

                            // The settings refresh above runs even when no row was deleted.
                            Entity.SystemSetting.SystemCloudSettings cloudSettings = MySqlORM.DB.Select<Entity.SystemSetting.SystemCloudSettings>().First();

                            // Requiring entityToDelete stops a missing id from queueing a delete,
                            // whatever the sync setting.
                            if (cloudSettings != null && cloudSettings.CloudSyncEnabled && entityToDelete != null)
                            {
                                await _syncService.QueueForSync(entityToDelete, SyncOperation.Delete);
                            }

                            // The response body is the affected-row count, not the deleted order
                            // type.
                            string json = SerializeData(myEntity);

                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(json, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Parse, delete and refresh failures all return 400 with the exception
                    // message.
                    myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.DELETE.ToString());
        }
    }
}
