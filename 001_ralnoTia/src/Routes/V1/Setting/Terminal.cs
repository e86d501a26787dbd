/*
 * Provides create, read, update and delete over HTTP for terminal records (SettingTerminalLists),
 * following the same pattern as the station routes: a base path from BaseRoute, an {id} variant,
 * and the HTTP method selecting the handler. Terminal ids are int, so {id} goes through int.Parse,
 * and non-numeric text or values above 2147483647 fail into the 400 branch. Writes go through
 * MySqlORM.DB and then call InitCacheList.InitSetting, so cached settings reflect the change
 * before the reply.
 */
using FreeSql;
using Newtonsoft.Json;
using SimpleHttp;
using SimpleHTTP.Common;
using System;
using System.Collections.Generic;
using System.IO;
using ralnoTia.Common;
using ralnoTia.Entity;
using ralnoTia.Entity.Setting;
using System.Net;

namespace ralnoTia.Routes.V1.Setting
{
    public class Terminal : BaseRoute
    {
        /// <summary>
        /// Base path computed once; each registration uses it alone or with "/{id}".
        /// </summary>
        private string route;

        public Terminal()
        {
            route = base.GetRoutePath(this);

            //获取终端数据
            Route.Add(route, delegate (System.Net.HttpListenerRequest myRequest, System.Net.HttpListenerResponse myResponse, Dictionary<string, string> data)
            {
                try
                {
                    // All terminals, unfiltered; an empty table returns an empty list with 200.
                    var result = MySqlORM.DB.Select<SettingTerminalLists>().ToList();
                    string body = SerializeData(result);

                    myResponse.WithContentType("application/json")
                        .WithCORS()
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

            //获取单个终端数据
            Route.Add(route + "/{id}", delegate (System.Net.HttpListenerRequest myRequest, System.Net.HttpListenerResponse myResponse, Dictionary<string, string> data)
            {
                try
                {
                    // ToOne yields at most one terminal; an id with no row gives a null result
                    // rather than an error, so the status is still 200.
                    var result = MySqlORM.DB.Select<SettingTerminalLists>().Where(ul => ul.Id == int.Parse(data["id"])).ToOne();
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

            //新增修改终端
            Route.Add(route, delegate (System.Net.HttpListenerRequest myRequest, System.Net.HttpListenerResponse myResponse, Dictionary<string, string> data)
            {
                try
                {
                    using (Stream body = myRequest.InputStream) // here we have data
                    {
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            var json = reader.ReadToEnd();
                            var Mer = JsonConvert.DeserializeObject<SettingTerminalLists>(json);
                            // InsertOrUpdate chooses insert or update from the primary key in the
                            // body, so one POST endpoint both adds and edits terminals.
                            var res = MySqlORM.DB.GetGuidRepository<SettingTerminalLists>().InsertOrUpdate(Mer);
                            string resultBody = SerializeData(res);
                            // Refreshes cached settings after the write; if this throws, the row
                            // is already saved yet the client gets a 400.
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

            //单个终端修改
            Route.Add(route + "/{id}", delegate (System.Net.HttpListenerRequest myRequest, System.Net.HttpListenerResponse myResponse, Dictionary<string, string> data)
            {
                try
                {
                    using (Stream body = myRequest.InputStream) // here we have data
                    {
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            var json = reader.ReadToEnd();
                            var Mer = JsonConvert.DeserializeObject<SettingTerminalLists>(json);
                            // The route id overwrites any Id in the body, so PUT .../7 with
                            // {"Id":3,...} saves under key 7; an empty body deserializes to null
                            // and makes this line throw into the 400 branch.
                            Mer.Id = int.Parse(data["id"]);
                            var res = MySqlORM.DB.GetGuidRepository<SettingTerminalLists>().InsertOrUpdate(Mer);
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

            //删除单个终端
            Route.Add(route + "/{id}", delegate (System.Net.HttpListenerRequest myRequest, System.Net.HttpListenerResponse myResponse, Dictionary<string, string> data)
            {
                try
                {
                    using (Stream body = myRequest.InputStream) // here we have data
                    {
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            // Only Id is set on this blank entity; Delete().Where(entity) turns it
                            // into a primary-key condition.
                            SettingTerminalLists where = new SettingTerminalLists();
                            where.Id = int.Parse(data["id"]);
                            // Returns the number of rows removed: 1 on success and 0 for an
                            // unknown id, both answered with 200 and that number as the body.
                            var res = MySqlORM.DB.Delete<SettingTerminalLists>().Where(where).ExecuteAffrows();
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
                    // Exceptions from parsing, the database or the cache refresh all end here as a
                    // 400 with the message text.
                    myResponse.WithContentType("application/json")
                        .WithCORS()
                        .WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.DELETE.ToString());
        }
    }
}
