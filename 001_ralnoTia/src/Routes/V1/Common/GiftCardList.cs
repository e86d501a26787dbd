/*
 * Exposes gift card list entries over HTTP: the constructor registers handlers for listing all
 * entries, fetching one by id, creating or updating from a JSON body, and deleting by id. Each
 * handler reads or writes GiftCardLists through MySqlORM.DB, serializes the outcome with
 * SerializeData and sends it through GZipResponse. Any exception is caught and returned as a 400
 * with its message as the body.
 */
using System;
using System.Net;
using Newtonsoft.Json;
using SimpleHttp;
using SimpleHTTP.Common;
using ralnoTia.Common;
using ralnoTia.Entity;
using ralnoTia.Entity.Common;

namespace ralnoTia.Routes.V1.Common
{
    public class GiftCardList : BaseRoute
    {
        /// <summary>
        /// Base path shared by the four routes; suffixes such as "/{id}" are appended to it.
        /// </summary>
        String route;
        public GiftCardList()
        {
            route = GetRoutePath(this);

            // GET on the base path returns every row with no paging or ordering, so the response
            // grows with the table.
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    var oData = MySqlORM.DB.Select<Entity.Common.GiftCardLists>().ToList();
                    string jsonStr = SerializeData(oData);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(jsonStr, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());

            // Fetches one entry by id via POST; on success the content type is not set.
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    Entity.Common.GiftCardLists oData;
                    // ToOne gives the matching row or null; a non-numeric id makes ulong.Parse
                    // throw and the handler reply 400.
                    oData = MySqlORM.DB.Select<Entity.Common.GiftCardLists>().Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();

                    string jsonStr = SerializeData(oData);
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(jsonStr, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.POST.ToString());

            // POST on the base path creates or updates from the JSON body without the amount check
            // that the history routes apply.
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var inputStream = myRequest.InputStream)
                    {
                        using (var streamReader = new System.IO.StreamReader(inputStream, myRequest.ContentEncoding))
                        {
                            String jsonStr = streamReader.ReadToEnd();
                            var newData = JsonConvert.DeserializeObject<Entity.Common.GiftCardLists>(jsonStr);
                            Entity.Common.GiftCardLists oData;
                            // This handler uses GetRepository, while the PUT handler below uses
                            // GetGuidRepository; both return the stored entity for serialization.
                            oData = MySqlORM.DB.GetRepository<Entity.Common.GiftCardLists>().InsertOrUpdate(newData);

                            jsonStr = SerializeData(oData);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(jsonStr, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.POST.ToString());


            // The PUT handler ignores the id segment; the Id in the JSON body determines which row
            // InsertOrUpdate touches.
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var inputStream = myRequest.InputStream)
                    {
                        using (var streamReader = new System.IO.StreamReader(inputStream, myRequest.ContentEncoding))
                        {
                            String jsonStr = streamReader.ReadToEnd();
                            var newData = JsonConvert.DeserializeObject<Entity.Common.GiftCardLists>(jsonStr);
                            Entity.Common.GiftCardLists oData;
                            oData = MySqlORM.DB.GetGuidRepository<Entity.Common.GiftCardLists>().InsertOrUpdate(newData);

                            jsonStr = SerializeData(oData);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(jsonStr, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.PUT.ToString());

            // Delete by id; the body returns the affected-row count, which is 0 when no entry
            // matched.
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var inputStream = myRequest.InputStream)
                    {
                        using (var streamReader = new System.IO.StreamReader(inputStream, myRequest.ContentEncoding))
                        {
                            Entity.Common.GiftCardLists jsonData = new Entity.Common.GiftCardLists();
                            // uint.Parse limits ids to the uint range; anything else throws and
                            // gives 400, and Where on the entity filters by its primary key.
                            jsonData.Id = uint.Parse(data["id"]);
                            var result = MySqlORM.DB.Delete<Entity.Common.GiftCardLists>().Where(jsonData).ExecuteAffrows();
                            string jsonStr = SerializeData(result);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(jsonStr, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.DELETE.ToString());
        }
    }
}
