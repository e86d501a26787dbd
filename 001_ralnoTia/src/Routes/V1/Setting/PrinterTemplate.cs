/*
 * Exposes print templates as a REST resource with list, single read, create, update and delete
 * handlers registered at construction under one base path. List and read handlers only query
 * MySqlORM.DB. POST and PUT parse a JSON body, save it through a repository and return the saved
 * entity. DELETE removes a template together with the print formats whose ParentId points at it,
 * inside one transaction. Each write is followed by a settings-cache reload, and any exception is
 * answered with status 400 and its message.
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
    /// 打印模板
    /// </summary>
    public class PrinterTemplate : BaseRoute
    {
        /// <summary>
        /// Base path shared by every handler; the single-row routes extend it with "/{id}".
        /// </summary>
        private string route;
        /// <summary>
        /// Handlers are registered when the object is built, so this class has no effect until it
        /// is instantiated.
        /// </summary>
        public PrinterTemplate()
        {
            route = GetRoutePath(this);
            // Registers a GET on the base path that returns all templates.
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // Reads every template row at once; the result is serialized as a JSON array.
                    List<SettingPrinterTemplates> aList = MySqlORM.DB.Select<SettingPrinterTemplates>().ToList();
                    string strjson = SerializeData(aList);

                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(strjson, myRequest, myResponse);
                }
                catch (System.Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());
            // GET for a single template, with the id taken from the path segment the router stores
            // in data["id"].
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // A non-numeric or negative id makes ulong.Parse throw, so the client gets a
                    // 400 instead of a lookup.
                    SettingPrinterTemplates aList = MySqlORM.DB.Select<SettingPrinterTemplates>().Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();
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
            // POST on the base path saves the template described by the request body.
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream myOldInputStream = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(myOldInputStream, myRequest.ContentEncoding))
                        {
                            var sOutput = reader.ReadToEnd();
                            SettingPrinterTemplates myEntity = Newtonsoft.Json.JsonConvert.DeserializeObject<SettingPrinterTemplates>(sOutput);
                            // The entity returned by the repository is sent back, so the reply
                            // reflects the row as saved.
                            myEntity = MySqlORM.DB.GetGuidRepository<SettingPrinterTemplates>().InsertOrUpdate(myEntity);

                            string strjson = SerializeData(myEntity);
                            // Called only after a successful save. An exception here still
                            // produces a 400 even though the row is stored.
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
            // PUT on a single-row path repeats the POST steps: read the body, save it, refresh the
            // cache, reply.
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream myOldInputStream = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(myOldInputStream, myRequest.ContentEncoding))
                        {
                            var sOutput = reader.ReadToEnd();
                            SettingPrinterTemplates myEntity = Newtonsoft.Json.JsonConvert.DeserializeObject<SettingPrinterTemplates>(sOutput);
                            myEntity = MySqlORM.DB.GetGuidRepository<SettingPrinterTemplates>().InsertOrUpdate(myEntity);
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
                            // Entity holding only the parsed id, used both as the delete filter
                            // and as the source of the ParentId match below.
                            SettingPrinterTemplates myIndex = new SettingPrinterTemplates { Id = uint.Parse(data["id"]) };
                            // Declared outside the transaction so the lambda can assign it and the
                            // count is still readable after the transaction returns.
                            int myEntity = 0;
                            // Both deletes run in one transaction, so a failure in either rolls
                            // back both and the catch answers 400.
                            MySqlORM.DB.Transaction(() => {
                                // Rows removed from the template table; this count alone is what
                                // the client receives.
                                myEntity = MySqlORM.DB.Delete<SettingPrinterTemplates>().Where(myIndex).ExecuteAffrows();
                                // Removes the formats belonging to the template. Their count is
                                // discarded, so a template with three formats still reports 1.
                                MySqlORM.DB.Delete<SettingPrinterFormats>().Where(ul => ul.ParentId == myIndex.Id).ExecuteAffrows();
                            });

                            string strjson = SerializeData(myEntity);
                            // Reloads the cache after the transaction, whether or not any row
                            // matched.
                            InitCacheList.InitSetting();
                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(strjson, myRequest, myResponse);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // Reached by parse errors, by transaction failures and by cache-reload errors
                    // alike, each reported as a 400 with the exception message.
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.DELETE.ToString());
        }
    }
}
