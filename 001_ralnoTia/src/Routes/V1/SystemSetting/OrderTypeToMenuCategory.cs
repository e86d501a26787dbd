/*
 * Registers the HTTP handlers that read and write the rows linking order types to menu categories,
 * all wired up in the constructor under the path from GetRoutePath. Reads query MySqlORM.DB
 * directly. Writes upsert or delete rows, and when the first SystemCloudSettings row has
 * CloudSyncEnabled set they pass each changed row to the shared sync service as a Create, Update
 * or Delete. They then call InitCacheList.InitSetting. Rows are read before they are deleted so
 * that the sync queue still receives their full data, and any exception produces a 400 whose body
 * is the exception message.
 */
using FreeSql.DatabaseModel;
using FreeSql;
using Newtonsoft.Json;
using SimpleHTTP.Common;
using SimpleHTTP;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Common;
using ralnoTia.Models;
using ralnoTia.Sync.Repositories;
using ralnoTia.Sync.Clients;
using ralnoTia.Sync.Services;
using ralnoTia.Entity.Sync;
using Newtonsoft.Json.Linq;

namespace ralnoTia.Routes.V1.SystemSetting
{
    public class OrderTypeToMenuCategory : BaseRoute
    {
        /// <summary>
        /// Base path for the handlers: GET and POST use it as is, while GET by id, PUT and DELETE
        /// append "/{id}".
        /// </summary>
        private string route;
        /// <summary>
        /// All write handlers of this instance share this service to queue changed rows for cloud
        /// sync.
        /// </summary>
        private readonly SystemOrderTypeToMenuCategorySyncService _syncService;

