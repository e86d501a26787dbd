/*
 * Exposes HTTP endpoints for the custom button operation records. The constructor registers five
 * handlers under one route path taken from this instance: a GET for all rows, a GET for one row by
 * id, a bulk POST, a PUT and a DELETE keyed by the id path segment. Every handler reads or writes
 * through MySqlORM.DB, serializes the result with SerializeData and sends it through GZipResponse
 * with CORS headers. Any exception inside a handler becomes a 400 response whose body is the
 * exception message, not serialized data.
 */
using FreeSql.Internal;
using Newtonsoft.Json;
using SimpleHTTP.Common;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.SystemSetting;

namespace ralnoTia.Routes.V1.SystemSetting
{
    public class ButtonCustomAction : BaseRoute
    {
        /// <summary>
        /// Base path computed once in the constructor; every handler is registered relative to it,
        /// so it must be set before the Route.Add calls.
        /// </summary>
        private string route;

        public ButtonCustomAction()
        {
            //获取当前路由路径
            route = GetRoutePath(this);

            // Shares its path with the POST handler below; the two are told apart only by the HTTP
            // method string passed as the last argument.
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {

                    // Loads the whole table with no filter or paging; an empty table serializes as
                    // an empty array.
                    var items = MySqlORM.DB.Select<SystemButtonCustomOperationLists>().ToList();

                    string returnData = SerializeData(items);

                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(returnData, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());

            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // The id segment is parsed as ulong, so a non-numeric or negative value throws
                    // before the query runs and falls into the catch, giving 400; ToOne yields at
                    // most one row.
                    var items = MySqlORM.DB.Select<SystemButtonCustomOperationLists>().Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();

                    string returnData = SerializeData(items);
                    myResponse.WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(returnData, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());

            // Bulk save: the body must be a JSON array of records, so a single JSON object fails
            // deserialization into the list and returns 400.
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream myStreamRead = myRequest.InputStream)
                    {
                        using (StreamReader myStreamReader = new StreamReader(myStreamRead, myRequest.ContentEncoding))
                        {
                            string str_readJson = myStreamReader.ReadToEnd();
                            List<SystemButtonCustomOperationLists> data_input = JsonConvert.DeserializeObject<List<SystemButtonCustomOperationLists>>(str_readJson);

                            List<SystemButtonCustomOperationLists> items = new List<SystemButtonCustomOperationLists>();
                            // A body of the literal null deserializes to null and makes this loop
                            // throw, ending in 400; an empty array saves nothing and returns an
                            // empty array.
                            foreach (var item in data_input)
                            {
                                var custom_btn = MySqlORM.DB.GetGuidRepository<SystemButtonCustomOperationLists>().InsertOrUpdate(item);
                                // Collects what each InsertOrUpdate call returns, so the response
                                // lists the saved rows in request order.
                                items.Add(custom_btn);
                            }

                            string returnData = SerializeData(items);

                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(returnData, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.POST.ToString());

            // The {id} segment is not read here; which row is inserted or updated is decided by
            // the key inside the JSON body.
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream myStreamRead = myRequest.InputStream)
                    {
                        using (StreamReader myStreamReader = new StreamReader(myStreamRead, myRequest.ContentEncoding))
                        {
                            string str_readJson = myStreamReader.ReadToEnd();
                            SystemButtonCustomOperationLists custom_btn = JsonConvert.DeserializeObject<SystemButtonCustomOperationLists>(str_readJson);
                            var items = MySqlORM.DB.GetGuidRepository<SystemButtonCustomOperationLists>().InsertOrUpdate(custom_btn);

                            string returnData = SerializeData(items);

                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(returnData, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.PUT.ToString());

            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // The request stream is opened but never read; the delete depends only on the
                    // path id.
                    using (Stream myStreamRead = myRequest.InputStream)
                    {
                        using (StreamReader myStreamReader = new StreamReader(myStreamRead, myRequest.ContentEncoding))
                        {
                            // Only Id is set, so the entity serves purely as a key filter for the
                            // delete; it is parsed as uint here, so an id above 4294967295 throws
                            // and returns 400.
                            SystemButtonCustomOperationLists custom_btn_data = new SystemButtonCustomOperationLists
                            {
                                Id = uint.Parse(data["id"])
                            };
                            // Returns the affected row count, so the response body is a number, 0
                            // when no row has that id.
                            var items = MySqlORM.DB.Delete<SystemButtonCustomOperationLists>().Where(custom_btn_data).ExecuteAffrows();

                            string returnData = SerializeData(items);

                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(returnData, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.DELETE.ToString());
        }
    }
}
