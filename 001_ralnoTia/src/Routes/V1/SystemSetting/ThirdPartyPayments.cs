/*
 * Serves the third-party payment settings table over HTTP. The constructor registers a GET for all
 * rows, a GET for one row, and POST, PUT and DELETE handlers on one route path, all working
 * through the shared MySqlORM.DB instance. Each write handler reads the cloud settings row. When
 * cloud sync is enabled, it hands the affected record to the sync service built in the
 * constructor, then rebuilds the settings cache with InitCacheList.InitSetting before replying.
 * Success bodies go through SerializeData and GZipResponse, and any exception is answered with 400
 * and the exception message.
 */
using System;
using System.Data;
using Newtonsoft.Json;
using System.IO;
using System.Net;
using System.Collections.Generic;
using MySql.Data.Common;
using System.Linq;
using System.Security.Cryptography;
using SimpleHttp;
using ralnoTia.Entity.Sync;
using ralnoTia.Sync.Services;
using ralnoTia.Sync.Clients;
using ralnoTia.Sync.Repositories;

namespace ralnoTia.Routes.V1.SystemSetting
{
    public class ThirdPartyPayments : BaseRoute
    {
        /// <summary>
        /// Base path from GetRoutePath for this class; the list and create handlers use it bare,
        /// and the other three append /{id}.
        /// </summary>
        private string route;
        /// <summary>
        /// Built once in the constructor and captured by the POST, PUT and DELETE handlers, so
        /// every request queues through this one instance.
        /// </summary>
        private readonly SystemThirdPartyPaymentsSyncService _syncService;

