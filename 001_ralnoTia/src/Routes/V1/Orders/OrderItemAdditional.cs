/*
 * Serves CRUD over HTTP for OrderItemAdditionals rows, all on one base path taken from
 * GetRoutePath(this). It serves two reads that leave out rows with Status -1: one returns every
 * such row, the other returns those under a given ParentId. POST saves a JSON body, PUT saves one
 * under the path id, and DELETE removes a row by id. Each handler sends its result through
 * GZipResponse. On any exception it replies 400 with the exception message as the body.
 */
using FreeSql;
using Newtonsoft.Json;
using SimpleHttp;
using SimpleHTTP.Common;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Models;

namespace ralnoTia.Routes.V1.Orders
{
    /// <summary>
    /// All five handlers are registered in the constructor, so they exist only once an instance has
    /// been created.
    /// </summary>
    public class OrderItemAdditional : BaseRoute
    {
        /// <summary>
        /// Base path computed once from this instance; the id routes append "/{id}" to it.
        /// </summary>
        private String route;
        public OrderItemAdditional()
        {          
            route = GetRoutePath(this);
            // GET on the base path returns every row except those whose Status is -1, serialized
            // as one list.
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    var items = MySqlORM.DB.Select<OrderItemAdditionals>()
                                         .Where(p => p.Status != -1)
                                         .ToList();

                    String response = SerializeData( items );

                    myResponse.WithContentType("application/json")
                              .WithCORS()
                              .WithCode(HttpStatusCode.OK);
                    // Content type, CORS and status are set before GZipResponse writes the body.
                    GZipResponse(response, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    // Any failure, including database errors, comes back as 400 with the raw
                    // exception message as the body.
                    myResponse.WithContentType("application/json").WithCORS(); 
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());
            // The id is matched against ParentId, not Id, so "/12" returns all additionals whose
            // ParentId is 12 and whose Status is not -1. The id is parsed as ulong, and a
            // non-numeric value ends in the catch.
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    var items = MySqlORM.DB.Select<OrderItemAdditionals>()
                                         .Where(ul => ul.ParentId == ulong.Parse(data["id"]))
                                         .Where(p => p.Status != -1)
                                         .ToList();

                    String response = SerializeData(items);

                    // Unlike the other handlers, this success path sets no content type.
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(response, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());
            // POST on the base path lets InsertOrUpdate choose between insert and update from the
            // key in the body. The saved entity is returned.
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // The whole body is read using the request's own encoding, and both using
                    // blocks dispose the reader and the stream.
                    using (Stream bodyStream = myRequest.InputStream)
                    {
                        using (var reader = new StreamReader(bodyStream, myRequest.ContentEncoding))
                        {
                            var body = reader.ReadToEnd();
                            OrderItemAdditionals item = JsonConvert.DeserializeObject<OrderItemAdditionals>(body);
                            var response = MySqlORM.DB.GetGuidRepository<OrderItemAdditionals>().InsertOrUpdate(item);
                            var result = SerializeData(response);

                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(result, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.POST.ToString());
            // The path id overrides any Id in the body. It is parsed as UInt32, so a value above
            // 4294967295 fails with 400 even though the GET route accepts ulong.
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream bodyStream = myRequest.InputStream)
                    {
                        using (var reader = new StreamReader(bodyStream, myRequest.ContentEncoding))
                        {
                            var body = reader.ReadToEnd();
                            OrderItemAdditionals item = JsonConvert.DeserializeObject<OrderItemAdditionals>(body);
                            item.Id = UInt32.Parse(data["id"]);
                            var response = MySqlORM.DB.GetGuidRepository<OrderItemAdditionals>().InsertOrUpdate(item);
                            var result = SerializeData(response);

                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(result, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.PUT.ToString());
            // DELETE builds an entity carrying only the path id and issues a real delete matched
            // on that key, not a Status change. It returns the affected-row count, e.g. 1 when the
            // row existed and 0 otherwise.
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream bodyStream = myRequest.InputStream)
                    {
                        using (var reader = new StreamReader(bodyStream, myRequest.ContentEncoding))
                        {
                            OrderItemAdditionals item = new OrderItemAdditionals();
                            item.Id = UInt32.Parse(data["id"]);

                            var response = MySqlORM.DB.Delete<OrderItemAdditionals>().Where(item).ExecuteAffrows();                         
                            var result = SerializeData(response);

                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(result, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.DELETE.ToString());
        }
    }
}
