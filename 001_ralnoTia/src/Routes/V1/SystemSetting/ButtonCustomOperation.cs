/*
 * Serves HTTP create, read, update and delete handlers for button custom operation records, stored
 * through MySqlORM and registered under one route path taken from the class. GET returns every row
 * or one row by id, POST saves a JSON array, PUT saves one JSON object and DELETE removes a row by
 * id. After each write, the handler reads the first cloud settings row and, if cloud sync is
 * enabled, queues the affected entity with the shared sync service as a Create, Update or Delete.
 * On success each handler replies with status 200, CORS headers and a body written through
 * GZipResponse. On any exception it replies with 400 and the exception message as the body.
 */
using CallerID;
using Flurl.Http;
using FreeSql.Extensions.JsonMap;
using Newtonsoft.Json;
using SimpleHTTP.Common;
using System;
using System.IO;
using System.Net;
using SimpleHttp;
using System.Collections.Generic;
using ralnoTia.Entity;
using System.Linq;
using QRCoder;
using Cuture.Http;
using ralnoTia.Common;
using WeightScale;
using System.Web;
using Newtonsoft.Json.Linq;

using System.Security.Principal;
using ralnoTia.Sync.Interfaces;
using ralnoTia.Sync.Services;
using ralnoTia.Sync.Repositories;
using ralnoTia.Sync.Clients;
using ralnoTia.Sync.Models;
namespace ralnoTia.Routes.V1.SystemSetting
{
    public class ButtonCustomOperation : BaseRoute
    {
        /// <summary>
        /// Base path for all five handlers; the single-record handlers append "/{id}" to it.
        /// </summary>
        private string route;
        private readonly SystemButtonCustomOperationSyncService _syncService;
        public ButtonCustomOperation()
        {
            route = GetRoutePath(this);
            // The sync service is built once per route object, so every write handler registered
            // below queues through the same instance.
            var syncRepo = new SyncRepository();
            var syncClient = new SystemEntityCloudClient<ralnoTia.Entity.SystemSetting.SystemButtonCustomOperationLists>(null, null);
            _syncService = new SystemButtonCustomOperationSyncService(syncRepo, syncClient);
            // Loads the whole table into memory with no filter or paging before serializing it.
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    List<ralnoTia.Entity.SystemSetting.SystemButtonCustomOperationLists> myEntity = MySqlORM.DB.Select<ralnoTia.Entity.SystemSetting.SystemButtonCustomOperationLists>().ToList();
                    string json = SerializeData(myEntity);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(json, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());

            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // A non-numeric or negative id makes ulong.Parse throw, which the catch below
                    // turns into a 400.
                    ralnoTia.Entity.SystemSetting.SystemButtonCustomOperationLists myEntity = MySqlORM.DB.Select<ralnoTia.Entity.SystemSetting.SystemButtonCustomOperationLists>().Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();
                    string json = SerializeData(myEntity);
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(json, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());

            // Expects a JSON array; a body that deserializes to null makes the foreach throw and
            // the request ends in 400.
            Route.Add(route,
            async (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                        {

                            string stringJSON = reader.ReadToEnd();
                            List<ralnoTia.Entity.SystemSetting.SystemButtonCustomOperationLists> items = JsonConvert.DeserializeObject<List<ralnoTia.Entity.SystemSetting.SystemButtonCustomOperationLists>>(stringJSON);
                            List<ralnoTia.Entity.SystemSetting.SystemButtonCustomOperationLists> MyList = new List<ralnoTia.Entity.SystemSetting.SystemButtonCustomOperationLists>();
                            foreach (var item in items)
                            {
                                // Each item is saved on its own, so if a later item fails, the
                                // earlier ones stay saved even though the caller gets a 400.
                                ralnoTia.Entity.SystemSetting.SystemButtonCustomOperationLists myEntity = MySqlORM.DB.GetGuidRepository<ralnoTia.Entity.SystemSetting.SystemButtonCustomOperationLists>().InsertOrUpdate(item);
                                MyList.Add(myEntity);

                                // Queue for cloud sync
                                var cloudSettings = MySqlORM.DB.Select<ralnoTia.Entity.SystemSetting.SystemCloudSettings>().First();
                                // The settings row is read again for every item; if no settings
                                // row exists, nothing is queued.
                                if (cloudSettings != null && cloudSettings.CloudSyncEnabled)
                                {
                                    // The operation is Create even when InsertOrUpdate changed an
                                    // existing row. The await completes before the response is
                                    // written, so an exception here yields a 400 although the row
                                    // is already saved.
                                    await _syncService.QueueForSync(myEntity, ralnoTia.Entity.Sync.SyncOperation.Create);
                                }

                            }
                            string json = SerializeData(MyList);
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

            // The record to change is taken from the Id inside the body; the {id} path value is
            // not read by this handler.
            Route.Add(route + "/{id}", async (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            string stringJSON = reader.ReadToEnd();
                            // A body that deserializes to null makes the items.Id lookup below
                            // throw, which ends in 400.
                            ralnoTia.Entity.SystemSetting.SystemButtonCustomOperationLists items = JsonConvert.DeserializeObject<ralnoTia.Entity.SystemSetting.SystemButtonCustomOperationLists>(stringJSON);
                            // Get existing entity to preserve CloudId during updates
                            var existingEntity = MySqlORM.DB.Select<ralnoTia.Entity.SystemSetting.SystemButtonCustomOperationLists>()
                                .Where(e => e.Id == items.Id).First();
                            // Keeps the stored cloud link when the client omits it. For example, a
                            // stored row with CloudId "c1" and a body without CloudId is saved
                            // with "c1", so the update does not detach the row from its cloud
                            // copy.
                            if (existingEntity != null && existingEntity.CloudId != null && items.CloudId == null)
                            {
                                items.CloudId = existingEntity.CloudId;
                            }
                            ralnoTia.Entity.SystemSetting.SystemButtonCustomOperationLists myEntity = MySqlORM.DB.GetGuidRepository<ralnoTia.Entity.SystemSetting.SystemButtonCustomOperationLists>().InsertOrUpdate(items);

                            // Queue for cloud sync
                            var cloudSettings = MySqlORM.DB.Select<ralnoTia.Entity.SystemSetting.SystemCloudSettings>().First();
                            if (cloudSettings != null && cloudSettings.CloudSyncEnabled)
                            {
                                // Queues the saved entity, including any CloudId copied above,
                                // with the Update operation.
                                await _syncService.QueueForSync(myEntity, ralnoTia.Entity.Sync.SyncOperation.Update);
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
            }, HttpMethods.Method.PUT.ToString());

            // The request body is opened but never read; only the {id} path value selects the row.
            Route.Add(route + "/{id}", async (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (new StreamReader(body, myRequest.ContentEncoding))
                        {
                            ralnoTia.Entity.SystemSetting.SystemButtonCustomOperationLists items = new ralnoTia.Entity.SystemSetting.SystemButtonCustomOperationLists();
                            // uint.Parse throws on values above uint.MaxValue or that are not
                            // numeric, and the catch turns that into a 400.
                            items.Id = uint.Parse(data["id"]);
                            // Get entity before deletion to preserve CloudId for cloud sync
                            var entityToDelete = MySqlORM.DB.Select<ralnoTia.Entity.SystemSetting.SystemButtonCustomOperationLists>()
                                .Where(e => e.Id == items.Id).First();
                            // Where(items) matches on the entity's key taken from the object built
                            // above, and the result is the number of rows removed, 0 when no row
                            // had that id.
                            int myEntity = MySqlORM.DB.Delete<ralnoTia.Entity.SystemSetting.SystemButtonCustomOperationLists>().Where(items).ExecuteAffrows();

                            // Queue for cloud sync
                            var cloudSettings = MySqlORM.DB.Select<ralnoTia.Entity.SystemSetting.SystemCloudSettings>().First();
                            // The row was fetched before the delete because it no longer exists
                            // afterwards; when no row matched, nothing is queued.
                            if (cloudSettings != null && cloudSettings.CloudSyncEnabled && entityToDelete != null)
                            {
                                await _syncService.QueueForSync(entityToDelete, ralnoTia.Entity.Sync.SyncOperation.Delete);
                            }
                            
                            // The response body is the serialized affected-row count, not the
                            // deleted entity.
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
                    // The message is sent as-is under an application/json content type, so clients
                    // receive plain text in a JSON-labelled 400 response.
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.DELETE.ToString());
        }
    }
}
