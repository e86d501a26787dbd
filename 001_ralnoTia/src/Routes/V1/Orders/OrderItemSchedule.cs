/*
 * Handles a PUT on "{base}/{orderID}" whose body is a JSON list of ItemScheduleModel. Inside one
 * database transaction it saves an OrderScheduled record for the order with Status 0. It then
 * updates each listed OrderItems row: a positive ScheduledTime in minutes sets ScheduledSend to 1
 * and the send time to now plus those minutes, and anything else clears both. It replies with the
 * serialized string "1", or 400 with the exception message on failure.
 */
using Newtonsoft.Json;
using SimpleHttp;
using SimpleHTTP.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Models;

namespace ralnoTia.Routes.V1.Orders
{
    public class OrderItemSchedule : BaseRoute
    {
        private String route;
        public OrderItemSchedule()
        {          
            route = GetRoutePath(this);
            // orderID is parsed inside the transaction delegate, so a non-numeric value throws
            // there. The transaction then does not commit, and the exception reaches the catch.
            Route.Add(route + "/{orderID}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream bodyStream = myRequest.InputStream)
                    {
                        using (var reader = new StreamReader(bodyStream, myRequest.ContentEncoding))
                        {
                            var body = reader.ReadToEnd();
                            List < ItemScheduleModel > items = JsonConvert.DeserializeObject <List < ItemScheduleModel >> (body);
                            // This start value is replaced for each scheduled item, because every
                            // item's time is taken from DateTime.Now at its own loop pass.
                            DateTime scheduledTime = DateTime.Now;

                            MySqlORM.DB.Transaction(delegate {
                                OrderScheduled orderScheduled = new OrderScheduled
                                {
                                    OrderId = uint.Parse(data["orderID"]),
                                    Status = 0
                                };

                                // The record carries only OrderId and Status 0.
                                MySqlORM.DB.GetGuidRepository<OrderScheduled>().InsertOrUpdate(orderScheduled);

                                foreach (var item in items)
                                {
                                    // Zero or negative minutes mean the item is not scheduled.
                                    if (item.ScheduledTime > 0)
                                    {
                                        // For example, ScheduledTime 15 at 10:00 gives a send time
                                        // of 10:15.
                                        scheduledTime = DateTime.Now.AddMinutes(item.ScheduledTime);

                                        // ItemID is passed as the key value, so only that
                                        // OrderItems row is updated.
                                        MySqlORM.DB.Update<OrderItems>(item.ItemID)
                                                    .Set(i => i.ScheduledSend, 1)
                                                    .Set(i => i.ScheduledTime, scheduledTime)
                                                    .ExecuteAffrows();
                                    }
                                    else
                                    {
                                        MySqlORM.DB.Update<OrderItems>(item.ItemID)
                                                    .Set(i => i.ScheduledSend, 0)
                                                    .Set(i => i.ScheduledTime, null)
                                                    .ExecuteAffrows();
                                    }
                                }
                            });

                            

                            // The reply is this constant, whatever number of rows the updates
                            // changed.
                            var result = SerializeData("1");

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
        }
    }
}
