/*
 * Exposes table routes over HTTP. GET on the base path returns every table with its orders whose
 * Status is 1 or 3, and GET /{id} returns one such table. POST updates an existing table row from
 * the body and returns the affected row count. PUT /{id} inserts or updates through the repository
 * and returns the entity. DELETE /{id} removes the table by key and returns the deleted count. Any
 * exception becomes a 400 reply with the exception message.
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
using ralnoTia.Entity.Tables;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.User;

namespace ralnoTia.Routes.V1.Table
{
    public class ZoneTable : BaseRoute
    {
        /// <summary>
        /// Base path from GetRoutePath, shared by the base and /{id} registrations below.
        /// </summary>
        private string route;

        public ZoneTable()
        {
            route = GetRoutePath(this);
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // The status filter applies only to the included OrderList. Tables with no
                    // order in status 1 or 3 are still returned, just without those orders.
                    List<ZoneTables> orderLists = MySqlORM.DB.Select<ZoneTables>().IncludeMany(t => t.OrderList, then => then.Where(list => list.Status == 1 || list.Status == 3)).ToList();
                    var resultData = SerializeData(orderLists);
                    myResponse.WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.OK);
                    GZipResponse(resultData, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    // Every catch replies 400 with JSON content type, CORS, and the raw exception
                    // message as the body.
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS()
                                  .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, SimpleHTTP.Common.HttpMethods.Method.GET.ToString());

            // GET /{id} reads a single table, unlike the base GET, which returns a list.
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // The id is parsed inside the query expression, so a non-numeric id throws and
                    // yields 400. ToOne takes the first matching table, and the same order filter
                    // as the base GET applies.
                    ZoneTables orderLists = MySqlORM.DB.Select<ZoneTables>().Where(ul => ul.Id == ulong.Parse(data["id"])).IncludeMany(t => t.OrderList, then => then.Where(list => list.Status == 1 || list.Status == 3)).ToOne();

                    var resultData = SerializeData(orderLists);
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

            // POST on the base path takes no id, so the key must be inside the body.
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var bodyStream = myRequest.InputStream)
                    {
                        using (StreamReader input = new StreamReader(bodyStream, myRequest.ContentEncoding))
                        {
                            string bodyStr = input.ReadToEnd();
                            // Unlike PUT, this path uses SetSource, which updates the row whose
                            // key matches the body and does not insert. A body whose id matches no
                            // table returns 0 with status 200.
                            ZoneTables zoneTable = JsonConvert.DeserializeObject<ZoneTables>(bodyStr);

                            // SetSource writes the body's column values onto that row, so fields
                            // missing from the body are written as their default values.
                            int zoneTables = MySqlORM.DB.Update<ZoneTables>().SetSource(zoneTable).ExecuteAffrows();

                            var resultData = SerializeData(zoneTables);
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
                            // The {id} in the path is not read. The body's key decides whether
                            // InsertOrUpdate inserts a new table or updates the one with that key.
                            ZoneTables zoneTable = JsonConvert.DeserializeObject<ZoneTables>(bodyStr);
                            ZoneTables zoneTable2 = MySqlORM.DB.GetGuidRepository<ZoneTables>().InsertOrUpdate(zoneTable);

                            // The reply is the entity returned by InsertOrUpdate, not a row count
                            // as in POST.
                            var resultData = SerializeData(zoneTable2);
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
                            ZoneTables tableZone = new ZoneTables();
                            // Only Id is set, so Where(tableZone) deletes by primary key. A
                            // negative or non-numeric id fails uint.Parse and returns 400.
                            tableZone.Id = uint.Parse(data["id"]);
                            // deleteCount is 0 when no table has that id, and the status is still
                            // 200.
                            int deleteCount = MySqlORM.DB.Delete<ZoneTables>().Where(tableZone).ExecuteAffrows();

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
