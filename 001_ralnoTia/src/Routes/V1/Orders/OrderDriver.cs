/*
 * Registers a PUT handler that assigns a driver to one order. The order id comes from the {id}
 * segment of the path. The driver comes from a JSON body deserialized as DriverList, whose Id is
 * written to the order's Driver column. The reply is the text 1 on success, or 400 with the
 * exception message.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using SimpleHttp;
using SimpleHTTP.Common;
using System;
using System.IO;
using System.Net;
using System.Web;
using static ralnoTia.Common.MySqlORM;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.User;

namespace ralnoTia.Routes.V1.Orders
{
    public class OrderDriver : BaseRoute
    {
        string route;
        public OrderDriver()
        {
            route = GetRoutePath(this);
            
                Route.Add($"{route}/{{id}}", (request, response, data) =>
                {
                    try
                    {
                        using (Stream body = request.InputStream)
                        {
                            using (var reader = new StreamReader(body, request.ContentEncoding))
                            {
                                var JsonData = reader.ReadToEnd();
                                // A body of null leaves s empty, so s.Id throws; malformed JSON
                                // makes the parser throw. Either way the catch returns 400.
                                DriverList s = JsonConvert.DeserializeObject<DriverList>(JsonData);
                                // uint.Parse throws on a non-numeric or negative id. An id with no
                                // matching order updates nothing but still answers 1.
                                DB.Update<OrderLists>().Where(o => o.Id == uint.Parse(data["id"])).Set(o => o.Driver, s.Id).ExecuteAffrows();

                                response.WithContentType("application/json");
                                response.WithCORS();
                                response.WithCode(HttpStatusCode.OK);
                                response.AsText("1", "text/html");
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
            
        }
    }
}
