/*
 * Provides the same create, read, update and delete routes for PromotionSpecialHour: list, fetch
 * by id, upsert through POST or PUT, and delete by id. Each write is followed by
 * InitCacheList.InitSetting, and each failure is answered with 400 and the exception message. The
 * delete route also removes the MenuCategoryToSpecialHour rows that point at the deleted special
 * hour, so its menu-category links go with it. Upserts never touch those link rows.
 */
using Newtonsoft.Json;
using SimpleHTTP.Common;
using SimpleHttp;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Menus;
using ralnoTia.Entity.Promotions;
using static SimpleHTTP.Common.HttpMethods;


namespace ralnoTia.Routes.V1.Promotions
{
    public class SpecialHour : BaseRoute
    {
        private readonly string route;
        public SpecialHour() : base()
        {
            route = GetRoutePath(this);
            // Returns every special hour, unfiltered and unpaged.
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    var myOrder = MySqlORM.DB.Select<PromotionSpecialHour>().ToList();
                    var value = SerializeData(myOrder);
                    myResponse.WithContentType("application/json")
                              .WithCORS()
                              .WithCode(HttpStatusCode.OK);
                    GZipResponse(value, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json")
                              .WithCORS()
                              .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, Method.GET.ToString());

            Route.Add($"{route}/{{id}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // When no row matches, ToOne yields null and that null is serialized and sent;
                    // no 404 is produced.
                    var myOrder = MySqlORM.DB.Select<PromotionSpecialHour>().Where(ul => ul.Id == UInt64.Parse(data["id"])).ToOne();
                    var value = SerializeData(myOrder);
                    myResponse.WithCORS()
                              .WithCode(HttpStatusCode.OK);
                    GZipResponse(value, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json")
                              .WithCORS()
                              .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, Method.GET.ToString());

            // POST upserts the body entity by primary key and returns the stored entity.
            Route.Add($"{route}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            string json = reader.ReadToEnd();
                            var myOrder = JsonConvert.DeserializeObject<PromotionSpecialHour>(json);
                            // InsertOrUpdate picks insert or update by whether a row with the
                            // body's primary key exists.
                            var data2 = MySqlORM.DB.GetGuidRepository<PromotionSpecialHour>().InsertOrUpdate(myOrder);
                            var value = SerializeData(data2);
                            InitCacheList.InitSetting();
                            myResponse.WithContentType("application/json")
                                      .WithCORS()
                                      .WithCode(HttpStatusCode.OK);
                            GZipResponse(value, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json")
                              .WithCORS()
                              .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, Method.POST.ToString());

            // PUT is identical to POST and ignores the {id} segment; the body's Id alone decides
            // which row is written.
            Route.Add($"{route}/{{id}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            string json = reader.ReadToEnd();
                            var myOrder = JsonConvert.DeserializeObject<PromotionSpecialHour>(json);
                            var data2 = MySqlORM.DB.GetGuidRepository<PromotionSpecialHour>().InsertOrUpdate(myOrder);
                            var value = SerializeData(data2);                       

                            // The reload runs only when the upsert did not throw.
                            InitCacheList.InitSetting();

                            myResponse.WithContentType("application/json")
                                      .WithCORS()
                                      .WithCode(HttpStatusCode.OK);
                            GZipResponse(value, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json")
                              .WithCORS()
                              .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, Method.PUT.ToString());


            Route.Add($"{route}/{{id}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // The request body is opened but never read.
                    using (Stream body = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            // uint.Parse throws for ids above 4294967295 or non-numeric ids, which
                            // ends in 400 before anything is deleted.
                            var myData = new PromotionSpecialHour()
                            {
                                Id = uint.Parse(data["id"])
                            };
                            // The promotion row is deleted first and its links second, as two
                            // separate statements with no transaction here; if the second throws,
                            // the first delete stands and the caller gets 400.
                            var itemDelete = MySqlORM.DB.Delete<PromotionSpecialHour>().Where(myData).ExecuteAffrows();
                            // The links are removed even when itemDelete is 0, which also clears
                            // links left behind for an id that no longer exists.
                            var menuDelete = MySqlORM.DB.Delete<MenuCategoryToSpecialHour>().Where(s => s.SpecialHourId == myData.Id).ExecuteAffrows();

                            // Only the promotion row count is reported: deleting id 7 with three
                            // linked categories returns 1, not 4.
                            var value = SerializeData(itemDelete);
                            // The reload runs after both deletes have returned.
                            InitCacheList.InitSetting();
                            myResponse.WithContentType("application/json")
                                      .WithCORS()
                                      .WithCode(HttpStatusCode.OK);
                            GZipResponse(value, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json")
                              .WithCORS()
                              .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, Method.DELETE.ToString());
        }
    }
}
