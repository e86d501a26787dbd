/*
 * Lists order payments in a date window, highest Id first, each with its order and its void and
 * refund lists. The list can be limited to given payment methods and to extra equality filters.
 * The window defaults to today. startDate, endDate and paymentMethod are read specially, and every
 * other key becomes an ANDed equality condition. Parse or query errors give status 400 with the
 * exception message.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using ralnoTia.Common;
using ralnoTia.Entity.Order;

namespace ralnoTia.Routes.V1.Reports
{
    public class ReportPayment : BaseRoute
    {
        string route;
        public ReportPayment()
        {
            route = GetRoutePath(this);

            Route.Add(route + "/filter?{query}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // The leading '?' is stripped and keys and values are lowercased. An empty
                    // query makes Remove throw.
                    var Params = myRequest.Url.Query.Remove(0, 1).ToLower();
                    NameValueCollection dict = HttpUtility.ParseQueryString(Params);
                    Dictionary<string, string> query =
                        dict.Cast<string>().ToDictionary(k => k.Trim(), v => dict[v].Trim());

                    DateTime startDate = DateTime.Now.Date;
                    DateTime endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
                    // Stays null, meaning no method filter, unless a paymentMethod key is present.
                    short[] paymentMethod = null;
                    JObject filter = new JObject();
                    filter.Add("Logic", "And");
                    JArray filters = new JArray();
                    foreach (KeyValuePair<string, string> item in query)
                    {
                        if (item.Key.ToLower() == "startDate".ToLower())
                        {
                            startDate = DateTime.Parse(item.Value);
                        }
                        else if (item.Key.ToLower() == "endDate".ToLower())
                        {
                            //如果時間是00:00:00，就需要算到23:59:59
                            if (DateTime.Parse(item.Value).TimeOfDay == TimeSpan.Parse("00:00:00"))
                            {
                                // Only an exact midnight is treated as a bare day and stretched to
                                // its last second.
                                endDate = DateTime.Parse(item.Value).Date.AddDays(1).AddSeconds(-1);
                            }
                            else
                            {
                                endDate = DateTime.Parse(item.Value);
                            }

                        }
                        else if (item.Key.ToLower() == "paymentMethod".ToLower())
                        {
                            // The codes are pipe-separated, so "1|3" gives {1, 3}. A non-numeric
                            // part throws FormatException and one beyond the short range throws
                            // OverflowException, both ending in 400.
                            paymentMethod = item.Value.Split('|').Select(n => Convert.ToInt16(n)).ToArray();
                        }
                        else
                        {
                            JObject child = new JObject
                    {
                        {"Field",item.Key},
                        {"Operator","EQ"},
                        {"Value",item.Value}
                    };
                            filters.Add(child);
                        }
                    }
                    filter.Add("Filters", filters);

                    var filterInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<FreeSql.Internal.Model.DynamicFilterInfo>(filter.ToString());

                    // Each builder call below discards its return value, so the query relies on
                    // being changed in place. All conditions are ANDed.
                    var qry = MySqlORM.DB.Select<OrderPayments>();

                    if (paymentMethod != null)
                    {
                        qry.Where(p => paymentMethod.Contains(p.PaymentMethod));
                    }

                    qry.Where(d => d.CreatedAt.Between(startDate, endDate));

                    if (filterInfo.Filters.Count > 0)
                    {
                        qry.WhereDynamicFilter(filterInfo);
                    }

                    // Order is loaded per payment, and VoidLists and RefundLists are loaded as
                    // collections, so they are nested in each payment's JSON.
                    qry.Include(p => p.Order);

                    qry.IncludeMany(p => p.VoidLists);
                    qry.IncludeMany(p => p.RefundLists);

                    qry.OrderByDescending(p => p.Id);

                    // No Status condition is applied, so every payment matching the filters is
                    // listed.
                    var list = qry.ToList();

                    string json = SerializeData(list);

                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.OK);
                    GZipResponse(json, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    // The error body is the exception message text, not a serialized object.
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, SimpleHTTP.Common.HttpMethods.Method.GET.ToString());

        }


    }
}
