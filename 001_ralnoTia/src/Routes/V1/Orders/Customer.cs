/*
 * Registers HTTP handlers for customer records: a paged, filtered listing, a fetch by id, create
 * and update through an upsert, and delete. All handlers are added in the constructor under the
 * path GetRoutePath returns for this class, so they exist once an instance is built. Each handler
 * reads and writes through MySqlORM.DB, turns its result into JSON with SerializeData and writes
 * it through GZipResponse. Any exception is caught and its message is sent back with status 400
 * instead.
 */
using FreeSql;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static SimpleHTTP.Common.HttpMethods;
using System;
using System.Linq;
using System.Linq.Expressions;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Models;
using SimpleHttp;

namespace ralnoTia.Routes.V1.Orders
{
    public class Customer : BaseRoute
    {
        /// <summary>
        /// Base path for every handler below, set once in the constructor before any route is
        /// added.
        /// </summary>
        string route = null;
        public Customer()
        {
            route = GetRoutePath(this);
            // Listing route: page and perpage come from the path and filters from the query
            // string. The keys startdate, enddate and phone are handled specially, and every other
            // key becomes an exact-match filter.
            SimpleHttp.Route.Add(route + "/{page}/{perpage}/filter?{query}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Drops the leading '?' and lowercases the whole query, so keys and values
                    // reach the filters in lower case. An empty query makes Remove throw, which
                    // the catch turns into a 400.
                    string s = myRequest.Url.Query.Remove(0, 1).ToLower();
                    var dict = System.Web.HttpUtility.ParseQueryString(s);
                    // Flattens the NameValueCollection into a dictionary. A key given twice
                    // arrives as one comma-joined value, e.g. a=1&a=2 gives "1,2".
                    var queryParams = dict.Cast<string>().ToDictionary(k => k, v => dict[v]);
                    // The default range runs from 00:00:00 to 23:59:59 today, but it is applied
                    // only when a date key appears (isDateQuery).
                    DateTime startDate = DateTime.Now.Date;
                    DateTime endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
                    string Phone = "";
                    bool isDateQuery = false;
                    JObject filter = new JObject();
                    filter.Add("Logic", "And");
                    JArray jArray = new JArray();
                    foreach (var d in queryParams)
                    {
                        if (d.Key.ToLower() == "startDate".ToLower())
                        {
                            isDateQuery = true;
                            startDate = DateTime.Parse(d.Value);
                        }
                        else if (d.Key.ToLower() == "endDate".ToLower())
                        {
                            isDateQuery = true;
                            // An end date with no time part parses as midnight, so it is widened
                            // to 23:59:59 of that day to cover the whole day. An end date with an
                            // explicit time is used as given.
                            if (DateTime.Parse(d.Value).TimeOfDay == TimeSpan.Parse("00:00:00"))
                            {
                                endDate = DateTime.Parse(d.Value).Date.AddDays(1).AddSeconds(-1);
                            }
                            else
                            {
                                endDate = DateTime.Parse(d.Value);
                            }
                        }
                        else if (d.Key.ToLower() == "phone".ToLower())
                        {
                            Phone = d.Value;
                        }
                        else
                        {
                            // Any other key is an equality condition on the field of that name,
                            // combined with the others by the And logic set above.
                            JObject j = new JObject
                        {
                            { "Field", d.Key },
                            { "Operator", "EQ" },
                            { "Value", d.Value }
                        };
                            jArray.Add(j);
                        }

                    }
                    filter.Add("Filters", jArray);
                    // Round-trips the JObject through JSON to get FreeSql's DynamicFilterInfo,
                    // which WhereDynamicFilter consumes.
                    var dyFilter = JsonConvert.DeserializeObject<FreeSql.Internal.Model.DynamicFilterInfo>(filter.ToString());
                    var select = MySqlORM.DB.Select<Customers>();
                    if (string.IsNullOrEmpty(Phone) == false)
                    {
                        // Matches phones that begin or end with the given digits, e.g. 555 finds
                        // numbers with 555 at either end.
                        select.Where(c => c.Phone.StartsWith(Phone) || c.Phone.EndsWith(Phone));
                    }
                    if (isDateQuery)
                    {
                        // CreatedAt must fall inside the inclusive range. If only startdate is
                        // given, endDate stays at the end of today.
                        select.Where(d => d.CreatedAt.Between(startDate, endDate));
                    }

                    // Skipped when only special keys were sent, because the filter list is then
                    // empty.
                    if (dyFilter.Filters.Count > 0)
                    {
                        select.WhereDynamicFilter(dyFilter);
                    }
                    select.IncludeMany(c => c.Address);
                    // Counts all matching rows before paging, so total is the full result size
                    // while List holds only one page.
                    select.Count(out long total);

                    // A perpage of 0 or less skips paging and returns every match. Non-numeric
                    // page values throw and yield a 400.
                    if (int.Parse(data["perpage"]) > 0)
                    {
                        select.Page(int.Parse(data["page"]), int.Parse(data["perpage"]));
                    }
                    // FreeSql builds the SQL only at ToList, so this ordering still applies to the
                    // paged query, with the highest Id first.
                    select.OrderByDescending(c => c.Id);
                    var items = select.ToList();
                    // Wraps the page of rows and the unpaged count in ListPageModel for the
                    // response body.
                    var nlist = new ListPageModel();
                    nlist.List = items;
                    nlist.Count = total;

                    string json = SerializeData(nlist);
                    myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.OK);
                    GZipResponse(json, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, Method.GET.ToString());



            // Fetches one customer by numeric id with its addresses loaded. A non-numeric id makes
            // ulong.Parse throw and returns 400.
            SimpleHttp.Route.Add(route+"/{id}", (myRequest, myResponse, data) =>
            {

                try
                {
                    var customer = MySqlORM.DB.Select<Customers>().Where(ul => ul.Id == ulong.Parse(data["id"])).IncludeMany(c => c.Address).ToOne();
                    string json = SerializeData(customer);
                    myResponse.WithCORS().WithCode(System.Net.HttpStatusCode.OK);
                    GZipResponse(json, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, Method.GET.ToString());
            // Create route: the body is a JSON customer with an Address list. The customer is
            // upserted first so that its Id is known.
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var body = myRequest.InputStream)
                    {
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            string requestBody = reader.ReadToEnd();
                            Customers customer = JsonConvert.DeserializeObject<Customers>(requestBody);
                            // InsertOrUpdate returns the stored entity, whose Id is then copied
                            // into each address as Pid.
                            var resultCustomer = MySqlORM.DB.GetGuidRepository<Customers>().InsertOrUpdate(customer);
                            // Each address is upserted separately after its Pid is set, which
                            // links it to the customer.
                            foreach (var item in customer.Address) {
                                item.Pid = resultCustomer.Id;
                                MySqlORM.DB.GetGuidRepository<CustomerAddress>().InsertOrUpdate(item);
                            }
                            string json = SerializeData(resultCustomer);
                            myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.OK);
                            GZipResponse(json, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, Method.POST.ToString());
            // Same steps as the POST handler. The {id} path value is not read, so the customer and
            // its addresses are matched by the keys in the body.
            SimpleHttp.Route.Add(route+"/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var body = myRequest.InputStream)
                    {
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            string requestBody = reader.ReadToEnd();
                            Customers customer = JsonConvert.DeserializeObject<Customers>(requestBody);
                            var resultCustomer = MySqlORM.DB.GetGuidRepository<Customers>().InsertOrUpdate(customer);
                            foreach (var item in customer.Address)
                            {
                                item.Pid = resultCustomer.Id;
                                MySqlORM.DB.GetGuidRepository<CustomerAddress>().InsertOrUpdate(item);
                            }
                            string json = SerializeData(resultCustomer);
                            myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.OK);
                            GZipResponse(json, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, Method.PUT.ToString());

            // Delete route: removes the customer with the path id, then every address whose Pid
            // equals that id.
            SimpleHttp.Route.Add(route+"/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var body = myRequest.InputStream)
                    {
                        using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            Customers customer =new Customers();
                            // Only Id is set, so Where(customer) below matches the row by this key
                            // value.
                            customer.Id = uint.Parse(data["id"]);
                           
                            int resultCustomer = MySqlORM.DB.Delete<Customers>().Where(customer).ExecuteAffrows();
                            MySqlORM.DB.Delete<CustomerAddress>().Where(c => c.Pid == customer.Id).ExecuteAffrows();

                            // The response body is the number of customer rows deleted, which is 0
                            // when the id did not exist.
                            string json = SerializeData(resultCustomer);
                            myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.OK);
                            GZipResponse(json, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, Method.DELETE.ToString());
        }

    }
}
