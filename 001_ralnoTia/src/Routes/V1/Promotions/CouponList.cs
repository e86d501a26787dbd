/*
 * Exposes HTTP endpoints for PromotionCoupon rows, all registered with SimpleHttp from the
 * constructor, so they exist as soon as an instance is built. Each handler reads or writes through
 * the shared MySqlORM.DB FreeSql instance, serializes the result with SerializeData and sends it
 * through GZipResponse with CORS and status 200. The handlers that change data (POST, PUT and
 * DELETE) call InitCacheList.InitSetting after the database call succeeds and before replying. An
 * exception in any handler becomes a 400 response whose body is the exception message, whether it
 * comes from a bad id, invalid JSON or a database error.
 */
using System;
using System.Linq;
using System.Net;
using FreeSql;
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ralnoTia.Common;
using ralnoTia.Entity.Promotions;
using static SimpleHTTP.Common.HttpMethods;
using SimpleHttp;

namespace ralnoTia.Routes.V1.Promotions
{
    public class CouponList : BaseRoute
    {
        /// <summary>
        /// Base path taken from GetRoutePath(this); the list and create routes use it bare, and the
        /// other routes append /{id}.
        /// </summary>
        private string route;

        public CouponList()
        {
            route = GetRoutePath(this);


            SimpleHttp.Route.Add($"{route}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Loads the whole table with no filter or paging, so the response grows with
                    // the number of coupons.
                    var list = MySqlORM.DB.Select<PromotionCoupon>().ToList();

                    var resText = SerializeData(list);
                    myResponse.WithContentType(@"application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(resText, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType(@"application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            },
            Method.Get.ToString());

            // The {id} placeholder reaches the handler as data["id"].
            SimpleHttp.Route.Add($"{route}/{{id}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // ulong.Parse throws on a missing, negative or non-numeric id, which ends in
                    // the 400 branch; an id that matches no row does not throw here, since ToOne
                    // yields no entity instead.
                    var res = MySqlORM.DB.Select<PromotionCoupon>().Where(ul=>ul.Id == ulong.Parse(data["id"])).ToOne();

                    var resText = SerializeData(res);
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(resText, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType(@"application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            },
            Method.Get.ToString());

            // POST on the bare path reads the whole request body as JSON and saves it as a coupon.
            SimpleHttp.Route.Add($"{route}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (System.IO.Stream body = myRequest.InputStream) // here we have data
                    {
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            var dataJson = reader.ReadToEnd();
                            // A malformed body throws here, before anything is written, so it
                            // never reaches the database.
                            var model = JsonConvert.DeserializeObject<PromotionCoupon>(dataJson);

                            var repo = MySqlORM.DB.GetGuidRepository<PromotionCoupon>();
                            // InsertOrUpdate chooses between insert and update by the model's
                            // primary key, so one call serves both new and existing coupons; the
                            // entity it returns is what gets serialized back.
                            var result = repo.InsertOrUpdate(model);

                            var resText = SerializeData(result);

                            // Runs only after the write has succeeded; if InsertOrUpdate throws,
                            // control jumps to the catch and this call is skipped.
                            InitCacheList.InitSetting();
                            
                            myResponse.WithContentType(@"application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(resText, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {

                    myResponse.WithContentType(@"application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            },
            Method.Post.ToString());

            // PUT on /{id} runs the same body-driven upsert as POST; data["id"] is not read, so
            // the row affected is the one whose key is in the JSON body.
            SimpleHttp.Route.Add($"{route}/{{id}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (System.IO.Stream body = myRequest.InputStream) // here we have data
                    {
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            var dataJson = reader.ReadToEnd();
                            var model = JsonConvert.DeserializeObject<PromotionCoupon>(dataJson);

                            var repo = MySqlORM.DB.GetGuidRepository<PromotionCoupon>();
                            var result = repo.InsertOrUpdate(model);

                            var resText = SerializeData(result);

                            InitCacheList.InitSetting();

                            myResponse.WithContentType(@"application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(resText, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {

                    myResponse.WithContentType(@"application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            },
            Method.Put.ToString());

            SimpleHttp.Route.Add($"{route}/{{id}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (System.IO.Stream body = myRequest.InputStream) // here we have data
                    {
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            var whereCon = new PromotionCoupon();
                            // Only Id is set, so Where(entity) matches on the primary key; a value
                            // that does not fit uint fails Parse and ends in a 400.
                            whereCon.Id = uint.Parse(data["id"]);


                            // ExecuteAffrows returns the number of rows removed, so a response of
                            // 0 means no coupon had that id.
                            var delRes = MySqlORM.DB.Delete<PromotionCoupon>().Where(whereCon).ExecuteAffrows();
                            var resText = SerializeData(delRes);
                            InitCacheList.InitSetting();
                            myResponse.WithContentType(@"application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(resText, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {

                    myResponse.WithContentType(@"application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            },
            Method.Delete.ToString());

        }



    }
}
