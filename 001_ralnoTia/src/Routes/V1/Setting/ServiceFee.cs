/*
 * Provides create, read, update and delete endpoints for SettingServiceFee rows under the path
 * from GetRoutePath. GET returns the whole table, GET /{id} returns one row, POST and PUT upsert
 * the posted entity, and DELETE /{id} removes one row. The handlers share one shape: read the
 * input, call DB, serialize with SerializeData, set content type, CORS and status, then pass the
 * text to GZipResponse. Each handler catches its own failures and reports them as 400 with the
 * exception message.
 */
using SimpleHTTP.Common;
using SimpleHttp;
using System;
using System.Linq;
using ralnoTia.Common;
using System.Net;
using Newtonsoft.Json;
using System.IO;
using ralnoTia.Entity.Setting;
using static ralnoTia.Common.MySqlORM;

namespace ralnoTia.Routes.V1.Setting
{
    /// <summary>
    /// The route field is set before the five handlers are registered because every pattern is
    /// built from it.
    /// </summary>
    public class ServiceFee : BaseRoute
    {
        private string route;

        public ServiceFee() : base()
        {
            route = GetRoutePath(this);

            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // No OrderBy is applied here, so the row order is whatever the database
                    // returns.
                    var list = DB.Select<SettingServiceFee>().ToList();

                    string results = SerializeData(list);

                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);

                    GZipResponse(results, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());

            // 详细
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Id is compared with the parsed path value. For "12" this selects the row
                    // with Id 12, while "x" throws FormatException and lands in the catch.
                    var obj = DB.Select<SettingServiceFee>().Where(ul => ul.Id == ulong.Parse((data["id"]))).ToOne();

                    string results = SerializeData(obj);

                    myResponse.WithCORS().WithCode(HttpStatusCode.OK);

                    GZipResponse(results, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());

            // 添加
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream sm = myRequest.InputStream)
                    {
                        using (StreamReader sr = new StreamReader(sm, myRequest.ContentEncoding))
                        {
                            string json = sr.ReadToEnd();
                            var dic = JsonConvert.DeserializeObject<SettingServiceFee>(json);

                            // InsertOrUpdate chooses between insert and update from the entity
                            // itself, and the entity it returns is what the client receives.
                            var result = DB.GetGuidRepository<SettingServiceFee>().InsertOrUpdate(dic);

                            string results = SerializeData(result);

                            InitCacheList.InitSetting();

                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);

                            GZipResponse(results, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            }, HttpMethods.Method.POST.ToString());

            // 编辑
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream sm = myRequest.InputStream)
                    {
                        using (StreamReader sr = new StreamReader(sm, myRequest.ContentEncoding))
                        {
                            string json = sr.ReadToEnd();
                            var dic = JsonConvert.DeserializeObject<SettingServiceFee>(json);

                            // The handling matches POST. The body, not the path, identifies the
                            // row, because data["id"] is never read here.
                            var result = DB.GetGuidRepository<SettingServiceFee>().InsertOrUpdate(dic);

                            string results = SerializeData(result);

                            InitCacheList.InitSetting();

                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);

                            GZipResponse(results, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            }, HttpMethods.Method.PUT.ToString());

            // 删除
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream sm = myRequest.InputStream)
                    {
                        using (StreamReader sr = new StreamReader(sm, myRequest.ContentEncoding))
                        {
                            // The condition entity carries only Id. Values over 4294967295
                            // overflow uint.Parse and fail with 400 before any delete runs.
                            SettingServiceFee where = new SettingServiceFee();
                            where.Id = uint.Parse(data["id"]);

                            // The affected-row count is returned to the caller, with 0 when no fee
                            // row matched the id.
                            int deleteRes = DB.Delete<SettingServiceFee>().Where(where).ExecuteAffrows();

                            string results = SerializeData(deleteRes);

                            // The call comes after each write in this class, so it happens only
                            // when the database call did not throw.
                            InitCacheList.InitSetting();

                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);

                            GZipResponse(results, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The status is 400 whatever the cause, whether a bad id, malformed JSON or a
                    // database error.
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            }, HttpMethods.Method.DELETE.ToString());
        }
    }
}
