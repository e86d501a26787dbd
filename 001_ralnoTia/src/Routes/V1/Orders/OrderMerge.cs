/*
 * Merges one order into another. A POST reads a JSON merge request, and when its master order has
 * a non-zero Id, one database transaction does four things: it moves the slave order's items and
 * item additionals onto the master, saves the master order, marks the slave with status -1 and
 * records a void entry naming the operator from the Authorization token. The saved master order is
 * gzipped back as JSON, and a thrown exception becomes a 400 reply carrying only its message.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using ralnoTia.Entity.Order;
using ralnoTia.Models;
using FreeSql;
using HTTP_METHOD = ralnoTia.Enum.ApiMethods.Method;
using SimpleHttp;

namespace ralnoTia.Routes.V1.Orders
{
    /// <summary>
    /// 合并订单
    /// </summary>
    public class OrderMerge : BaseRoute
    {
        private string route;
        public OrderMerge()
        {
            route = GetRoutePath(this);

            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    string body;
                    using (Stream receieveStream = myRequest.InputStream)
                    {
                        using (StreamReader readStream = new StreamReader(receieveStream, myRequest.ContentEncoding))
                        {
                            body = readStream.ReadToEnd();
                            var items = JsonConvert.DeserializeObject<OrderMergeModel>(body);

                            var token = myRequest.Headers.Get("Authorization");
                            // The token's value is later parsed as an unsigned integer for
                            // OperatorId, so a token that doesn't yield a number makes the request
                            // end in the 400 branch.
                            var myToken = ralnoTia.Common.JWT_Token.GetToken(token);
                            OrderLists MyEntity = null;
                            // When the master order's Id is zero nothing is written and MyEntity
                            // stays null, so null is what gets serialized into the reply.
                            if (items.MasterOrder.Id != 0)
                            {

                                OrderVoidLists order = new OrderVoidLists();
                                order.OrderId = items.SlaveID;
                                order.OperatorId = uint.Parse(myToken);
                                // No separator precedes the number, so a MasterID of 42 gives the
                                // note "Merge Table to Order42".
                                order.Notes = "Merge Table to Order" + items.MasterID.ToString();
                                ralnoTia.Common.MySqlORM.DB.Transaction(() =>
                                {
                                    // Rows are re-pointed from SlaveID to MasterID before the
                                    // slave order is retired. All five writes run inside one
                                    // transaction, so the move, the save, the status change and
                                    // the void record are applied together.
                                    ralnoTia.Common.MySqlORM.DB.Update<OrderItems>().
                                     Set(o => o.OrderId, items.MasterID).
                                     Where(o => o.OrderId == items.SlaveID).ExecuteAffrows();
                                    ralnoTia.Common.MySqlORM.DB.Update<OrderItemAdditionals>().
                                   Set(o => o.OrderId, items.MasterID).
                                     Where(o => o.OrderId == items.SlaveID).ExecuteAffrows();
                                    MyEntity = ralnoTia.Common.MySqlORM.DB.GetGuidRepository<OrderLists>().InsertOrUpdate(items.MasterOrder);
                                    // Status -1 marks the slave order as merged away; the row is
                                    // updated in place, not deleted.
                                    ralnoTia.Common.MySqlORM.DB.Update<OrderLists>().Set(o => o.Status, -1)
                                       .Where(o => o.Id == items.SlaveID).ExecuteAffrows();
                                    ralnoTia.Common.MySqlORM.DB.GetGuidRepository<OrderVoidLists>().InsertOrUpdate(order);
                                });
                            }
                            string jsonString = SerializeData(MyEntity);

                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(jsonString, myRequest, myResponse);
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
            }, HTTP_METHOD.POST.ToString());
        }
    }
}