        public ThirdPartyPayments()
        {
            route = GetRoutePath(this);
            
            // Initialize sync service
            var repository = new SyncRepository();
            var cloudClient = new SystemEntityCloudClient<Entity.SystemSetting.SystemThirdPartyPayments>(null, null);
            // The sync service is built from a fresh SyncRepository and a cloud client created
            // with both of its arguments null.
            _syncService = new SystemThirdPartyPaymentsSyncService(repository, cloudClient);

            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // Reads the whole table with no filter or paging.
                    var result = ralnoTia.Common.MySqlORM.DB.Select<Entity.SystemSetting.SystemThirdPartyPayments>().ToList();
                    string json = SerializeData(result);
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
                    // The error body is the raw exception text, not serialized JSON.
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, SimpleHTTP.Common.HttpMethods.Method.GET.ToString());

            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // The id route segment is parsed as ulong, so a non-numeric or negative value
                    // throws and is answered by the catch below with 400.
                    var result = ralnoTia.Common.MySqlORM.DB
                            .Select<Entity.SystemSetting.SystemThirdPartyPayments>()
                            .Where(ul => ul.Id == ulong.Parse(data["id"]))
                            .ToOne();
                    string json = SerializeData(result);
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
            }, SimpleHTTP.Common.HttpMethods.Method.GET.ToString());

            SimpleHttp.Route.Add(route, async (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (System.IO.StreamReader reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            string stringJSON = reader.ReadToEnd();
                            // The body must hold a single record; malformed JSON throws here,
                            // before anything is written, and ends in the 400 branch.
                            var items = JsonConvert.DeserializeObject<Entity.SystemSetting.SystemThirdPartyPayments>(stringJSON);
                            // InsertOrUpdate chooses between insert and update itself, so this
                            // POST is not limited to new rows. The entity it returns is what is
                            // queued and echoed back.
                            var myEntity = ralnoTia.Common.MySqlORM.DB.GetGuidRepository<Entity.SystemSetting.SystemThirdPartyPayments>().InsertOrUpdate(items);
                            
                            // Queue for sync with cloud if enabled
                            var cloudSettings = ralnoTia.Common.MySqlORM.DB.Select<Entity.SystemSetting.SystemCloudSettings>().First();
                            // Sync is queued only when a cloud settings row was found and its
                            // CloudSyncEnabled flag is true; otherwise the change stays local.
                            if (cloudSettings != null && cloudSettings.CloudSyncEnabled)
                            {
                                // Runs after the save, so if queueing throws, the row is already
                                // stored but the client still receives 400.
                                await _syncService.QueueForSync(myEntity, SyncOperation.Create);
                            }

                            // The cache is rebuilt after the save and sync steps, so it reflects
                            // the write before the response goes out.
                            ralnoTia.Common.InitCacheList.InitSetting();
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
            }, SimpleHTTP.Common.HttpMethods.Method.POST.ToString());

            SimpleHttp.Route.Add(route + "/{id}", async (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (System.IO.StreamReader reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            string stringJSON = reader.ReadToEnd();
                            // The row to update is chosen by the Id inside the body; this handler
                            // never reads the {id} route value.
                            var items = JsonConvert.DeserializeObject<Entity.SystemSetting.SystemThirdPartyPayments>(stringJSON);

                            var existingEntity = ralnoTia.Common.MySqlORM.DB.Select<Entity.SystemSetting.SystemThirdPartyPayments>()
                                .Where(e => e.Id == items.Id)
                                .First();

                            // Copies the stored CloudId onto the incoming record, so a body that
                            // omits it does not clear the link to the cloud copy when the row is
                            // overwritten. An incoming CloudId is kept when the stored one is
                            // empty.
                            if (existingEntity != null && !string.IsNullOrEmpty(existingEntity.CloudId))
                            {
                                items.CloudId = existingEntity.CloudId;
                            }


                            var myEntity = ralnoTia.Common.MySqlORM.DB.GetGuidRepository<Entity.SystemSetting.SystemThirdPartyPayments>().InsertOrUpdate(items);
                            
                            // Queue for sync with cloud if enabled
                            var cloudSettings = ralnoTia.Common.MySqlORM.DB.Select<Entity.SystemSetting.SystemCloudSettings>().First();
                            if (cloudSettings != null && cloudSettings.CloudSyncEnabled)
                            {
                                // Same gate as the create handler, but the record is queued as an
                                // Update.
                                await _syncService.QueueForSync(myEntity, SyncOperation.Update);
                            }

                            ralnoTia.Common.InitCacheList.InitSetting();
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
            }, SimpleHTTP.Common.HttpMethods.Method.PUT.ToString());

            SimpleHttp.Route.Add(route + "/{id}", async (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (System.IO.StreamReader reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            // Parsed as uint; a non-numeric segment throws here, before any lookup
                            // or delete, and ends in 400.
                            uint id = uint.Parse(data["id"]);
                            // Loaded before the delete because the sync service needs the full
                            // record, which can no longer be read once the row is gone.
                            var entityToDelete = ralnoTia.Common.MySqlORM.DB.Select<Entity.SystemSetting.SystemThirdPartyPayments>().Where(e => e.Id == id).First();
                            
                            // Queue for sync deletion with cloud if enabled
                            var cloudSettings = ralnoTia.Common.MySqlORM.DB.Select<Entity.SystemSetting.SystemCloudSettings>().First();
                            // Also requires the row to exist, so deleting an unknown id queues
                            // nothing for sync.
                            if (cloudSettings != null && cloudSettings.CloudSyncEnabled && entityToDelete != null)
                            {
                                await _syncService.QueueForSync(entityToDelete, SyncOperation.Delete);
                            }

                            // The affected row count is the response body; an id with no matching
                            // row still answers 200 with 0.
                            int affectedRows = ralnoTia.Common.MySqlORM.DB.Delete<Entity.SystemSetting.SystemThirdPartyPayments>().Where(e => e.Id == id).ExecuteAffrows();
                            string json = SerializeData(affectedRows);
                            // The cache is rebuilt even when nothing was deleted.
                            ralnoTia.Common.InitCacheList.InitSetting();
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
            }, SimpleHTTP.Common.HttpMethods.Method.DELETE.ToString());
        }
    }
}
