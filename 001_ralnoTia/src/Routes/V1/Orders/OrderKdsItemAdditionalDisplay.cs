/*
 * Serves HTTP handlers over OrderKdsItemsAdditionals rows, all registered in the constructor on
 * the base path that GetRoutePath derives from this class. The two read handlers query MySqlORM.DB
 * and leave out rows whose Status is -1. Create and update deserialize the request body with
 * Newtonsoft.Json and pass it to a repository InsertOrUpdate, while delete removes by primary key.
 * Every handler finishes the same way: it sets content type, CORS and status code, then
 * GZipResponse writes the body. Any exception becomes a 400 whose body is the exception message.
 */
using FreeSql;
using Newtonsoft.Json;
using SimpleHttp;
using SimpleHTTP.Common;
using System;
using System.IO;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Order;

namespace ralnoTia.Routes.V1.Orders
{
    public class OrderKdsItemAdditionalDisplay : BaseRoute
    {
        private string route;

        public OrderKdsItemAdditionalDisplay()
        {
            // The base path is computed once and shared by the list, by-parent, create, update and
            // delete handlers, which differ only by suffix and HTTP method.
            route = GetRoutePath(this);

            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // Lists every additional except those with Status -1; with no matching rows
                    // the response is an empty JSON array.
                    var jsonResult = MySqlORM.DB.Select<OrderKdsItemsAdditionals>()
                        .Where(p => p.Status != -1)
                        .ToList();
                    string json = SerializeData(jsonResult);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(json, 
                        myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    // The body here is the raw exception text, not a JSON object, so clients have
                    // to read 400 bodies as plain text even though the content type says JSON.
                    GZipResponse(ex.Message, 
                        myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());
            
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // The {id} segment is compared with ParentId, not Id, so /5 returns every row
                    // with ParentId 5 and Status other than -1; a non-numeric id makes ulong.Parse
                    // throw and the catch answers 400.
                    var jsonResult = MySqlORM.DB.Select<OrderKdsItemsAdditionals>()
                        .Where(_ => _.ParentId == ulong.Parse(data["id"]))
                        .Where(p => p.Status != -1)
                        .ToList();
                    string json = SerializeData(jsonResult);
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(json, 
                        myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, 
                        myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());

            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream stream = myRequest.InputStream)
                    {
                        using (var reader = new StreamReader(stream, myRequest.ContentEncoding))
                        {
                            string jsonIn = reader.ReadToEnd();
                            
                            // The body must be a single JSON object; Newtonsoft leaves properties
                            // missing from it at their defaults and skips properties the entity
                            // does not have.
                            OrderKdsItemsAdditionals jsonInDtl = JsonConvert.DeserializeObject<OrderKdsItemsAdditionals>(jsonIn);

                            // InsertOrUpdate picks insert or update from the entity's key, and the
                            // entity it returns is what gets serialized back to the client.
                            var jsonOutDtl = MySqlORM.DB.GetGuidRepository<OrderKdsItemsAdditionals>()
                                .InsertOrUpdate(jsonInDtl);

                            string json = SerializeData(jsonOutDtl);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(json, 
                                myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(
                        ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.POST.ToString());
            
            // Same steps as the POST handler: the row written is chosen by the key in the body,
            // and the {id} segment is not read.
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream stream = myRequest.InputStream)
                    {
                        using (var reader = new StreamReader(stream, myRequest.ContentEncoding))
                        {
                            string jsonIn = reader.ReadToEnd();
                            
                            OrderKdsItemsAdditionals jsonInDtl = JsonConvert.DeserializeObject<OrderKdsItemsAdditionals>(jsonIn);

                            var jsonOutDtl = MySqlORM.DB.GetGuidRepository<OrderKdsItemsAdditionals>()
                                .InsertOrUpdate(jsonInDtl);

                            string json = SerializeData(jsonOutDtl);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(json, 
                                myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(
                        ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.PUT.ToString());
            
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream stream = myRequest.InputStream)
                    {
                        using (var reader = new StreamReader(stream, myRequest.ContentEncoding))
                        {
                            // Only Id is set because Delete().Where(entity) matches on the primary
                            // key, and the request body is never read; the reply is the affected
                            // count, e.g. 1 when the row existed and 0 when it did not.
                            var jsonInMst = new OrderKdsItemsAdditionals();
                            jsonInMst.Id = uint.Parse(data["id"]);

                            int rowAffected = MySqlORM.DB.Delete<OrderKdsItemsAdditionals>()
                                .Where(jsonInMst)
                                .ExecuteAffrows();
                            
                            string json = SerializeData(rowAffected);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(json, 
                                myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(
                        ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.DELETE.ToString());
        }
    }
}
