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
                    string s = myRequest.Url.Query.Remove(0, 1).ToLower();
                    var dict = System.Web.HttpUtility.ParseQueryString(s);
                    var queryParams = dict.Cast<string>().ToDictionary(k => k, v => dict[v]);
                    var orderType = Array.Empty<short>();
                    var orderStatus = Array.Empty<short>();
                    var sendStatus = Array.Empty<short>();
                    var paymentMethod = Array.Empty<short>();
                    string cardNum = string.Empty;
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
                    select.Where(o => orderType.Contains(o.OrderType));
                    select.Where(o => orderStatus.Contains(o.OrderStatus));
                    select.Where(o => sendStatus.Contains(o.SendStatus));
                    select.Where(o => paymentMethod.Contains(o.PaymentMethod));
                    select.Where(o => o.IsLoyalty);
                    select.Count(out long total);
                    select.Page(int.Parse(data["page"]), int.Parse(data["perpage"]));
                    var orders = select.ToList();
                    var orderNos = orders.Select(order => order.OrderNo).ToList();

                    var loyaltyPoints = MySqlORM.DB.Select<LoyaltyPointsLogs>()
                        .Where(l => orderNos.Contains(l.OrderNo))
                        .ToList();

                    var orderIds = orders.Select(order => order.Id).ToList();

                    var customers = MySqlORM.DB.Select<Customers>()
                        .IncludeMany(l => l.Address)
                        .Where(c => orderIds.Contains((uint)c.Id))
                        .ToList();

                    var items = orders.Select(order => new
                    {
                        Order = order,
                        Customer = customers.FirstOrDefault(cust => cust.Id == order.CustomerId),
                        LoyaltyPoints = loyaltyPoints.Where(lp => lp.OrderNo == order.OrderNo).Sum(lp => lp.Points)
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
