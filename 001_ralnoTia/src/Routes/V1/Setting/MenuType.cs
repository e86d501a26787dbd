/*
 * Provides list, read, create, update and delete endpoints for the menu-type settings table, all
 * registered in the constructor under one base path. Reads query MySqlORM.DB directly. Writes
 * deserialize the JSON body, save it through a repository and then reload the settings cache, so
 * that later cached lookups see the change. Responses go out through GZipResponse, with status 200
 * on success or 400 plus the exception message on any failure.
 */
using SimpleHTTP.Common;
using SimpleHttp;
using System.Collections.Generic;
using System.IO;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Setting;

namespace ralnoTia.Routes.V1.Setting
{
    /// <summary>
    /// 菜单类型
    /// </summary>
    public class MenuType : BaseRoute
    {
        /// <summary>
        /// Path derived once by GetRoutePath and reused by every Route.Add below, with "/{id}"
        /// appended for the single-row endpoints.
        /// </summary>
        private string route;
        public MenuType()
        {
            // Computed first because every handler registration depends on it.
            route = GetRoutePath(this);
            // GET on the base path: every menu type in one serialized list.
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // No filter is applied, so an empty table yields an empty list with status
                    // 200.
                    List<SettingMenuType> aList = MySqlORM.DB.Select<SettingMenuType>().ToList();
                    string strjson = SerializeData(aList);

                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(strjson, myRequest, myResponse);
                }
                catch (System.Exception ex)
                {
                    // Catches every exception type, so clients cannot tell a parse failure from a
                    // database failure except by the message text.
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());
            // GET on a single row, keyed by the numeric segment that the router places in
            // data["id"].
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // ulong.Parse runs inside the query expression, so malformed ids such as "12x"
                    // throw here and are reported as 400.
                    SettingMenuType aList = MySqlORM.DB.Select<SettingMenuType>().Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();
                    string strjson = SerializeData(aList);
                    myResponse.WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(strjson, myRequest, myResponse);
                }
                catch (System.Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());
            // POST on the base path creates or updates a row from the JSON request body.
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream myOldInputStream = myRequest.InputStream)
                    {
                        // The reader decodes the body with the encoding the request declares,
                        // before the text is handed to Json.NET.
                        using (StreamReader reader = new StreamReader(myOldInputStream, myRequest.ContentEncoding))
                        {
                            var sOutput = reader.ReadToEnd();
                            SettingMenuType myEntity = Newtonsoft.Json.JsonConvert.DeserializeObject<SettingMenuType>(sOutput);
                            // InsertOrUpdate decides between insert and update. Its return value
                            // is what gets serialized, not the object parsed from the request.
                            myEntity = MySqlORM.DB.GetGuidRepository<SettingMenuType>().InsertOrUpdate(myEntity);

                            string strjson = SerializeData(myEntity);
                            // The cache reload follows the save, so a failed reload answers 400
                            // even though the change is already committed.
                            InitCacheList.InitSetting();
                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(strjson, myRequest, myResponse);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.POST.ToString());
            // PUT shares the POST handler's body parsing, save and cache refresh.
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream myOldInputStream = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(myOldInputStream, myRequest.ContentEncoding))
                        {
                            var sOutput = reader.ReadToEnd();
                            SettingMenuType myEntity = Newtonsoft.Json.JsonConvert.DeserializeObject<SettingMenuType>(sOutput);
                            myEntity = MySqlORM.DB.GetGuidRepository<SettingMenuType>().InsertOrUpdate(myEntity);
                            string strjson = SerializeData(myEntity);
                            InitCacheList.InitSetting();
                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(strjson, myRequest, myResponse);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.PUT.ToString());
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream myOldInputStream = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(myOldInputStream, myRequest.ContentEncoding))
                        {
                            // Only the key is set on this entity, and it serves as the delete
                            // condition. Ids above the uint range, for example "5000000000", throw
                            // and are reported as 400.
                            SettingMenuType myIndex = new SettingMenuType { Id = uint.Parse(data["id"]) };
                            // The number of deleted rows is what the client receives: 1 when the
                            // row existed, 0 when it did not.
                            int myEntity = MySqlORM.DB.Delete<SettingMenuType>().Where(myIndex).ExecuteAffrows();

                            string strjson = SerializeData(myEntity);
                            // The cache is reloaded even when nothing was deleted.
                            InitCacheList.InitSetting();
                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(strjson, myRequest, myResponse);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.DELETE.ToString());
        }
    }
}
