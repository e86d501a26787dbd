/*
 * Serves the gratuity-fee settings table as a REST resource. The constructor registers five
 * handlers under one base path: one lists all rows, one reads a single row by id, POST and PUT
 * save a JSON body, and DELETE removes a row by id. Each handler works through MySqlORM.DB, turns
 * the result into a string with SerializeData and sends it through GZipResponse after setting the
 * status and CORS headers. Writes refresh the settings cache with InitCacheList.InitSetting, and
 * any exception becomes a 400 whose body is the exception message.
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
    /// 服务费
    /// </summary>
    public class Gratuity : BaseRoute
    {
        /// <summary>
        /// Base path shared by all five registrations; the single-row routes append "/{id}" to it.
        /// </summary>
        private string route;
        /// <summary>
        /// Routes are registered as a side effect of construction, so they exist only once an
        /// instance of this class has been created.
        /// </summary>
        public Gratuity()
        {
            // Must be assigned before the first Route.Add call, since every registration below
            // builds its path from it.
            route = GetRoutePath(this);
            // The same path string is registered for more than one HTTP method, and the method
            // name passed as the last argument tells the handlers apart.
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // Loads the whole table with no filter or paging, so the response size grows
                    // with the row count.
                    List<SettingGratuityFee> aList = MySqlORM.DB.Select<SettingGratuityFee>().ToList();
                    string strjson = SerializeData(aList);

                    // Status and headers are set before GZipResponse writes the body.
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(strjson, myRequest, myResponse);
                }
                catch (System.Exception ex)
                {
                    // Every failure inside the try block ends here, including database errors and
                    // bad JSON, with status 400 and the exception text as the body.
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // data["id"] holds the "{id}" path segment. A value such as "abc" or "-1"
                    // makes ulong.Parse throw, and the catch turns that into a 400.
                    SettingGratuityFee aList = MySqlORM.DB.Select<SettingGratuityFee>().Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();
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
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream myOldInputStream = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(myOldInputStream, myRequest.ContentEncoding))
                        {
                            var sOutput = reader.ReadToEnd();
                            SettingGratuityFee myEntity = Newtonsoft.Json.JsonConvert.DeserializeObject<SettingGratuityFee>(sOutput);
                            // The entity returned by InsertOrUpdate replaces the deserialized one,
                            // so the response echoes the row as saved rather than the raw request
                            // body.
                            myEntity = MySqlORM.DB.GetGuidRepository<SettingGratuityFee>().InsertOrUpdate(myEntity);

                            string strjson = SerializeData(myEntity);
                            // Runs only after the database write has succeeded. If the refresh
                            // throws, the client receives a 400 even though the row is already
                            // stored.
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
            // PUT on a single-row path runs the same read, save, cache refresh and reply steps as
            // the POST handler above.
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream myOldInputStream = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(myOldInputStream, myRequest.ContentEncoding))
                        {
                            var sOutput = reader.ReadToEnd();
                            SettingGratuityFee myEntity = Newtonsoft.Json.JsonConvert.DeserializeObject<SettingGratuityFee>(sOutput);
                            myEntity = MySqlORM.DB.GetGuidRepository<SettingGratuityFee>().InsertOrUpdate(myEntity);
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
                            // Builds an entity that carries only the key, to use as the delete
                            // filter. uint.Parse rejects text that is not a number or a value
                            // above 4294967295, which also ends in a 400.
                            SettingGratuityFee myIndex = new SettingGratuityFee { Id = uint.Parse(data["id"]) };
                            // The reply is the affected-row count, so an id with no matching row
                            // returns 0 with status 200 rather than an error.
                            int myEntity = MySqlORM.DB.Delete<SettingGratuityFee>().Where(myIndex).ExecuteAffrows();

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
            }, HttpMethods.Method.DELETE.ToString());
        }
    }
}
