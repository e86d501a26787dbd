/*
 * Answers a GET on the filter path with a JSON boolean saying whether any order matches the query
 * string. The query is lowercased and split into parameters. Four known keys carry pipe-separated
 * lists of short codes and narrow the order query directly. Every other key becomes an equality
 * condition in a FreeSql dynamic filter. Payment method is matched through OrderPayments by
 * collecting the order ids of matching payments. All conditions are joined with AND, and any
 * failure answers 400 with the exception message.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using SimpleHTTP.Common;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Web;
using static ralnoTia.Common.MySqlORM;
using ralnoTia.Entity.Order;
using static FreeSql.Internal.GlobalFilter;

namespace ralnoTia.Routes.V1.Orders
{
    public class OrderFilters : BaseRoute
    {
        string route;
        public OrderFilters()
        {
            route = GetRoutePath(this);
            
                Route.Add($"{route}/filter?{{query}}", (request, response, data) =>
                {
                    try
                    {
                        // Remove drops the leading question mark. Lowercasing the whole string
                        // also lowercases the values and the field names passed to the dynamic
                        // filter.
                        var queryString = request.Url.Query.Remove(0, 1).ToLower();
                        // ParseQueryString joins repeated keys with commas, so status=1&status=2
                        // yields "1,2", which Int16.Parse rejects. Lists must use the pipe form,
                        // status=1|2.
                        NameValueCollection queryParameters = HttpUtility.ParseQueryString(queryString);
                        //NameValueCollection didn't implement IEnumerable<KeyValuePair<string,string>>
                        Dictionary<string, string> dict = queryParameters.Cast<string>()
                                                               .ToDictionary(k => k, v => queryParameters[v]);

                        short[] orderType = null;
                        short[] orderStatus = null;
                        short[] sendStatus = null;
                        short[] paymentMethod = null;
                        JObject obj = new JObject();
                        obj.Add("Logic", "And");
                        JArray myArray = new JArray();
                        // Keys are compared in lowercase, so orderType, OrderType and ordertype
                        // all take the same branch. An array left null below means its key was
                        // absent, and it adds no condition.
                        foreach (KeyValuePair<string, string> arr in dict)
                        {
                            if (arr.Key.ToLower() == "orderType".ToLower())
                            {
                                // Example: orderType=1|3 gives {1, 3}. An empty item such as 1||3,
                                // or a number outside the short range, makes Int16.Parse throw.
                                orderType = arr.Value.Split('|').Select(n => Int16.Parse(n)).ToArray();
                            }
                            else if (arr.Key.ToLower() == "Status".ToLower())
                            {
                                orderStatus = arr.Value.Split('|').Select(n => Int16.Parse(n)).ToArray();
                            }
                            else if (arr.Key.ToLower() == "sendStatus".ToLower())
                            {
                                sendStatus = arr.Value.Split('|').Select(n => Int16.Parse(n)).ToArray();
                            }
                            else if (arr.Key.ToLower() == "paymentMethod".ToLower())
                            {
                                paymentMethod = arr.Value.Split('|').Select(n => Int16.Parse(n)).ToArray();
                            }
                            else
                            {
                                // An unrecognised key is matched by equality on the column of that
                                // name, and the "Logic": "And" added above joins these conditions.
                                JObject ob = new JObject
                                {
                                    {"Field", arr.Key },
                                    {"Operator", "EQ" },
                                    {"Value", arr.Value }
                                };
                                myArray.Add(ob);
                            }

                        }

                        obj.Add("Filters", myArray);

                        // json 字符串反序列化
                        var filters = JsonConvert.DeserializeObject<FreeSql.Internal.Model.DynamicFilterInfo>(obj.ToString());
                        var orders = DB.Select<OrderLists>();
                        if (orderType != null)
                        {
                            // The result of Where is discarded, so this relies on FreeSql adding
                            // each condition to the same select builder.
                            orders.Where(o => orderType.Contains(o.OrderType));
                        }
                        if (orderStatus != null)
                        {
                            orders.Where(o => orderStatus.Contains((short)o.Status));
                        }
                        if (sendStatus != null)
                        {
                            orders.Where(o => sendStatus.Contains((short)o.SendStatus));
                        }
                        if (paymentMethod != null)
                        {
                            // This runs a separate query first and loads every order id paid with
                            // one of the listed methods. An order with no such payment then drops
                            // out of the result.
                            var paidOrderIds = DB.Select<OrderPayments>().Where(p => paymentMethod.Contains(p.PaymentMethod)).ToList(p => p.OrderId);
                            orders.Where(o => paidOrderIds.Contains(o.Id));
                        }
                        // With no generic keys the Filters array is empty, and the dynamic filter
                        // is skipped.
                        if (filters.Filters.Count > 0)
                        {
                            orders.WhereDynamicFilter(filters);
                        }
                        // Only existence is checked, so no order rows are sent back.
                        bool any = orders.Any();
                        var retultObj = SerializeData(any);
                        response.WithContentType("application/json");
                        response.WithCORS();
                        response.WithCode(HttpStatusCode.OK);
                        GZipResponse(retultObj, request, response);
                    }
                    catch (Exception e)
                    {
                        response.WithContentType("application/json");
                        response.WithCORS();
                        response.WithCode(HttpStatusCode.BadRequest);
                        GZipResponse(e.Message, request, response);
                    }

                }, HttpMethods.Method.GET.ToString());
            
        }
    }
}
