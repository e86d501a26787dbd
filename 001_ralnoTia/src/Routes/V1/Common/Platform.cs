/*
 * Provides list, get, create, update and delete endpoints over the PlatformLists table through
 * MySqlORM. Create, update and delete write locally first. They then queue the affected row with
 * PlatformListsSyncService, but only when the first SystemCloudSettings row exists and has
 * CloudSyncEnabled set. One sync service is built in the constructor and shared by every handler
 * on this instance. Because queueing is awaited after the local write, a queueing failure returns
 * 400 even though the database change has already been made.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using SimpleHttp;
using uServe.Utils;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Sync;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Sync.Clients;
using ralnoTia.Sync.Repositories;
using ralnoTia.Sync.Services;

namespace ralnoTia.Routes.V1.Common
{
    public class Platform : BaseRoute
    {
        private string route;

        // Add platform lists sync service
        private readonly PlatformListsSyncService _syncService;

        public Platform()
        {
            route = GetRoutePath(this);

            // Initialize platform lists sync service
            var syncRepository = new SyncRepository();
            var uploadClient = new PlatformListsCloudClient(null, null);
            // Built once per Platform instance, so all requests queue through the same service and
            // repository.
            _syncService = new PlatformListsSyncService(syncRepository, uploadClient);
      
            // all
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // Returns every row with no paging or filtering.
                    var listed = MySqlORM.DB.Select<PlatformLists>().ToList();
                    var jsonResultString = SerializeData(listed);

                    myResponse
                                .WithContentType("application/json")
                                .WithCORS()
                                .WithCode(HttpStatusCode.OK);
                    GZipResponse(jsonResultString, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    // Only this handler logs the exception before answering.
                    Logger.Exception(e);
                    myResponse
                                .WithContentType("application/json")
                                .WithCORS()
                                .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, SimpleHTTP.Common.HttpMethods.Method.GET.ToString());

            // By Id
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // The id is parsed as ulong, so a non-numeric id throws and ends in a 400.
                    // Whatever ToOne yields for the id is serialized as is.
                    var jsonResultString = SerializeData(MySqlORM.DB.Select<PlatformLists>().Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne());

                    // Unlike the other handlers, the success path sets no content type.
                    myResponse.WithCORS().WithCode(HttpStatusCode.OK);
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

            //  By POST
            Route.Add(route, async (myRequest, myResponse, data) =>
            {
                try
                {
                    using (System.IO.Stream body = myRequest.InputStream) // here we have data
                    using (System.IO.StreamReader reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                    {
                        var stringJSON = reader.ReadToEnd();
                        var items = JsonConvert.DeserializeObject<PlatformLists>(stringJSON);
                        // InsertOrUpdate means a body carrying an existing Id updates that row
                        // rather than adding one. In both cases the operation is still queued as
                        // Create, and the entity returned here is what gets queued and sent back.
                        var myEntity = MySqlORM.DB.GetGuidRepository<PlatformLists>().InsertOrUpdate(items);

                        // SYNC: Queue for cloud upload if enabled
                        var cloudSettings = MySqlORM.DB.Select<SystemCloudSettings>().First();
                        // With no settings row, First gives null and sync is skipped; the local
                        // insert still stands.
                        if (cloudSettings != null && cloudSettings.CloudSyncEnabled)
                        {
                            // Awaited, so the response waits until the row is queued.
                            await _syncService.QueueForSync(myEntity, SyncOperation.Create);
                        }

                        var jsonResultString = SerializeData(myEntity);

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
            }, SimpleHTTP.Common.HttpMethods.Method.POST.ToString());

            // By PUT
            Route.Add(route + "/{id}", async (myRequest, myResponse, data) =>
            {
                try
                {
                    using (System.IO.Stream body = myRequest.InputStream) // here we have data
                    using (System.IO.StreamReader reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                    {
                        var stringJSON = reader.ReadToEnd();
                        // The row to update is identified by Id inside the body; the {id} in the
                        // URL is not read by this handler.
                        var items = JsonConvert.DeserializeObject<PlatformLists>(stringJSON);

                        // Try to find existing entity to preserve CloudId
                        var existingEntity = MySqlORM.DB.Select<PlatformLists>()
                            .Where(e => e.Id == items.Id)
                            .First();

                        // If existing entity has CloudId, preserve it
                        if (existingEntity != null &&
                            existingEntity.CloudId != null &&
                            items.CloudId == null)
                        {
                            // If the stored row already has a CloudId and the body sends none, the
                            // stored CloudId is kept, so an update does not detach the row from
                            // its cloud copy. A CloudId sent in the body wins over the stored one.
                            items.CloudId = existingEntity.CloudId;
                        }

                        // Update local first
                        var myEntity = MySqlORM.DB.GetGuidRepository<PlatformLists>().InsertOrUpdate(items);

                        // SYNC: Queue for cloud upload if enabled
                        var cloudSettings = MySqlORM.DB.Select<SystemCloudSettings>().First();
                        if (cloudSettings != null && cloudSettings.CloudSyncEnabled)
                        {
                            // Queued as Update, even when InsertOrUpdate ended up inserting
                            // because no row with that Id existed.
                            await _syncService.QueueForSync(myEntity, SyncOperation.Update);
                        }

                        var jsonResultString = SerializeData(myEntity);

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
            }, SimpleHTTP.Common.HttpMethods.Method.PUT.ToString());

            // By DELETE
            Route.Add(route + "/{id}", async (myRequest, myResponse, data) =>
            {
                try
                {
                    using (System.IO.Stream body = myRequest.InputStream) // here we have data
                    using (System.IO.StreamReader reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                    {
                        // Parsed as uint here, while the GET by id parses ulong.
                        var entityId = uint.Parse(data["id"]);

                        // Get entity before deleting (need it for sync)
                        var entityToDelete = MySqlORM.DB.Select<PlatformLists>()
                            .Where(p => p.Id == entityId)
                            .ToOne();

                        // A missing row returns 404 before any delete or sync happens.
                        if (entityToDelete == null)
                        {
                            myResponse
                                .WithContentType("application/json")
                                .WithCORS()
                                .WithCode(HttpStatusCode.NotFound);
                            GZipResponse("Entity not found", myRequest, myResponse);
                            return;
                        }

                        int affectedRows = MySqlORM.DB.Delete<PlatformLists>()
                            .Where(p => p.Id == entityId)
                            .ExecuteAffrows();

                        // SYNC: Queue for cloud upload if enabled
                        var cloudSettings = MySqlORM.DB.Select<SystemCloudSettings>().First();
                        if (cloudSettings != null && cloudSettings.CloudSyncEnabled)
                        {
                            // The row was read before deletion, so the queued item carries full
                            // field values that no longer exist locally.
                            await _syncService.QueueForSync(entityToDelete, SyncOperation.Delete);
                        }

                        // The response body is the deleted row count, for example 1 for a single
                        // match.
                        var jsonResultString = SerializeData(affectedRows);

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
