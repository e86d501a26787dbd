/*
 * Exposes create, read, update and delete over HTTP for station records (SettingStationLists). The
 * constructor registers five handlers on a base path from BaseRoute, some of them on the same path
 * plus an {id} segment, and the HTTP method picks which handler runs. Reads query the shared
 * MySqlORM.DB instance. Writes use the same instance and then call InitCacheList.InitSetting
 * before replying. Each handler does its work, sets headers and status, then hands the body string
 * to GZipResponse; any exception becomes a 400 whose body is the exception message.
 */
using FreeSql;
using Newtonsoft.Json;
using SimpleHttp;
using SimpleHTTP.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using ralnoTia.Common;
using ralnoTia.Entity;
using ralnoTia.Entity.Setting;
using System.Net;

namespace ralnoTia.Routes.V1.Setting
{
    public class Station : BaseRoute
    {
        /// <summary>
        /// Base path for this resource, computed once; each Route.Add below registers either it
        /// alone or it plus "/{id}".
        /// </summary>
        private string route;

        public Station()
        {
            // Must be assigned before the Route.Add calls because every registration builds on it;
            // the same path is registered more than once, and the trailing method name (GET, POST,
            // PUT, DELETE) decides which delegate handles a request.
            route = base.GetRoutePath(this);

            //获取门店数据
            Route.Add(route, delegate (System.Net.HttpListenerRequest myRequest, System.Net.HttpListenerResponse myResponse, Dictionary<string, string> data)
            {
                try
                {
                    // IncludeMany also loads each station's StationListsToMenuCategory collection,
                    // so the returned data carries the linked menu categories; an empty table
                    // yields an empty list, still answered with 200.
                    var result = MySqlORM.DB.Select<SettingStationLists>().IncludeMany(f => f.StationListsToMenuCategory).ToList();
                    string body = SerializeData(result);

                    // Headers and status are set before GZipResponse writes the body, because an
                    // HttpListenerResponse cannot change them once output has started.
                    myResponse.WithContentType("application/json")
                        .WithCORS()
                        .WithCode(System.Net.HttpStatusCode.OK);

                    GZipResponse(body, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    // Database errors, bad route values and serialization failures all land here
                    // and are reported as 400 with the bare exception message as the body.
                    myResponse.WithContentType("application/json")
                        .WithCORS()
                        .WithCode(System.Net.HttpStatusCode.BadRequest);

                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());

            //获取单个门店数据
            Route.Add(route + "/{id}", delegate (System.Net.HttpListenerRequest myRequest, System.Net.HttpListenerResponse myResponse, Dictionary<string, string> data)
            {
                try
                {
                    // The {id} segment arrives in data["id"]; ulong.Parse throws on text such as
                    // "abc" or "-1", which the catch turns into a 400. ToOne returns at most one
                    // row, and an id with no row gives a null result rather than an error.
                    var result = MySqlORM.DB.Select<SettingStationLists>().Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();
                    string body = SerializeData(result);
                    myResponse.WithCORS()
                        .WithCode(System.Net.HttpStatusCode.OK);
                    GZipResponse(body, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json")
                        .WithCORS()
                        .WithCode(System.Net.HttpStatusCode.BadRequest);

                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());

            //新增修改门店
            Route.Add(route, delegate (System.Net.HttpListenerRequest myRequest, System.Net.HttpListenerResponse myResponse, Dictionary<string, string> data)
            {
                try
                {
                    // The whole request body is read as text with the charset the client declared
                    // in ContentEncoding, and the stream is disposed together with its reader when
                    // the block ends.
                    using (Stream body = myRequest.InputStream) // here we have data
                    {
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            var json = reader.ReadToEnd();
                            var Mer = JsonConvert.DeserializeObject<SettingStationLists>(json);
                            // InsertOrUpdate chooses insert or update from the entity's primary
                            // key, so this single POST both creates new stations and edits
                            // existing ones; the entity it returns is what gets serialized back.
                            var res = MySqlORM.DB.GetGuidRepository<SettingStationLists>().InsertOrUpdate(Mer);
                            string resultBody = SerializeData(res);
                            // Runs after the database write and before the reply, so later reads
                            // of cached settings see the change; if it throws, the client receives
                            // a 400 even though the row is already saved.
                            InitCacheList.InitSetting();

                            myResponse.WithContentType("application/json")
                              .WithCORS()
                              .WithCode(System.Net.HttpStatusCode.OK);
                            GZipResponse(resultBody, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json")
                        .WithCORS()
                        .WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.POST.ToString());

            //单个门店修改
            Route.Add(route + "/{id}", delegate (System.Net.HttpListenerRequest myRequest, System.Net.HttpListenerResponse myResponse, Dictionary<string, string> data)
            {
                try
                {
                    using (Stream body = myRequest.InputStream) // here we have data
                    {
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            var json = reader.ReadToEnd();
                            var Mer = JsonConvert.DeserializeObject<SettingStationLists>(json);
                            var res = MySqlORM.DB.GetGuidRepository<SettingStationLists>().InsertOrUpdate(Mer);
                            string resultBody = SerializeData(res);
                            InitCacheList.InitSetting();

                            myResponse.WithContentType("application/json")
                             .WithCORS()
                             .WithCode(System.Net.HttpStatusCode.OK);
                            GZipResponse(resultBody, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json")
                        .WithCORS()
                        .WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.PUT.ToString());

            //删除单个门店
            Route.Add(route + "/{id}", delegate (System.Net.HttpListenerRequest myRequest, System.Net.HttpListenerResponse myResponse, Dictionary<string, string> data)
            {
                try
                {
                    using (Stream body = myRequest.InputStream) // here we have data
                    {
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            // A blank entity carrying only the key acts as the delete condition;
                            // Delete().Where(entity) matches rows on that entity's primary key.
                            SettingStationLists where = new SettingStationLists();
                            where.Id = uint.Parse(data["id"]);
                            // ExecuteAffrows returns how many rows were removed, and that count
                            // becomes the body: 1 for a deleted station, 0 when the id does not
                            // exist, both with status 200.
                            var res = MySqlORM.DB.Delete<SettingStationLists>().Where(where).ExecuteAffrows();
                            string resultBody = SerializeData(res);
                            InitCacheList.InitSetting();

                            myResponse.WithContentType("application/json")
                              .WithCORS()
                              .WithCode(System.Net.HttpStatusCode.OK);
                            GZipResponse(resultBody, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json")
                        .WithCORS()
                        .WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.DELETE.ToString());
        }
    }
}
