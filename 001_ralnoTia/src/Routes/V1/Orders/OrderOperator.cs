/*
 * Assigns an operator to an order. A PUT to the route plus an order id reads a user as JSON, then
 * one update writes that user's Id into the order's OperatorId and its Name into ServerTag.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using Newtonsoft.Json.Linq;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.User;
using HTTP_METHOD = ralnoTia.Enum.ApiMethods.Method;
using SimpleHttp;

namespace ralnoTia.Routes.V1.Orders
{
    public class OrderOperator : BaseRoute
    {
        private string route;

        public OrderOperator()
        {
            route = GetRoutePath(this);

            // The {id} segment is parsed as uint in the Where clause, so a non-numeric or
            // out-of-range id throws and is answered with 400.
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    string body;
                    using (Stream receieveStream = myRequest.InputStream)
                    {
                        using (StreamReader readStream = new StreamReader(receieveStream, myRequest.ContentEncoding))
                        {
                            body = readStream.ReadToEnd();
                            // Only the Id and Name of the posted user are used.
                            var device = JsonConvert.DeserializeObject<UserList>(body);
                            ralnoTia.Common.MySqlORM.DB.Update<OrderLists>().
                            Where(o => o.Id == uint.Parse(data["id"])).
                            Set(o => o.OperatorId, device.Id).Set(o => o.ServerTag, device.Name).
                            ExecuteAffrows();

                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            // "1" is returned whether or not a row matched, because the
                            // affected-row count from ExecuteAffrows is not checked.
                            myResponse.AsText("1");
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
            }, HTTP_METHOD.PUT.ToString());

        }
    }
}
