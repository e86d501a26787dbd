/*
 * Exposes create, read, update and delete over the PromotionHappyHour table at one base path. GET
 * lists all rows or fetches one by {id}; POST and PUT both upsert the JSON body; DELETE removes a
 * row by {id}. Each write calls InitCacheList.InitSetting after the database change returns and
 * before responding. Every handler turns any exception into a 400 whose body is the exception
 * message, sent through GZipResponse just like successful results.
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
using ralnoTia.Entity.Promotions;
using static SimpleHTTP.Common.HttpMethods;

namespace ralnoTia.Routes.V1.Promotions
{
    public class HappyHour : BaseRoute
    {
        private readonly string route;
        public HappyHour() : base()
        {
            route = GetRoutePath(this);
            // The list route returns every row, unfiltered and unpaged, serialized with
            // SerializeData.
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    var myOrder = MySqlORM.DB.Select<PromotionHappyHour>().ToList();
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
                    // When no row has this id, ToOne yields null and that null is passed to
                    // SerializeData; no 404 is produced here.
                    var myOrder = MySqlORM.DB.Select<PromotionHappyHour>().Where(ul => ul.Id == UInt64.Parse(data["id"])).ToOne();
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

            // POST takes the whole entity from the body; InsertOrUpdate inserts or updates
            // depending on whether a row with its primary key exists, and the stored entity is
            // what gets returned.
            Route.Add($"{route}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            string json = reader.ReadToEnd();
                            var myOrder = JsonConvert.DeserializeObject<PromotionHappyHour>(json);
                            var data2 = MySqlORM.DB.GetGuidRepository<PromotionHappyHour>().InsertOrUpdate(myOrder);
                            var value = SerializeData(data2);
                            // The reload runs only after the upsert has returned, so a failed
                            // write skips it and goes straight to the 400 path.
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

            // PUT performs the same upsert as POST and never reads the {id} segment; the row
            // written is chosen by the Id in the body, so PUT to /5 with a body Id of 8 writes row
            // 8.
            Route.Add($"{route}/{{id}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            string json = reader.ReadToEnd();
                            var myOrder = JsonConvert.DeserializeObject<PromotionHappyHour>(json);
                            var data2 = MySqlORM.DB.GetGuidRepository<PromotionHappyHour>().InsertOrUpdate(myOrder);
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
            }, Method.PUT.ToString());

            // DELETE opens the request body but reads nothing from it.
            Route.Add($"{route}/{{id}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            // Only Id is set, so Where(entity) matches by primary key. uint.Parse
                            // rejects ids above 4294967295, giving 400 for ids that the GET routes
                            // accept as UInt64.
                            var myOrder = new PromotionHappyHour()
                            {
                                Id = uint.Parse(data["id"])
                            };
                            // ExecuteAffrows returns the number of rows removed: 1 when the id
                            // existed and 0 otherwise. That count is the response body.
                            var value = MySqlORM.DB.Delete<PromotionHappyHour>().Where(myOrder).ExecuteAffrows();
                            var value2 = SerializeData(value);
                            InitCacheList.InitSetting();
                            myResponse.WithContentType("application/json")
                                      .WithCORS()
                                      .WithCode(HttpStatusCode.OK);
                            GZipResponse(value2, myRequest, myResponse);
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
