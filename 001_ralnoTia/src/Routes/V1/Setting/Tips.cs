/*
 * Exposes the tips list table over HTTP under one route path. GET on the base path returns every
 * row ordered by Id, and GET on path/{id} returns a single row. POST on the base path and PUT on
 * path/{id} both deserialize a JSON body and pass it to a repository's InsertOrUpdate, returning
 * what it gives back. DELETE on path/{id} removes by id and returns the affected-row count. Each
 * write then calls InitCacheList.InitSetting so cached settings follow the table, and any
 * exception ends in a 400 whose gzipped body is the exception message.
 */
using System;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using SimpleHTTP.Common;
using SimpleHttp;
using ralnoTia.Common;
using ralnoTia.Entity.Setting;
using static SimpleHTTP.Common.HttpMethods;

namespace ralnoTia.Routes.V1.Setting
{
    public class Tips : BaseRoute
    {
        string route;
        public Tips()
        {
            // Each registration pairs a path with a method name, so the base path carries GET and
            // POST while path/{id} carries GET, PUT and DELETE.
            route = GetRoutePath(this);
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // Ordering by Id gives clients the same list order on every call.
                    var tr = MySqlORM.DB.Select<SettingTipsLists>().OrderBy(t=>t.Id).ToList();
                    var jsonStr = SerializeData(tr);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(jsonStr, myRequest, myResponse);
                }
                catch (Exception ex2)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex2.Message, myRequest, myResponse);
                }
            }, Method.GET.ToString());
            Route.Add(route +@"/{id}", (myRequest, myResponse, data) =>
            {
                try
                {

                    // The id is parsed with ulong.Parse inside the filter expression; text that is
                    // not a non-negative integer throws and lands in the 400 branch.
                    var trs = MySqlORM.DB.Select<SettingTipsLists>().Where(ul=>ul.Id== ulong.Parse(data["id"])).OrderBy(t=>t.Id);
                    // ToOne reads at most one row, so the OrderBy before it only matters if
                    // several rows share the same Id.
                    var tr = trs.ToOne();
                    var jsonStr = SerializeData(tr);
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(jsonStr, myRequest, myResponse);
                }
                catch (Exception ex2)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex2.Message, myRequest, myResponse);
                }
            }, Method.GET.ToString());
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream stream = myRequest.InputStream)
                    {
                        using (StreamReader streamReader = new StreamReader(stream, myRequest.ContentEncoding))
                        {
                            var content = streamReader.ReadToEnd();
                            SettingTipsLists tagInfo = JsonConvert.DeserializeObject<SettingTipsLists>(content);
                            // The entity returned by InsertOrUpdate, rather than the request body,
                            // is what gets serialized, so the client sees what the repository
                            // handed back after saving.
                            SettingTipsLists tagInfoData = MySqlORM.DB.GetGuidRepository<SettingTipsLists>().InsertOrUpdate(tagInfo);
                            var jsonStr = SerializeData(tagInfoData);
                            // The cache refresh follows the save, so a failed save leaves the
                            // cache as it was.
                            InitCacheList.InitSetting();
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(jsonStr, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex2)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex2.Message, myRequest, myResponse);
                }
            },Method.POST.ToString());
            // This handler runs the same steps as POST; the {id} path segment is never read, so
            // the Id inside the JSON body decides which row is written.
            Route.Add(route + @"/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream stream = myRequest.InputStream)
                    {
                        using (StreamReader streamReader = new StreamReader(stream, myRequest.ContentEncoding))
                        {
                            var content = streamReader.ReadToEnd();
                            SettingTipsLists tagInfo = JsonConvert.DeserializeObject<SettingTipsLists>(content);
                            SettingTipsLists tagInfoData = MySqlORM.DB.GetGuidRepository<SettingTipsLists>().InsertOrUpdate(tagInfo);
                            var jsonStr = SerializeData(tagInfoData);
                            InitCacheList.InitSetting();
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(jsonStr, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex2)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex2.Message, myRequest, myResponse);
                }
            },Method.PUT.ToString());
            Route.Add(route + @"/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream stream = myRequest.InputStream)
                    {
                        using (StreamReader streamReader = new StreamReader(stream, myRequest.ContentEncoding))
                        {
                            SettingTipsLists tagInfo = new SettingTipsLists();
                            // This parses the id as uint while the single-row GET uses ulong, so
                            // an id such as 4294967296 is accepted by GET but overflows here and
                            // returns 400.
                            tagInfo.Id = uint.Parse(data["id"]);
                            // Where receives an entity with only Id set as the delete condition;
                            // the count it returns is sent to the client and is 0 when no row
                            // matched.
                            int tagInfoData = MySqlORM.DB.Delete<SettingTipsLists>().Where(tagInfo).ExecuteAffrows();
                            var tagInfoDatas = SerializeData(tagInfoData);
                            // The cache is rebuilt even when the count is 0.
                            InitCacheList.InitSetting();
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(tagInfoDatas, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex2)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex2.Message, myRequest, myResponse);
                }
            },Method.DELETE.ToString());
        }
    }
}