        public OrderTypeToMenuCategory()
        {
            route = GetRoutePath(this);
            
            // Initialize sync services
            var syncRepository = new SyncRepository();
            var cloudClient = new SystemEntityCloudClient<SystemOrderTypeToMenuCategory>(null, null);
            // The service is built once per route object, so every request handled here queues
            // through the same service and repository.
            _syncService = new SystemOrderTypeToMenuCategorySyncService(syncRepository, cloudClient);

            #region GET
            // Returns every mapping row across all order types, unfiltered and in no particular
            // order, as gzipped JSON.
            Route.Add(route, (HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data) =>
            {
                try
                {
                    var myEntity = MySqlORM.DB.Select<SystemOrderTypeToMenuCategory>()
                        .ToList();

                    string json = SerializeData(myEntity);
                    myResponse.WithContentType("application/json")
                             .WithCORS()
                             .WithCode(HttpStatusCode.OK);

                    GZipResponse(json, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    // Every handler fails the same way: status 400, with the raw exception message
                    // as the body.
                    myResponse.WithContentType("application/json")
                             .WithCORS()
                             .WithCode(HttpStatusCode.BadRequest);

                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());

            // Here {id} is matched against OrderTypeId rather than the row Id, so the result is a
            // list of all categories mapped to that order type, empty when there are none. A
            // non-numeric id makes int.Parse throw, and the catch answers 400.
            Route.Add(route + "/{id}", (HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data) =>
            {
                try
                {
                    var myEntity = MySqlORM.DB.Select<SystemOrderTypeToMenuCategory>()
                        .Where(ul => ul.OrderTypeId == int.Parse(data["id"]))
                        .ToList();

                    string json = SerializeData(myEntity);
                    myResponse.WithCORS()
                             .WithCode(HttpStatusCode.OK);

                    GZipResponse(json, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json")
                             .WithCORS()
                             .WithCode(HttpStatusCode.BadRequest);

                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());
            #endregion

            #region POST
            // Replaces the whole category set of one order type. The body names the order type and
            // its category rows, each row is upserted, and any row stored for that order type that
            // is not among the upserted ids is deleted.
            Route.Add(route, async (HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (var reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            string stringJSON = reader.ReadToEnd();
                            var items = JsonConvert.DeserializeObject<OrderTypeToMenuCategoryModel>(stringJSON);

                            // Snapshot of the ids stored for this order type before any upsert
                            // runs; the later diff compares against it.
                            List<uint> eCategory = MySqlORM.DB.Select<SystemOrderTypeToMenuCategory>().Where(m => m.OrderTypeId == items.OrderTypeId).ToList(e => e.Id);
                            List<SystemOrderTypeToMenuCategory> myEntities = new List<SystemOrderTypeToMenuCategory>();
                            List<uint> ids = new List<uint>();
                            
                            // Check if sync is enabled
                            var cloudSettings = MySqlORM.DB.Select<SystemCloudSettings>().First();
                            
                            // If Category is null, the loop throws and the request fails with 400.
                            // An empty list upserts nothing and therefore deletes every existing
                            // mapping of the order type. The sync flag read just above applies to
                            // the whole request.
                            foreach (var item in items.Category)
                            {
                                // Upserts by primary key: an item with a stored Id updates that
                                // row, and any other item is inserted. The sync entry is queued as
                                // Create in both cases, and the returned Id feeds the diff below.
                                var myEntity = MySqlORM.DB.GetGuidRepository<SystemOrderTypeToMenuCategory>().InsertOrUpdate(item);
                                myEntities.Add(myEntity);
                                ids.Add(myEntity.Id);
                                
                                // Queue for sync if enabled
                                if (cloudSettings != null && cloudSettings.CloudSyncEnabled)
                                {
                                    await _syncService.QueueForSync(myEntity, SyncOperation.Create);
                                }
                            }

                            // Stored ids minus upserted ids. For example, stored {3, 5, 8} and
                            // upserted {5, 8, 12} leaves {3} to delete.
                            List<uint> result = eCategory.Except(ids).ToList();
                            // The removed rows are loaded before the delete because they cannot be
                            // read afterwards, and the Delete sync entries need their full data.
                            var removedEntities = MySqlORM.DB.Select<SystemOrderTypeToMenuCategory>().Where(e => result.Contains(e.Id)).ToList();
                            // Removes the stale rows by primary key.
                            MySqlORM.DB.Delete<SystemOrderTypeToMenuCategory>(result).ExecuteAffrows();

                            // Queue removed mappings for sync if enabled
                            if (cloudSettings != null && cloudSettings.CloudSyncEnabled)
                            {
                                foreach (var removed in removedEntities)
                                {
                                    await _syncService.QueueForSync(removed, SyncOperation.Delete);
                                }
                            }

                            // The response holds only the upserted rows, not the deleted ones.
                            // InitSetting runs only after all writes and sync queueing succeed, so
                            // any exception before this point skips it.
                            string json = SerializeData(myEntities);
                            InitCacheList.InitSetting();
                            myResponse.WithContentType("application/json")
                                     .WithCORS()
                                     .WithCode(HttpStatusCode.OK);

                            GZipResponse(json, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json")
                             .WithCORS()
                             .WithCode(HttpStatusCode.BadRequest);

                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.POST.ToString());
            #endregion

            #region PUT
            // The route id is not read. The Id in the JSON body picks the row, and InsertOrUpdate
            // inserts a new row when no row has that Id.
            Route.Add(route + "/{id}", async (HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (var reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            string stringJSON = reader.ReadToEnd();
                            var items = JsonConvert.DeserializeObject<SystemOrderTypeToMenuCategory>(stringJSON);
                            
                            // Preserve CloudId if it exists in the database but not in the request
                            var existingEntity = MySqlORM.DB.Select<SystemOrderTypeToMenuCategory>()
                                .Where(e => e.Id == items.Id)
                                .First();
                            
                            // Without this copy, the upsert would overwrite the stored CloudId
                            // with the request's null. A CloudId sent in the request still takes
                            // precedence.
                            if (existingEntity != null && existingEntity.CloudId != null && items.CloudId == null)
                            {
                                items.CloudId = existingEntity.CloudId;
                            }
                            
                            var myEntity = MySqlORM.DB.GetGuidRepository<SystemOrderTypeToMenuCategory>().InsertOrUpdate(items);

                            // Check if sync is enabled and queue for sync
                            var cloudSettings = MySqlORM.DB.Select<SystemCloudSettings>().First();
                            if (cloudSettings != null && cloudSettings.CloudSyncEnabled)
                            {
                                // Queued as Update even when the upsert inserted a new row.
                                await _syncService.QueueForSync(myEntity, SyncOperation.Update);
                            }

                            string json = SerializeData(myEntity);
                            InitCacheList.InitSetting();
                            myResponse.WithContentType("application/json")
                                   .WithCORS()
                                   .WithCode(HttpStatusCode.OK);

                            GZipResponse(json, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json")
                             .WithCORS()
                             .WithCode(HttpStatusCode.BadRequest);

                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            }, HttpMethods.Method.PUT.ToString());
            #endregion

            #region DELETE
            // Deletes one mapping by its row Id, unlike GET /{id}, which matches on OrderTypeId.
            Route.Add(route + "/{id}", async (HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (var reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            var item = new SystemOrderTypeToMenuCategory();
                            // uint.Parse throws for a negative or non-numeric id, and the catch
                            // turns that into a 400.
                            item.Id = uint.Parse(data["id"]);
                            
                            // Get the entity before deleting
                            var entityToDelete = MySqlORM.DB.Select<SystemOrderTypeToMenuCategory>()
                                .Where(e => e.Id == item.Id)
                                .First();
                            
                            // Where(item) filters on the primary key of item, which is the parsed
                            // Id. The result is the affected row count, and that count becomes the
                            // response body, 0 when nothing matched.
                            var myEntity = MySqlORM.DB.Delete<SystemOrderTypeToMenuCategory>()
                                .Where(item)
                                .ExecuteAffrows();
                            
                            // Check if sync is enabled and queue for sync
                            var cloudSettings = MySqlORM.DB.Select<SystemCloudSettings>().First();
                            // When the id did not exist, the pre-delete read returned null, so
                            // nothing is queued.
                            if (cloudSettings != null && cloudSettings.CloudSyncEnabled && entityToDelete != null)
                            {
                                await _syncService.QueueForSync(entityToDelete, SyncOperation.Delete);
                            }
                            
                            string json = SerializeData(myEntity);
                            // The cache refresh runs even when no row was deleted.
                            InitCacheList.InitSetting();
                            myResponse.WithContentType("application/json")
                                   .WithCORS()
                                   .WithCode(HttpStatusCode.OK);

                            GZipResponse(json, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json")
                             .WithCORS()
                             .WithCode(HttpStatusCode.BadRequest);

                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            }, HttpMethods.Method.DELETE.ToString());
            #endregion
        }
    }
}
