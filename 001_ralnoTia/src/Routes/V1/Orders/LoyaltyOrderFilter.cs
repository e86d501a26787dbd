/*
 * Lists orders that have a loyalty id, page by page, each with its customer and the sum of its
 * loyalty points. The constructor registers one GET handler under GetRoutePath's path for this
 * class. Query keys select order type, status, send status and payment method as sets of short
 * codes. After the page of orders is read, two batch queries load the matching point logs and
 * customers, and the three are joined in memory. Results and the unpaged total go out as JSON,
 * with total also in a header, and errors return 400 with the message.
 */
using FreeSql;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static SimpleHTTP.Common.HttpMethods;
using System;
using System.Collections.Generic;
using System.Linq;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Models;
using SimpleHttp;

namespace ralnoTia.Routes.V1.Orders
{
    public class LoyaltyOrderFilter : BaseRoute
    {
        string route = null;
        public LoyaltyOrderFilter()
        {
            route = GetRoutePath(this);
            SimpleHttp.Route.Add(route + "/{page}/{perpage}/filter?{query}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Unlike the other listings, the query is not lowercased, so keys must match
                    // exactly, e.g. orderStatus and not orderstatus.
                    string s = myRequest.Url.Query.Remove(0, 1);
                    var dict = System.Web.HttpUtility.ParseQueryString(s);
                    var queryParams = dict.Cast<string>().ToDictionary(k => k, v => dict[v]);
                    var orderType = Array.Empty<short>();
                    var orderStatus = Array.Empty<short>();
                    var sendStatus = Array.Empty<short>();
                    var paymentMethod = Array.Empty<short>();
                    string cardNum = string.Empty;
                    // Each list key takes comma-separated codes, so orderStatus=1,3 gives [1,3]. A
                    // non-numeric code makes short.Parse throw, and the request returns 400.
                    foreach (var p in queryParams)
                    {
                        if (p.Key == "orderType")
                            orderType = p.Value.Split(',').Select(n => short.Parse(n)).ToArray();

                        if (p.Key == "orderStatus")
                            orderStatus = p.Value.Split(',').Select(n => short.Parse(n)).ToArray();

                        if (p.Key == "sendStatus")
                            sendStatus = p.Value.Split(',').Select(n => short.Parse(n)).ToArray();

                        if (p.Key == "paymentMethod")
                            paymentMethod = p.Value.Split(',').Select(n => short.Parse(n)).ToArray();

                        if (p.Key == "cardNum")
                            cardNum = p.Value;

                    }

                    var select = MySqlORM.DB.Select<OrderLists>();
                    // WhereIf adds each IN condition only when its list is non-empty, so an absent
                    // key leaves that field unfiltered.
                    select.WhereIf(orderType.Length > 0, o => orderType.Contains(o.OrderType));
                    select.WhereIf(orderStatus.Length > 0, o => orderStatus.Contains(o.Status));
                    select.WhereIf(sendStatus.Length > 0, o => sendStatus.Contains(o.SendStatus));
                    // Payment method is stored on OrderPayments, so the matching order ids are
                    // fetched first. Null means no payment filter, while an empty list matches no
                    // orders.
                    var paidOrderIds = paymentMethod.Length > 0 ? MySqlORM.DB.Select<OrderPayments>().Where(p => paymentMethod.Contains(p.PaymentMethod)).ToList(p => p.OrderId) : null;
                    select.WhereIf(paidOrderIds != null, o => paidOrderIds.Contains(o.Id));
                    select.Where(o => o.LoyaltyId != null);
                    // Counted before Page, so total covers every matching order.
                    select.Count(out long total);
                    select.Page(int.Parse(data["page"]), int.Parse(data["perpage"]));
                    var orders = select.ToList();
                    var orderIds = orders.Select(order => order.Id).ToList();

                    // Loads all point logs for the page's orders in one query.
                    var loyaltyPoints = MySqlORM.DB.Select<LoyaltyPointsLogs>()
                        .Where(l => orderIds.Contains((uint)l.OrderId))
                        .ToList();

                    var customerIds = orders.Select(order => order.CustomerId).ToList();

                    var customers = MySqlORM.DB.Select<Customers>()
                        .IncludeMany(l => l.Address)
                        .Where(c => customerIds.Contains(c.Id))
                        .ToList();

                    var items = orders.Select(order => new
                    {
                        Order = order,
                        Customer = customers.FirstOrDefault(cust => cust.Id == order.CustomerId),
                        LoyaltyPoints = loyaltyPoints.Where(lp => lp.OrderId == order.Id).Sum(lp => lp.Point)
                    }).ToList();

                    var result = new { items, total };

                    string json = SerializeData(result);
                    myResponse.WithContentType("application/json").WithCORS().WithHeader("total", total.ToString()).WithCode(System.Net.HttpStatusCode.OK);
                    GZipResponse(json, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, Method.GET.ToString());
        }
    }
}
