/*
 * Exposes create, read, update and delete handlers for order items on one route path, told apart
 * by method and path shape. The plain listing and the filtered listing leave out items whose
 * Status is -1. The filtered listing turns every query parameter into an equality condition. The
 * {id} read returns all items of one order. POST and PUT both deserialize an OrderItems from the
 * body and save it with InsertOrUpdate. DELETE removes an item by its own id and returns the
 * number of rows removed. Every handler answers 400 with the exception message when any step
 * throws.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using SimpleHTTP.Common;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using static ralnoTia.Common.MySqlORM;
using ralnoTia.Entity.Order;
using static FreeSql.Internal.GlobalFilter;

namespace ralnoTia.Routes.V1.Orders
{
    public class OrderItem : BaseRoute
    {
        string route;

        public OrderItem()
        {
            // All six routes are built on this one path.
            route = GetRoutePath(this);
            
                Route.Add(route, (request, response, data) =>
                {
                    try
                    {
                        // Rows with Status -1 stay in the table but are left out of this listing.
                        var returnList = DB.Select<OrderItems>().Where(p => p.Status != -1).ToList();
                        var retultObj = SerializeData(returnList);
                        response.WithContentType("application/json");
                        response.WithCORS();
                        response.WithCode(HttpStatusCode.OK);
                        GZipResponse(retultObj, request, response);
                    }
                    catch (Exception e)
                    {
                        // Any exception, such as a bad id, a bad query or a database error, ends
                        // here, and its message is sent as the 400 body.
                        response.WithContentType("application/json");
                        response.WithCORS();
                        response.WithCode(HttpStatusCode.BadRequest);
                        GZipResponse(e.Message, request, response);
                    }
                }, HttpMethods.Method.GET.ToString());

                Route.Add($"{route}?{{query}}", (request, response, data) =>
                {
                    try
                    {
                        // The leading question mark is dropped and the whole query lowercased, so
                        // field names and values reach the filter in lowercase.
                        var queryString = request.Url.Query.Remove(0, 1).ToLower();
                        // Repeated keys come back joined by commas, so a=1&a=2 becomes one
                        // condition comparing against the text "1,2".
                        NameValueCollection queryParameters = HttpUtility.ParseQueryString(queryString);
                        //NameValueCollection didn't implement IEnumerable<KeyValuePair<string,string>>
                        Dictionary<string, string> dict = queryParameters.Cast<string>()
                                                               .ToDictionary(k => k, v => queryParameters[v]);
                        JObject obj = new JObject();
                        obj.Add("Logic", "And");
                        JArray myArray = new JArray();
                        // Every key, without exception, becomes an equality condition on the
                        // column of that name, and these are joined by And.
                        foreach (KeyValuePair<string, string> arr in dict)
                        {
                            JObject ob = new JObject
                            {
                                {"Field", arr.Key },
                                {"Operator", "Eq" },
                                {"Value", arr.Value }
                            };
                            myArray.Add(ob);
                        }
                        obj.Add("Filters", myArray);
                        // json 字符串反序列化
                        var filters = JsonConvert.DeserializeObject<FreeSql.Internal.Model.DynamicFilterInfo>(obj.ToString());
                        var returnList = DB.Select<OrderItems>();
                        // An empty query leaves Filters empty, so only the Status condition below
                        // applies.
                        if (filters.Filters.Count > 0)
                        {
                            returnList.WhereDynamicFilter(filters);
                        }
                        // This is added after the dynamic filter. Like the other Where calls its
                        // result is discarded, which relies on the builder being changed in place.
                        returnList.Where(p => p.Status != -1);

                        var retultObj = SerializeData(returnList.ToList());
                        response.WithContentType("application/json");
                        response.WithCORS();
                        response.WithCode(HttpStatusCode.OK);
                        GZipResponse(retultObj, request, response);
                    }
                    catch (Exception e)
                    {
                        response.WithContentType("application/json");
                        response.WithCORS();
                        response.WithCode(HttpStatusCode.BadRequest);
                        GZipResponse(e.Message, request, response);
                    }

                }, HttpMethods.Method.GET.ToString());
            
                Route.Add($"{route}/{{id}}", (request, response, data) =>
                {
                    try
                    {
                        // Here {id} is compared with OrderId, not the item's own Id. The reply
                        // lists every item of that order, with no Status condition, and is an
                        // empty list when the order has none.
                        var returnList = DB.Select<OrderItems>().Where(ul => ul.OrderId == ulong.Parse(data["id"])).ToList();
                        var retultObj = SerializeData(returnList);
                        response.WithCORS();
                        response.WithCode(HttpStatusCode.OK);
                        GZipResponse(retultObj, request, response);
                    }
                    catch (Exception e)
                    {
                        response.WithContentType("application/json");
                        response.WithCORS();
                        response.WithCode(HttpStatusCode.BadRequest);
                        GZipResponse(e.Message, request, response);
                    }
                }, HttpMethods.Method.GET.ToString());
            
            
                Route.Add(route, (request, response, data) =>
                {
                    try
                    {
                        using (Stream body = request.InputStream)
                        {
                            using (var reader = new StreamReader(body, request.ContentEncoding))
                            {
                                string stringJSON = reader.ReadToEnd();
                                var newItem = JsonConvert.DeserializeObject<OrderItems>(stringJSON);
                                
                                // InsertOrUpdate chooses between insert and update from the
                                // entity's key, and the saved entity it returns is what the client
                                // gets back.
                                var returnList = DB.GetGuidRepository<OrderItems>().InsertOrUpdate(newItem);
                                var retultObj = SerializeData(returnList);
                                response.WithContentType("application/json");
                                response.WithCORS();
                                response.WithCode(HttpStatusCode.OK);
                                GZipResponse(retultObj, request, response);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        response.WithContentType("application/json");
                        response.WithCORS();
                        response.WithCode(HttpStatusCode.BadRequest);
                        GZipResponse(e.Message, request, response);
                    }
                }, HttpMethods.Method.POST.ToString());
            
            
                // PUT does the same as POST. The {id} in the path is never read, so the key inside
                // the body decides which row is written.
                Route.Add($"{route}/{{id}}", (request, response, data) =>
                {
                    try
                    {
                        using (Stream body = request.InputStream)
                        {
                            using (var reader = new StreamReader(body, request.ContentEncoding))
                            {
                                string stringJSON = reader.ReadToEnd();
                                var newItem = JsonConvert.DeserializeObject<OrderItems>(stringJSON);
                                
                                var returnList = DB.GetGuidRepository<OrderItems>().InsertOrUpdate(newItem);
                                var retultObj = SerializeData(returnList);
                                response.WithContentType("application/json");
                                response.WithCORS();
                                response.WithCode(HttpStatusCode.OK);
                                GZipResponse(retultObj, request, response);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        response.WithContentType("application/json");
                        response.WithCORS();
                        response.WithCode(HttpStatusCode.BadRequest);
                        GZipResponse(e.Message, request, response);
                    }
                }, HttpMethods.Method.PUT.ToString());
            
                Route.Add($"{route}/{{id}}", (request, response, data) =>
                {
                    try
                    {
                        using (Stream body = request.InputStream)
                        {
                            // The body is opened but never read; the id comes only from the path.
                            using (var reader = new StreamReader(body, request.ContentEncoding))
                            {
                                // Only Id is set on this entity. Delete().Where(entity) matches on
                                // the entity's primary key, so the other fields play no part.
                                var i = new OrderItems();
                                i.Id = uint.Parse(data["id"]);
                                var returnItem = DB.Delete<OrderItems>().Where(i).ExecuteAffrows();
                                // The reply is the affected-row count, which is 0 when no item
                                // matched the id.
                                var retultObj = SerializeData(returnItem);
                                response.WithContentType("application/json");
                                response.WithCORS();
                                response.WithCode(HttpStatusCode.OK);
                                GZipResponse(retultObj, request, response);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        response.WithContentType("application/json");
                        response.WithCORS();
                        response.WithCode(HttpStatusCode.BadRequest);
                        GZipResponse(e.Message, request, response);
                    }
                }, HttpMethods.Method.DELETE.ToString());
            
            
        }
    }
}
