/*
 * Serves per-station option records (SettingStationOptions) over HTTP with the same pattern as the
 * station routes: a base path from BaseRoute, an {id} variant, and the HTTP method choosing the
 * handler. The {id} segment means different things per method. For GET it is a station id and
 * returns that station's options. For DELETE it is the id of one option row. Writes go through
 * MySqlORM.DB and then refresh cached settings via InitCacheList.InitSetting, and any exception
 * becomes a 400 carrying its message.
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
using ralnoTia.Common;
using ralnoTia.Entity;
using ralnoTia.Entity.Setting;
using System.Net;

namespace ralnoTia.Routes.V1.Setting
{
    public class StationOption : BaseRoute
    {
        /// <summary>
        /// Base path shared by the five registrations below.
        /// </summary>
        private string route;

        public StationOption()
        {
            route = base.GetRoutePath(this);

            //获取门店参数数据
            Route.Add(route, delegate (System.Net.HttpListenerRequest myRequest, System.Net.HttpListenerResponse myResponse, Dictionary<string, string> data)
            {
                try
                {
                    // Returns every option row for all stations, unfiltered; an empty table gives
                    // an empty list.
                    var result = MySqlORM.DB.Select<SettingStationOptions>().ToList();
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


            //通过门店获取对应的门店参数
            //门店轮播字段查询会使用
            Route.Add(route + "/{id}", delegate (System.Net.HttpListenerRequest myRequest, System.Net.HttpListenerResponse myResponse, Dictionary<string, string> data)
            {
                try
                {
                    // Filters on StationId, not on the option's own Id: GET .../5 lists every
                    // option belonging to station 5, possibly none.
                    var result = MySqlORM.DB.Select<SettingStationOptions>().Where(ul => ul.StationId == ulong.Parse(data["id"])).ToList();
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

            //门店参数添加
            Route.Add(route, delegate (System.Net.HttpListenerRequest myRequest, System.Net.HttpListenerResponse myResponse, Dictionary<string, string> data)
            {
                try
                {
                    using (Stream body = myRequest.InputStream) // here we have data
                    {
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            var json = reader.ReadToEnd();
                            // The POST body is read as a station object, not an option; only its
                            // OptionList is used, so the client sends the options wrapped in a
                            // station's OptionList and any other station fields are ignored.
                            var Mer = JsonConvert.DeserializeObject<SettingStationLists>(json);
                            // If OptionList comes back null, the foreach below throws and the
                            // request ends as a 400 with nothing saved.
                            var optionList = Mer.OptionList;
                            List<SettingStationOptions> resultOptionList = new List<SettingStationOptions>();
                            // Each option is saved by its own InsertOrUpdate call, in list order;
                            // if the third of five fails, the first two stay written, the cache
                            // refresh is skipped and the client only sees the 400.
                            foreach (var item in optionList)
                            {
                                var res = MySqlORM.DB.GetGuidRepository<SettingStationOptions>().InsertOrUpdate(item);
                                resultOptionList.Add(res);
                            }
                            // The reply lists the saved options in request order; an empty
                            // OptionList saves nothing and returns an empty list with 200.
                            string resultBody = SerializeData(resultOptionList);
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

            //单个门店参数修改
            Route.Add(route + "/{id}", delegate (System.Net.HttpListenerRequest myRequest, System.Net.HttpListenerResponse myResponse, Dictionary<string, string> data)
            {
                try
                {
                    using (Stream body = myRequest.InputStream) // here we have data
                    {
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            var json = reader.ReadToEnd();
                            // Here the body is a single option rather than the POST handler's
                            // station wrapper; InsertOrUpdate uses its key to choose between
                            // insert and update.
                            var Mer = JsonConvert.DeserializeObject<SettingStationOptions>(json);
                            var res = MySqlORM.DB.GetGuidRepository<SettingStationOptions>().InsertOrUpdate(Mer);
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

            //删除单个门店的参数
            Route.Add(route + "/{id}", delegate (System.Net.HttpListenerRequest myRequest, System.Net.HttpListenerResponse myResponse, Dictionary<string, string> data)
            {
                try
                {
                    using (Stream body = myRequest.InputStream) // here we have data
                    {
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            // The key-only entity is the delete condition, matched on the option's
                            // own Id; unlike the GET above, {id} here is not a station id.
                            SettingStationOptions where = new SettingStationOptions(); ;
                            where.Id = uint.Parse(data["id"]);

                            // The affected-row count becomes the body: 0 when no option had that
                            // id, still with status 200.
                            var res = MySqlORM.DB.Delete<SettingStationOptions>().Where(where).ExecuteAffrows();

                            string resultBody = SerializeData(res);
                            // Also runs after deletes, so the cached settings drop the removed
                            // option.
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
