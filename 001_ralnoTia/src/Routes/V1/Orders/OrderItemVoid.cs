/*
 * Voids order items from a POST body holding a JSON list of OrderVoidLists. The user id comes from
 * the Authorization header through JWT_Token.GetToken. In one transaction, each void record is
 * stamped with that operator and saved, and the live kitchen item with the same OrderItemId is
 * found. A void of the item's full quantity marks that item and its additionals with Status -1. A
 * partial void lowers the item's quantity and adds a separate Status -1 row for the voided part.
 * After commit, the touched KdsIds and the order are notified, and the last saved void record is
 * returned.
 */
using FreeSql;
using Newtonsoft.Json;
using SimpleHttp;
using SimpleHTTP.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Order;

namespace ralnoTia.Routes.V1.Orders
{
    public class OrderItemVoid : BaseRoute
    {
        private String route;
        public OrderItemVoid()
        {          
            route = GetRoutePath(this);
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream bodyStream = myRequest.InputStream)
                    {
                        using (var reader = new StreamReader(bodyStream, myRequest.ContentEncoding))
                        {
                            // The user id string is parsed as UInt32 for each order inside the
                            // transaction, so a bad value rolls the whole batch back to a 400.
                            String token = myRequest.Headers.Get("Authorization");
                            String userID = JWT_Token.GetToken(token);
                            var body = reader.ReadToEnd();
                            List<OrderVoidLists> orders = JsonConvert.DeserializeObject<List<OrderVoidLists>>(body);
                            // myEntity ends up holding the last saved void. With an empty list it
                            // stays null, so the dereference below throws and gives a 400 after
                            // the KDS notification has already been sent.
                            OrderVoidLists myEntity = null;
                            List<ulong> kdsId = new List<ulong>();

                            MySqlORM.DB.Transaction(delegate ()
                            {
                                foreach (var order in orders)
                                {
                                    order.OperatorId = UInt32.Parse(userID);
                                    myEntity = MySqlORM.DB.GetGuidRepository<OrderVoidLists>().InsertOrUpdate(order);                             

                                    // ToOne takes a single match among rows with Status 0 or
                                    // above, so rows already voided (-1) are never picked again.
                                    var item = MySqlORM.DB.Select<OrderKdsItems>()
                                                        .Where(i => i.OrderItemId == order.OrderItemId)
                                                        .Where(i => i.Status >= 0)
                                                        .ToOne();

                                    if (item != null)
                                    {
                                        // For example, kitchen quantity 3 with a void of 3 marks
                                        // both the item and its additionals -1. A void of 1 leaves
                                        // the item at 2 and adds a new row of 1 with Status -1.
                                        if (item.Quantity == order.Quantity)
                                        {
                                            MySqlORM.DB.Update<OrderKdsItems>()
                                                  .Where(o => o.Id == item.Id)
                                                  .Set(i => i.Status == -1)
                                                  .ExecuteAffrows();

                                            MySqlORM.DB.Update<OrderKdsItemsAdditionals>()
                                                      .Where(o => o.ParentId == item.Id)
                                                      .Set(i => i.Status == -1)
                                                      .ExecuteAffrows();
                                        }
                                        else
                                        {
                                            // This Set form writes Quantity minus the voided
                                            // amount back into Quantity.
                                            MySqlORM.DB.Update<OrderKdsItems>()
                                                  .Where(o => o.Id == item.Id)
                                                  .Set(i => i.Quantity - order.Quantity)
                                                  .ExecuteAffrows();

                                            // This is the same object as item, not a copy. KdsId
                                            // is left untouched, which is why item.KdsId can still
                                            // be read below.
                                            OrderKdsItems kdsItems = item;
                                            kdsItems.Quantity = order.Quantity;
                                            // With Id reset to 0, the voided part is stored as its
                                            // own row.
                                            kdsItems.Id = 0;
                                            kdsItems.Status = -1;
                                            MySqlORM.DB.GetRepository<OrderKdsItems>().InsertOrUpdate(kdsItems);
                                        }

                                        // KdsId is read with Value, so an item with no KdsId
                                        // throws and rolls back the transaction. A KdsId touched
                                        // by several voids is added once for each.
                                        kdsId.Add(item.KdsId.Value);
                                    }
                                }
                            });

                            // Both notifications run only after the transaction has committed.
                            NotifyClient(kdsId, 13, false);
                            NotifyClient(myEntity.OrderId, null, myEntity.OperatorId.Value, 1);

                            var result = SerializeData(myEntity);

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
        }
    }
}
