/*
 * Serves OrderKdsItems over HTTP with six handlers registered in the constructor on one base path:
 * a full list, an equality filter built from the query string, a lookup by OrderId, create, batch
 * update and delete. Most of the logic is in UpdateItems, the PUT handler. It saves each item and
 * its additionals, then recounts the statuses of all items and additionals under one OrderKds
 * header. From those counts it closes or reopens the header and notifies clients through
 * NotifyClient. Like the other handlers, it replies through GZipResponse and turns any exception
 * into a 400 whose body is the message.
 */
using FreeSql;
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using SimpleHTTP.Common;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using ralnoTia.Common;
using ralnoTia.Entity.Order;

namespace ralnoTia.Routes.V1.Orders
{
    public class OrderKdsItemDisplay : BaseRoute
    {
        private string route;

        public OrderKdsItemDisplay()
        {
            route = GetRoutePath(this);

            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    var jsonResult = MySqlORM.DB.Select<OrderKdsItems>()
                        .Where(p => p.Status != -1)
                        .ToList();
                    string json = SerializeData(jsonResult);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(json, 
                        myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, 
                        myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());
            
            // This pattern has a query placeholder, but the handler ignores data and reads
            // myRequest.Url.Query directly.
            Route.Add(route + "?{query}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // field + operator + value
                    string query = myRequest.Url.Query.Remove(0,1).ToLower();
                    
                    // Url.Query starts with '?', which Remove(0,1) strips, and ToLower then
                    // lowercases keys and values alike, so ?Status=1&OrderId=42 becomes
                    // status=1&orderid=42 and text values are compared in lowercase.
                    NameValueCollection dict = HttpUtility.ParseQueryString(query);
                    // NameValueCollection joins repeated keys with commas, so ?status=1&status=2
                    // yields one value "1,2"; a token without '=' comes back under a null key,
                    // which ToDictionary rejects, so the catch answers 400.
                    Dictionary<string, string> myData = dict.Cast<string>()
                        .ToDictionary(k => k, v => dict[v]);

                    // Building JSON filter structure via Newtonsoft.Json.Linq
                    JObject filter = new JObject();
                    
                    // Every query pair becomes an Eq condition and the conditions are joined with
                    // And, so ?status=1&orderid=42 asks for Status = 1 AND OrderId = 42.
                    filter.Add("Logic", "And");

                    JArray filters = new JArray();

                    foreach (KeyValuePair<string, string> kvp in myData)
                    {
                        JObject childFilter = new JObject()
                        {
                            {"Field", kvp.Key},
                            {"Operator", "Eq"},
                            {"Value", kvp.Value}
                        };

                        filters.Add(childFilter);
                    }

                    filter.Add("Filters", filters);
                    
                    // Convert to Instance
                    DynamicFilterInfo filterBSON = JsonConvert.DeserializeObject<DynamicFilterInfo>(filter.ToString());
                    var dbQuery = MySqlORM.DB.Select<OrderKdsItems>();
                    // A bare '?' leaves Filters empty, so the dynamic filter is skipped and the
                    // result matches the plain list route.
                    if (filterBSON.Filters.Count > 0)
                    {
                        // The return value is not reassigned; the select builder keeps the
                        // condition, as it also does for the Status filter below.
                        dbQuery.WhereDynamicFilter(filterBSON);
                    }

                    // The Status -1 exclusion is added after the dynamic filter and applies
                    // whatever the query asks for, so ?status=-1 matches nothing.
                    dbQuery.Where(p => p.Status != -1);
                    
                    var jsonResult = dbQuery.ToList();
                    string json = SerializeData(jsonResult);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(json, 
                        myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, 
                        myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());
            
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Here {id} is an OrderId, and unlike the other reads this one does not drop
                    // rows with Status -1.
                    var jsonResult = MySqlORM.DB.Select<OrderKdsItems>()
                        .Where(_ => _.OrderId == ulong.Parse(data["id"]))
                        .ToList();
                    
                    string json = SerializeData(jsonResult);
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(json, 
                        myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, 
                        myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());

            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream stream = myRequest.InputStream)
                    {
                        using (var reader = new StreamReader(stream, myRequest.ContentEncoding))
                        {
                            string jsonIn = reader.ReadToEnd();
                            
                            OrderKdsItems jsonInDtl = JsonConvert.DeserializeObject<OrderKdsItems>(jsonIn);

                            // Single-object save, as in the additionals route; the saved entity is
                            // echoed back.
                            var jsonOutDtl = MySqlORM.DB.GetGuidRepository<OrderKdsItems>()
                                .InsertOrUpdate(jsonInDtl);

                            string json = SerializeData(jsonOutDtl);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(json, 
                                myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(
                        ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.POST.ToString());
            
            // PUT goes to UpdateItems, which takes a JSON list of items rather than one object and
            // treats {id} as the OrderKds header id.
            Route.Add(route + "/{id}", UpdateItems, HttpMethods.Method.PUT.ToString());
            
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream stream = myRequest.InputStream)
                    {
                        using (var reader = new StreamReader(stream, myRequest.ContentEncoding))
                        {
                            var jsonInMst = new OrderKdsItems();
                            // Only Id is set because Delete().Where(entity) matches on the primary
                            // key; the body is not read and the reply is the affected row count.
                            jsonInMst.Id = uint.Parse(data["id"]);

                            int rowAffected = MySqlORM.DB.Delete<OrderKdsItems>()
                                .Where(jsonInMst)
                                .ExecuteAffrows();
                            
                            string json = SerializeData(rowAffected);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(json, 
                                myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(
                        ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.DELETE.ToString());
        }
        
        /// <summary>
        /// Saves a batch for one OrderKds header, then decides whether that header is finished.
        /// Each save is a separate call, so rows written before an exception stay written while the
        /// client gets a 400.
        /// </summary>
        void UpdateItems(HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data)
        {
            try
            {
                using (Stream stream = myRequest.InputStream)
                {
                    using (var reader = new StreamReader(stream, myRequest.ContentEncoding))
                    {
                        // The path id is parsed before the body is read, so a bad id fails before
                        // anything is saved.
                        uint kdsId = uint.Parse(data["id"]);
                        string jsonIn = reader.ReadToEnd();
                        List<OrderKdsItems> jsonInDtl = JsonConvert.DeserializeObject<List<OrderKdsItems>>(jsonIn);
                        
                        List<OrderKdsItems> jsonOutDtl = new List<OrderKdsItems>();
                        List<ulong> wsId = new List<ulong>();
                        
                        foreach (var item in jsonInDtl)
                        {
                            // An item with KdsId 0 is not saved, but the empty placeholder still
                            // goes into the response, so input [A with KdsId 7, B with KdsId 0]
                            // returns [saved A, blank entry].
                            OrderKdsItems itm = new OrderKdsItems();
                            if (item.KdsId != 0)
                                itm = MySqlORM.DB.GetGuidRepository<OrderKdsItems>().InsertOrUpdate(item);
                            
                            // Additionals are saved even when their item was skipped, and the
                            // saved copies replace the entry's Additionals in the response.
                            if (item.Additionals != null)
                            {
                                List<OrderKdsItemsAdditionals> ad = new List<OrderKdsItemsAdditionals>();
                                foreach (var additional in item.Additionals)
                                {
                                    var add = MySqlORM.DB.GetGuidRepository<OrderKdsItemsAdditionals>()
                                        .InsertOrUpdate(additional);
                                    
                                    ad.Add(add);
                                }
                                itm.Additionals = ad;
                            }
                            
                            jsonOutDtl.Add(itm);
                        }

                        // The header is read after the saves but before any header update, so
                        // kds.Status is its previous state; if no header has this id, kds is null
                        // and a later kds access throws, giving a 400 after the item writes have
                        // already happened.
                        var kds = MySqlORM.DB.Select<OrderKds>()
                            .Where(k => k.Id == kdsId)
                            .ToOne();
                        
                        // Only rows with Status 0 or above are counted, so Status -1 rows neither
                        // block completion nor count toward it.
                        var kdsNotCancel = MySqlORM.DB.Select<OrderKdsItems>()
                            .Where(k => k.KdsId == kdsId)
                            .Where(k => k.Status >= 0)
                            .ToList();
                        var kdsAvailable = MySqlORM.DB.Select<OrderKdsItemsAdditionals>()
                            .Where(k => k.KdsId == kdsId)
                            .Where(k => k.Status >= 0)
                            .ToList();
                        
                        var itemEndedCounter = kdsNotCancel.Count(k => k.Status == 1);
                        var kdsCountai = kdsNotCancel.Count;
                        
                        var itemEndedAdditional = kdsAvailable.Count(k => k.Status == 1);
                        var kdsAva = kdsAvailable.Count;
                        
                        // Finished means every counted item and every counted additional has
                        // Status 1: items 1,1,-1 give 2 of 2, but additionals 1,0 give 1 of 2, so
                        // the header is not finished; with no counted rows at all, 0 equals 0 and
                        // the header closes. Otherwise a header already at Status 1 is reopened
                        // with Status 0, IsCallback 1, StartAt set to now and EndAt cleared, and a
                        // header that is not yet finished is left as it is.
                        if (kdsCountai == itemEndedCounter && kdsAva == itemEndedAdditional)
                        {
                            // end process
                            MySqlORM.DB.Update<OrderKds>()
                                .Set(k => k.Status == 1)
                                .Set(k => k.EndAt == DateTime.Now)
                                .Where(o => o.Id == kdsId)
                                .ExecuteAffrows();   
                        }
                        else if (kds.Status == 1)
                        {
                            // not ended process
                            MySqlORM.DB.Update<OrderKds>()
                                .Set(k => k.Status == 0)
                                .Set(k => k.IsCallback == 1)
                                .Set(k => k.StartAt == DateTime.Now)
                                .Set(k => k.EndAt == null)
                                .Where(o => o.Id == kdsId)
                                .ExecuteAffrows();   
                        }
                        
                        // Clients are notified with this header's id and code 13 on every call
                        // that reaches this point, whether or not the header changed.
                        wsId.Add(kds.Id);
                        NotifyClient(wsId, 13, false);
                        
                        // The response holds the per-item results built in the loop, not a fresh
                        // read from the database.
                        string json = SerializeData(jsonOutDtl);
                        myResponse.WithContentType("application/json");
                        myResponse.WithCORS();
                        myResponse.WithCode(HttpStatusCode.OK);
                        GZipResponse(json, 
                            myRequest, myResponse);
                    }
                }
            }
            catch (Exception ex)
            {
                myResponse.WithContentType("application/json");
                myResponse.WithCORS();
                myResponse.WithCode(HttpStatusCode.BadRequest);
                GZipResponse(
                    ex.Message, myRequest, myResponse);
            }
        }
    }
}
