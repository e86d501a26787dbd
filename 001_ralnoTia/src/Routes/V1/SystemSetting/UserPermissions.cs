/*
 * Serves the user-to-permission grant table over HTTP. The constructor registers a GET for all
 * grants, a GET for one user's grants, POST and PUT handlers that both save the posted grant, and
 * a DELETE addressed by user id and permission id. All access goes through MySqlORM.DB. Unlike the
 * payment settings handlers, none of these refresh a settings cache or queue cloud sync. Success
 * bodies go through SerializeData and GZipResponse, and any exception is answered with 400 and its
 * message.
 */
using System;
using System.Data;
using Newtonsoft.Json;
using System.IO;
using System.Net;
using MySql.Data.Common;
using System.Linq;
using System.Security.Cryptography;
using SimpleHttp;

namespace ralnoTia.Routes.V1.SystemSetting
{
    public class UserPermissions : BaseRoute
    {
        /// <summary>
        /// Base path from GetRoutePath; the one-segment handlers append /{id}, and the delete
        /// handler appends /{userId}/{permissionId}.
        /// </summary>
        private string route;

        public UserPermissions()
        {
            route = GetRoutePath(this);

            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // Returns every grant for every user, unfiltered.
                    var result = ralnoTia.Common.MySqlORM.DB.Select<Entity.SystemSetting.SystemUserPermissions>().ToList();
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
                    // The client sees the exception message as plain text, sent with status 400.
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, SimpleHTTP.Common.HttpMethods.Method.GET.ToString());

            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Here the route id is a user id, not a row key. The query returns that user's
                    // grants as a list, which is empty when the user has none. The value is parsed
                    // as uint, so non-numeric input throws and ends in 400.
                    var result = ralnoTia.Common.MySqlORM.DB
                            .Select<Entity.SystemSetting.SystemUserPermissions>()
                            .Where(ul => ul.UserId == uint.Parse(data["id"]))
                                .ToList();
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


            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (System.IO.StreamReader reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            string stringJSON = reader.ReadToEnd();
                            // Malformed JSON throws before anything is saved and is answered with
                            // 400.
                            var items = JsonConvert.DeserializeObject<Entity.SystemSetting.SystemUserPermissions>(stringJSON);
                            // The grant returned by InsertOrUpdate is what the client gets back,
                            // so the response reflects the stored values.
                            var myEntity = ralnoTia.Common.MySqlORM.DB.GetGuidRepository<Entity.SystemSetting.SystemUserPermissions>().InsertOrUpdate(items);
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

            /*UPDATE*/
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (System.IO.StreamReader reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            string stringJSON = reader.ReadToEnd();
                            // Same deserialize and InsertOrUpdate steps as the POST handler. The
                            // {id} route value is not read, and the body alone decides which grant
                            // is written.
                            var items = JsonConvert.DeserializeObject<Entity.SystemSetting.SystemUserPermissions>(stringJSON);
                            var myEntity = ralnoTia.Common.MySqlORM.DB.GetGuidRepository<Entity.SystemSetting.SystemUserPermissions>().InsertOrUpdate(items);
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
            /*DELETE*/
            SimpleHttp.Route.Add(route + "/{userId}/{permissionId}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (System.IO.StreamReader reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            // This entity only carries the two parsed route values into the delete
                            // filter below; it is never saved.
                            Entity.SystemSetting.SystemUserPermissions item = new Entity.SystemSetting.SystemUserPermissions();
                            // Both segments are parsed as int. Either one being non-numeric or out
                            // of range throws before the delete and is answered with 400.
                            item.UserId = int.Parse(data["userId"]);
                            item.PermissionId = int.Parse(data["permissionId"]);

                            // The table has no primary key, so the grant is matched on both of its columns.
                            int affectedRows = ralnoTia.Common.MySqlORM.DB.Delete<Entity.SystemSetting.SystemUserPermissions>().Where(g => g.UserId == item.UserId && g.PermissionId == item.PermissionId).ExecuteAffrows();
                            // Serializes the removed-row count: 0 when the user did not hold that
                            // permission, otherwise the number of matching rows removed, since
                            // every row with both values is deleted.
                            string json = SerializeData(affectedRows);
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
