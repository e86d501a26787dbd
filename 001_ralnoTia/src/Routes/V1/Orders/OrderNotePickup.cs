/*
 * Updates one order's pickup flag. A PUT to the route plus an order id reads an order as JSON and
 * copies only its IsPickup value onto the stored row with that id.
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
    /// <summary>
    /// 点餐
    /// </summary>
    public class OrderNotePickup : BaseRoute
    {
        private string route;
        public OrderNotePickup()
        {
            route = GetRoutePath(this);

            // The {orderId} segment arrives in data and is parsed as uint inside the Where, so a
            // non-numeric id throws and ends in the 400 branch.
            SimpleHttp.Route.Add(route + "/{orderId}", (myRequest, myResponse, data) =>
            {
                try
                {
                    string body;
                    using (Stream receieveStream = myRequest.InputStream)
                    {
                        using (StreamReader readStream = new StreamReader(receieveStream, myRequest.ContentEncoding))
                        {
                            body = readStream.ReadToEnd();
                            // Only IsPickup is taken from the deserialized order; every other
                            // field in the body is ignored.
                            var orderList = JsonConvert.DeserializeObject<OrderLists>(body);
                            ralnoTia.Common.MySqlORM.DB.Update<OrderLists>().
                            Where(o => o.Id == uint.Parse(data["orderId"])).
                            Set(o => o.IsPickup, orderList.IsPickup).
                            ExecuteAffrows();

                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            // Success replies with the plain text "1", sent uncompressed. This
                            // happens even when no row matched the id, because the affected-row
                            // count is discarded.
                            myResponse.AsText("1");
                        }
                    }
                   
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    // Errors send the exception message through GZipResponse instead of AsText.
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HTTP_METHOD.PUT.ToString());

        }
        private static object lockme = new object();
    }
}
