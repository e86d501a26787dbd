/*
 * Exposes create, read, update and delete routes for zones over HTTP. GET on the base path returns
 * all zones with their tables loaded. GET /{id} returns zones without tables, filtered by id
 * unless the id is 0. POST and PUT both deserialize a zone from the body, insert or update it
 * through the repository and return the stored entity. DELETE /{id} removes the zone with that key
 * and returns how many rows went. Every handler turns any exception into a 400 reply carrying the
 * exception message.
 */
using System;
using System.Collections.Generic;
using System.Net;
using uServe.Utils;
using ralnoTia.Common;
using ralnoTia.GlobalCache;
using ralnoTia.Models;
using ralnoTia.ThirdPartyPayments;
using FreeSql;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using FreeScheduler;
using System.Security.Policy;
using QRCoder;
using ralnoTia.Entity.Tables;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.User;

namespace ralnoTia.Routes.V1.Table
{
    public class Zone : BaseRoute
    {
        /// <summary>
        /// Base path from GetRoutePath. The handlers below register under it and under it plus
        /// /{id}.
        /// </summary>
        private string route;

        public Zone()
        {
            route = GetRoutePath(this);
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // IncludeMany loads each zone's ZoneTableLists collection, so the reply nests
                    // the tables inside their zone.
                    List<Zones> zones = MySqlORM.DB.Select<Zones>()
                        .IncludeMany(m => m.ZoneTableLists).ToList();

                    var resultData = SerializeData(zones);
                    myResponse.WithContentType("application/json")
                .WithCORS()
                .WithCode(HttpStatusCode.OK);
                    GZipResponse(resultData, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS()
                                  .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, SimpleHTTP.Common.HttpMethods.Method.GET.ToString());

            // This route parses the id as ulong, while DELETE below parses uint. Ids above the
            // uint range therefore pass here but fail there with 400.
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // ulong.Parse throws on a negative, empty or non-numeric id, and the catch
                    // turns that into 400.
                    ulong zoneId = ulong.Parse(data["id"]);
                    List<Zones> zones = null;
                    // Id 0 means all zones. /0 returns every zone, while /5 returns a one-item
                    // list, or an empty list when zone 5 does not exist.
                    if (zoneId == 0)
                    {
                        // This query has no IncludeMany, so zones come back without their table
                        // lists, unlike the base GET.
                        zones = MySqlORM.DB.Select<Zones>().ToList();
                    }
                    else { zones = MySqlORM.DB.Select<Zones>().Where(ul => ul.Id == zoneId).ToList(); }

                    var resultData = SerializeData(zones);
                    myResponse.WithCORS()
                .WithCode(HttpStatusCode.OK);
                    GZipResponse(resultData, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS()
                                  .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, SimpleHTTP.Common.HttpMethods.Method.GET.ToString());

            // POST on the base path and PUT on /{id} share this body-to-repository flow. The reply
            // is the entity that InsertOrUpdate returned.
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var bodyStream = myRequest.InputStream)
                    {
                        using (StreamReader input = new StreamReader(bodyStream, myRequest.ContentEncoding))
                        {
                            string bodyStr = input.ReadToEnd();
                            // The zone's key in the body decides whether InsertOrUpdate updates an
                            // existing row or inserts a new one.
                            Zones zone = JsonConvert.DeserializeObject<Zones>(bodyStr);
                            Zones zone2 = MySqlORM.DB.GetGuidRepository<Zones>().InsertOrUpdate(zone);

                            var resultData = SerializeData(zone2);
                            myResponse.WithContentType("application/json")
                .WithCORS()
                .WithCode(HttpStatusCode.OK);
                            GZipResponse(resultData, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Every catch builds the same 400 reply: JSON content type, CORS, and the raw
                    // exception message as the body.
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS()
                                  .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, SimpleHTTP.Common.HttpMethods.Method.POST.ToString());

            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var bodyStream = myRequest.InputStream)
                    {
                        using (StreamReader input = new StreamReader(bodyStream, myRequest.ContentEncoding))
                        {
                            string bodyStr = input.ReadToEnd();
                            // The {id} in the path is not read. Only the key inside the body picks
                            // the row, so this handler behaves exactly like the POST above.
                            Zones zone = JsonConvert.DeserializeObject<Zones>(bodyStr);
                            Zones zone2 = MySqlORM.DB.GetGuidRepository<Zones>().InsertOrUpdate(zone);

                            var resultData = SerializeData(zone2);
                            myResponse.WithContentType("application/json")
                .WithCORS()
                .WithCode(HttpStatusCode.OK);
                            GZipResponse(resultData, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS()
                                  .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, SimpleHTTP.Common.HttpMethods.Method.PUT.ToString());

            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var bodyStream = myRequest.InputStream)
                    {
                        using (StreamReader input = new StreamReader(bodyStream, myRequest.ContentEncoding))
                        {
                            Zones tableZone = new Zones();
                            // Only the key is set, so Where(tableZone) matches on the primary key.
                            // uint.Parse rejects negative or non-numeric ids, which ends in 400.
                            tableZone.Id = uint.Parse(data["id"]);
                            int deleteCount = MySqlORM.DB.Delete<Zones>().Where(tableZone).ExecuteAffrows();

                            // The count is 0 when no zone has that id, and the reply is still 200.
                            var resultData = SerializeData(deleteCount);
                            myResponse.WithContentType("application/json")
                .WithCORS()
                .WithCode(HttpStatusCode.OK);
                            GZipResponse(resultData, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS()
                                  .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, SimpleHTTP.Common.HttpMethods.Method.DELETE.ToString());
        }
    }
}
