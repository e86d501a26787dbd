/*
 * Handles a POST that prints the items of one order routed to one KDS on a chosen printer. The URL
 * carries the order, KDS and printer ids. The work runs on a background task, which loads the
 * order's KDS item ids, then the matching order items with their additionals and category links,
 * then the station from the StationID header. It then constructs a KitchenTemplate from them. The
 * response is 200 with an empty body as soon as the task starts, and anything that stops printing
 * inside the task only ends it silently.
 */
using FreeSql;
using Newtonsoft.Json;
using SimpleHTTP;
using SimpleHttp;
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.GlobalCache;
using ralnoTia.Models;
using ralnoTia.PrintTemplate;

namespace ralnoTia.Routes.V1.Print
{
    public class PrintKDS : BaseRoute
    {
        private string route;

        public PrintKDS()
        {
            route = GetRoutePath(this);
            Route.Add(route + "/{orderId}/{kdsId}/{printerId}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var sr1 = myRequest.InputStream)
                    {
                        using (var sr = new System.IO.StreamReader(sr1, myRequest.ContentEncoding))
                        {
                            // A non-numeric OperatorID header throws before the task starts, which
                            // is one way this route answers 400.
                            var myOperatorId = myRequest.Headers.Get("OperatorID") == null ? 0 : UInt32.Parse(myRequest.Headers.Get("OperatorID"));
                            Task.Run(() =>
                             {
                                 // Only the OrderItemId of each KDS row is kept. A non-numeric
                                 // orderId or kdsId segment throws inside the task, and an order
                                 // with no items for this KDS prints nothing.
                                 var kdsItems = MySqlORM.DB.Select<OrderKdsItems>().Where(ul=>ul.OrderId == UInt64.Parse(data["orderId"])).Where(k => k.KdsId == UInt64.Parse(data["kdsId"])).ToList(i => i.OrderItemId);
                                 if (!kdsItems.Any())
                                     return;
                                 OrderListModel orderListModel = new OrderListModel();

                                 var myOrder = MySqlORM.DB.Select<OrderLists>().Where(ul=>ul.Id == UInt64.Parse(data["orderId"])).ToOne();
                                 orderListModel.Order = myOrder;

                                 // Items must be both in the KDS list and on the same order,
                                 // sorted by Course, then Sort. Additionals are limited to those
                                 // whose ParentId is the item's Id.
                                 var items = MySqlORM.DB.Select<OrderItems>().Where(item => kdsItems.Contains(item.Id)).Where(item => item.OrderId == myOrder.Id).OrderBy(s => s.Course).OrderBy(s => s.Sort)
                                                .IncludeMany(item => item.Additionals.Where(additonal => additonal.ParentId == item.Id))
                                                .IncludeMany(t => t.CategoriesToItems)
                                            .ToList();
                                 if (items.Count == 0)
                                     return;
                                 
                                 // The station is read from the request headers inside the task; a
                                 // missing header or unknown station ends the task without
                                 // printing.
                                 var stationID = myRequest.Headers.Get("StationID");
                                 SettingStationLists myStation = null;

                                 if (stationID == null)
                                 {
                                     return;
                                 }

                                 myStation = MySqlORM.DB.Select<SettingStationLists>().Where(s => s.Id == uint.Parse(stationID)).ToOne();

                                 if (myStation == null)
                                 {
                                     return;
                                 }

                                 orderListModel.Station = myStation;

                                 try
                                 {
                                     // The printer is taken from the cache by the printerId
                                     // segment. First throws when no entry matches, and the empty
                                     // catch below turns that into no print.
                                     var kitchenPrinterResult = SettingListCache.SettingPrinterLists.Where(p => p.Id == UInt64.Parse(data["printerId"]));
                                     var printer = kitchenPrinterResult.First();

                                     if (printer != null)
                                     {

                                         orderListModel.Items = items;
                                         if (orderListModel.Items.Count() == 0)
                                             return;
                                         // The template receives the order, its station and the
                                         // filtered items together in orderListModel.
                                         KitchenTemplate kitchenTemplate = new KitchenTemplate(orderListModel, printer, false);

                                     }
                                 }
                                 catch
                                 {
                                 }
                            });

                            // Status 200 is sent without waiting for the task, so it does not mean
                            // anything was printed.
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            myResponse.AsText("", "text/html");
                        }
                        
                    }
                }
                catch (Exception e)
                {
                    // Only failures before Task.Run, such as a bad OperatorID header, reach this
                    // 400 response.
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, SimpleHTTP.Common.HttpMethods.Method.POST.ToString());
        }
    }
}
