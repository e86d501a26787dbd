/*
 * Undoes an order split for a PUT to the route path plus an order id. Inside one database
 * transaction it resets the order's IsSplit flag to 0 and deletes every split header row and split
 * item row for that order id, then replies with gzipped JSON. Because all three changes commit or
 * roll back together, the order is never left flagged as split with its split rows gone, or the
 * reverse.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using SimpleHTTP.Common;
using FreeSql.Internal;
using FreeSql.Internal.Model;
using Newtonsoft.Json.Serialization;
using FreeSql.Extensions.EntityUtil;
using ralnoTia.Entity.Order;

namespace ralnoTia.Routes.V1.Orders
{
    public class OrderSplitVoid : BaseRoute
    {
        String route;
        public OrderSplitVoid()
        {

            route = GetRoutePath(this);

            Route.Add(route+ "/{orderId}", (myRequest, myResponse, data) => {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (var reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            // uint.Parse throws on a non-numeric or negative id, which lands in
                            // the catch and returns 400 before any database work.
                            uint orderId = uint.Parse(data["orderId"]);
                            int myEntity = 0;
                            MySqlORM.DB.Transaction(() => {
                                MySqlORM.DB.Update<OrderLists>(orderId).Set(o=>o.IsSplit,0).ExecuteAffrows();
                                MySqlORM.DB.Delete<OrderSplitLists>().Where(o=>o.OrderId ==orderId).ExecuteAffrows();
                                MySqlORM.DB.Delete<OrderSplitItemLists>().Where(o=>o.OrderId ==orderId).ExecuteAffrows();
                                // Assigned last so it stays 0 unless all three statements ran
                                // without throwing; a failure rolls back the transaction and the
                                // catch replies 400 with the exception message.
                                myEntity = 1;
                            });

                            string json = SerializeData(myEntity);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(json, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.PUT.ToString());

        }
    }
}
