/*
 * Serves the HTTP endpoints that list, fetch, create, update and delete kitchen display orders
 * (OrderKds) with their items and additionals. Every handler is a lambda added to Route by the
 * constructor, and each one shares the same path base. The GET list handlers load orders from
 * MySqlORM.DB with their item and additional collections, then filter and annotate them in memory
 * before serializing. Printer-specific lists keep only items and additionals routed to the
 * requested printer and attach language rows from CommonCache.LanguageList. Every handler writes a
 * JSON body through GZipResponse and answers 400 with the exception message when parsing or
 * database work throws.
 */
using FreeSql;
using SimpleHttp;
using SimpleHTTP.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Order;
using ralnoTia.GlobalCache;

namespace ralnoTia.Routes.V1.Orders
{
    /// <summary>
    /// Has no methods of its own: its behaviour lives entirely in the handlers the constructor
    /// registers.
    /// </summary>
    public class OrderKdsDisplay : BaseRoute
    {
        /// <summary>
        /// Base path computed once from this class and used as the prefix for every route below, so
        /// all endpoints move together if GetRoutePath changes.
        /// </summary>
        private string route;
        public OrderKdsDisplay()
        {
            // Must run before any Route.Add call, because each registration concatenates onto this
            // value.
            route = GetRoutePath(this);
            Route.Add(route, new HttpAction((myRequest, myResponse, data) =>
            {
                try
                {                        
                    List<OrderKds> objectReturn = new List<OrderKds>();
                    // Returns every order whose Status is not -1, with no printer, deletion or
                    // packer filtering. Items and their additionals are loaded in the same call.
                    List<OrderKds> lstkdsOrder = MySqlORM.DB.Select<OrderKds>()
                        .Where(p=>p.Status!=-1)
                        .IncludeMany(o => o.OrderItemList, then => then.IncludeMany(a => a.Additionals)).ToList();

                    foreach (var kdsOrder in lstkdsOrder)
                    {       
                        // Orders whose item collection is empty are left out of the response
                        // entirely.
                        if(!kdsOrder.OrderItemList.Any())
                        {
                            continue;
                        }

                        List<OrderKdsItems> orderItems = new List<OrderKdsItems>();
                        var hasItemInList = false;
                        foreach (var orderitem in kdsOrder.OrderItemList)
                        {                            
                            // Copies the loaded additionals into a concrete list before the item
                            // is placed in the rebuilt collection that gets serialized.
                            orderitem.Additionals = orderitem.Additionals.ToList();
                            orderItems.Add(orderitem);
                            hasItemInList = true;
                        }
                        kdsOrder.OrderItemList = orderItems;   
                        // The flag is set by any item passing through the loop, so every order
                        // that reached this point is returned.
                        if(hasItemInList)objectReturn.Add(kdsOrder);
                    }

                    string resp = SerializeData(objectReturn);
                    myResponse.WithContentType("application/json")
                        .WithCORS()
                        .WithCode(System.Net.HttpStatusCode.OK);
                    GZipResponse(resp, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json")
                        .WithCORS()
                        .WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }), HttpMethods.Method.GET.ToString());

            // Printer-specific view filtered by packer, status and IsDeleted, all parsed from the
            // path. A non-zero KdsId narrows the result to one order. Any segment that is not a
            // valid number makes Parse throw, which produces the 400 response.
            Route.Add(route + "/kds/{PrinterId}/{KdsId}/{status}/{isDeleted}/{packer}", new HttpAction((myRequest, myResponse, data) =>
            {
                try
                {   
                    List<OrderKds> objectReturn = new List<OrderKds>();
                    uint printerId = uint.Parse(data["PrinterId"]);           
                    uint orderId = uint.Parse(data["KdsId"]);
                    int status = int.Parse(data["status"]);
                    int isDeleted = int.Parse(data["isDeleted"]);
                    int packer = int.Parse(data["packer"]);

                    // Results are ordered by ascending Priority; the rush action in the PUT
                    // handler relies on this by giving an order a lower number.
                    var query = MySqlORM.DB
                        .Select<OrderKds>()
                        .OrderBy(p=>p.Priority)
                        .Where(p=>p.Packer==packer)
                        .Where(p => p.Status == status)
                        .Where(p => p.IsDeleted == isDeleted)
                        ;
                    // Zero means all matching orders; the id condition is added only for a real
                    // id.
                    if (orderId != 0)
                    { 
                        query.Where(p => p.Id == orderId);
                    }

                    List<OrderKds> lstkdsOrder = query.IncludeMany(o => o.OrderItemList,
                            then => then.IncludeMany(a => a.Additionals))
                        .ToList();

                    foreach (var kdsOrder in lstkdsOrder)
                    {       
                        if(!kdsOrder.OrderItemList.Any())
                        {
                            continue;
                        }

                        List<OrderKdsItems> orderItems = new List<OrderKdsItems>();
                        var hasItemInList = false;
                        foreach (var orderitem in kdsOrder.OrderItemList)
                        {                        
                            // Item language rows are looked up with FormSlug fixed at 3, whereas
                            // additionals use their own ItemType as the FormSlug.
                            orderitem.Language = CommonCache.LanguageList.Where(c=> c.RefId == orderitem.ItemId).Where(c=> c.FormSlug == 3).ToList();

                            // The item's PrinterId is a comma-separated list and is treated as
                            // empty when null. For example, "3,5" becomes [3, 5], so it matches
                            // printer 5.
                            List<uint> PrinterLists = (orderitem.PrinterId ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => uint.Parse(s)).ToList();
                            // Items routed to this printer are always kept. Their additionals are
                            // trimmed to those with no printer, ItemType 4, PrinterId "0", or a
                            // list containing this printer.
                            if (PrinterLists.Contains(printerId))
                            {
                                orderitem.Additionals = orderitem.Additionals.Where(a =>
                                {
                                    if (!string.IsNullOrEmpty(a.PrinterId))
                                        return (a.ItemType == 4 || a.PrinterId == "0") ? true : a.PrinterId.Split(',').Select(uint.Parse).Contains(printerId);
                                    return true;
                                }).ToList();
                                orderItems.Add(orderitem);
                                if(orderItems.Any())hasItemInList = true;
                            }
                            else
                            {
                                // Items not routed here are still shown when they carry
                                // additionals for this printer. KdsId is cleared on such an item
                                // before it is serialized.
                                orderitem.KdsId = 0;
                                orderitem.Additionals = orderitem.Additionals.Where(a =>
                                {
                                    if (!string.IsNullOrEmpty(a.PrinterId))
                                        return (a.ItemType == 4) ? true : a.PrinterId.Split(',').Select(uint.Parse).Contains(printerId);
                                    return true;
                                }).ToList();
                                // ItemType 4 additionals survive the filter unconditionally, so
                                // they alone cannot bring a foreign item into the list. At least
                                // one other additional must match.
                                if(orderitem.Additionals.Where(t => t.ItemType != 4).Any())
                                { 
                                    orderItems.Add(orderitem);
                                    hasItemInList = true;
                                }
                            }
                               
                            // This runs for every item, including dropped ones, because the
                            // Language assignment mutates the loaded objects in place.
                            if(orderitem.Additionals.Any())
                            {  
                                foreach (var additional in orderitem.Additionals)
                                {
                                    if (additional == null) continue;
                                    additional.Language = CommonCache.LanguageList.Where(c=> c.RefId == additional.ItemId).Where(c=> c.FormSlug == additional.ItemType).ToList();
                                }
                            }               
                        }
                        // Replaces the loaded collection so the serialized order holds only the
                        // items chosen for this printer.
                        kdsOrder.OrderItemList = orderItems;

                        // Orders left with no item for this printer are omitted.
                        if(hasItemInList)objectReturn.Add(kdsOrder);
                    }

                    string resp = SerializeData(objectReturn);
                    myResponse.WithContentType("application/json")
                        .WithCORS()
                        .WithCode(System.Net.HttpStatusCode.OK);
                    GZipResponse(resp, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json")
                        .WithCORS()
                        .WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }), HttpMethods.Method.GET.ToString());

            // Same printer filtering as the packer route, without a packer condition. When KdsId
            // is non-zero, the status and IsDeleted segments are parsed but not applied, so the
            // order is returned whatever its state.
            Route.Add(route + "/kds/{PrinterId}/{KdsId}/{status}/{isDeleted}", new HttpAction((myRequest, myResponse, data) =>
            {
                try
                {   
                    List<OrderKds> objectReturn = new List<OrderKds>();
                    uint printerId = uint.Parse(data["PrinterId"]);           
                    uint orderId = uint.Parse(data["KdsId"]);
                    int status = int.Parse(data["status"]);
                    int isDeleted = int.Parse(data["isDeleted"]);

                    var query = MySqlORM.DB.Select<OrderKds>()
                        .OrderBy(p=>p.Priority);
                        
                    if (orderId != 0)query.Where(p => p.Id == orderId);
                    if (orderId == 0)
                    {                        
                        // Status 2 selects every order with Status at or below zero instead of an
                        // exact match.
                        if(status == 2)
                        {
                            //作废
                            query.Where(p => p.Status <= 0);                            
                        }
                        else
                        {
                            query.Where(p => p.Status == status);
                        }
                        query.Where(p => p.IsDeleted == isDeleted);
                    }
                    List<OrderKds> lstkdsOrder = query
                    .IncludeMany(o => o.OrderItemList,
                            then => then.IncludeMany(a => a.Additionals))
                        .ToList();

                    foreach (var kdsOrder in lstkdsOrder)
                    {       
                        if(!kdsOrder.OrderItemList.Any())
                        {
                            continue;
                        }

                        List<OrderKdsItems> orderItems = new List<OrderKdsItems>();
                        var hasItemInList = false;
                        foreach (var orderitem in kdsOrder.OrderItemList)
                        {  
                            // Item language rows use FormSlug 3, matching the packer route.
                            orderitem.Language = CommonCache.LanguageList.Where(c=> c.RefId == orderitem.ItemId).Where(c=> c.FormSlug == 3).ToList();

                            // Example: PrinterId null becomes "", which yields an empty list, so
                            // the item takes the else branch.
                            List<uint> PrinterLists = (orderitem.PrinterId ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => uint.Parse(s)).ToList();
                            if (PrinterLists.Contains(printerId))
                            {
                                // Additionals with no PrinterId, ItemType 4, or PrinterId "0" are
                                // kept for a matched item. Others are kept only if their comma
                                // list contains the requested printer.
                                orderitem.Additionals = orderitem.Additionals.Where(a =>
                                {
                                    if (!string.IsNullOrEmpty(a.PrinterId))
                                        return (a.ItemType == 4 || a.PrinterId == "0") ? true : a.PrinterId.Split(',').Select(uint.Parse).Contains(printerId);
                                    return true;
                                }).ToList();
                              
                                orderItems.Add(orderitem);
                                if(orderItems.Any())hasItemInList = true;
                            }
                            else
                            {
                                // The item is shown here only because of its additionals, and its
                                // KdsId is reset to 0 in the response objects.
                                orderitem.KdsId = 0;
                                orderitem.Additionals = orderitem.Additionals.Where(a =>
                                {
                                    if (!string.IsNullOrEmpty(a.PrinterId))
                                        return (a.ItemType == 4) ? true : a.PrinterId.Split(',').Select(uint.Parse).Contains(printerId);
                                    return true;
                                }).ToList();
                                // Only additionals other than ItemType 4 count toward including a
                                // foreign item.
                                if(orderitem.Additionals.Where(t => t.ItemType != 4).Any())
                                { 
                                    orderItems.Add(orderitem);
                                    hasItemInList = true;
                                }
                            }
                               
                            // Language rows for additionals are matched on ItemId with FormSlug
                            // equal to the additional's ItemType.
                            if(orderitem.Additionals.Any())
                            {  
                                foreach (var additional in orderitem.Additionals)
                                {
                                    if (additional == null) continue;
                                    additional.Language = CommonCache.LanguageList.Where(c=> c.RefId == additional.ItemId).Where(c=> c.FormSlug == additional.ItemType).ToList();
                                }
                            }               
                        }
                        // Swaps in the filtered item list before the order is considered for
                        // output.
                        kdsOrder.OrderItemList = orderItems;

                        if(hasItemInList)objectReturn.Add(kdsOrder);
                    }

                    string resp = SerializeData(objectReturn);
                    myResponse.WithContentType("application/json")
                        .WithCORS()
                        .WithCode(System.Net.HttpStatusCode.OK);
                    GZipResponse(resp, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json")
                        .WithCORS()
                        .WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }), HttpMethods.Method.GET.ToString());

            // Fetches one order with items and additionals and no in-memory filtering. When no row
            // matches, the serialized value is whatever SerializeData produces for null.
            Route.Add(route + "/{id}", new HttpAction((myRequest, myResponse, data) =>
            {
                try
                {
                    //通过URL的参数来得到该记录的内容 
                    OrderKds objectReturn = MySqlORM.DB.Select<OrderKds>().Where(ul => ul.Id == ulong.Parse(data["id"])).IncludeMany(o => o.OrderItemList,
                            then => then.IncludeMany(i => i.Additionals)).ToOne();
                    // The id is parsed inside the query expression, so a non-numeric id throws and
                    // is reported as 400.
                    string resp = SerializeData(objectReturn);  
                    myResponse.WithCORS()
                        .WithCode(System.Net.HttpStatusCode.OK);
                    GZipResponse(resp, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json")
                        .WithCORS()
                        .WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }), HttpMethods.Method.GET.ToString());
            //提交数据
            Route.Add(route, new HttpAction((myRequest, myResponse, data) =>
            {
                try
                {
                    // The whole body is read as text and deserialized as an OrderKds before it is
                    // saved.
                    using (Stream inputStream = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(inputStream, myRequest.ContentEncoding))
                        {
                            string results = reader.ReadToEnd();
                            OrderKds postData = Newtonsoft.Json.JsonConvert.DeserializeObject<OrderKds>(results);
                            //保存数据到数据库
                            OrderKds newPosts = MySqlORM.DB.GetGuidRepository<OrderKds>().InsertOrUpdate(postData);
                            string resp = SerializeData(newPosts);
                            myResponse.WithContentType("application/json")
                                .WithCORS()
                                .WithCode(System.Net.HttpStatusCode.OK);
                            GZipResponse(resp, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json")
                        .WithCORS()
                        .WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }), HttpMethods.Method.POST.ToString());

            // PUT actions on one order chosen by the method segment: rush, delete and packer
            // change a single column. Any other value saves the request body. Every branch reports
            // the order id through NotifyClient.
            Route.Add(route + "/{id}/{method}", new HttpAction((myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream inputStream = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(inputStream, myRequest.ContentEncoding))
                        {
                            string results = reader.ReadToEnd();
                            // The body is deserialized in every branch, but only the fallback
                            // branch saves it. Malformed JSON therefore fails even a rush, delete
                            // or packer request.
                            OrderKds postData = Newtonsoft.Json.JsonConvert.DeserializeObject<OrderKds>(results);
                            //保存数据到数据库
                            OrderKds kdsOrder = null; 
                            string resp = "";

                            // Parsed as uint, so a non-numeric or negative id goes straight to the
                            // 400 branch.
                            uint kdsId = uint.Parse(data["id"]);

                            List<ulong> lstIds = new List<ulong>();

                            if (data["method"] == "rush")
                            {
                                // Finds the lowest Priority among orders with Status 0. Placing
                                // the target one below it moves the target ahead of them in the
                                // ascending Priority sort. Example: lowest is 10, so the target
                                // becomes 9.
                                OrderKds thisOrder = MySqlORM.DB.Select<OrderKds>()
                                    .Where(o => o.Status == 0)
                                    .OrderBy(o => o.Priority).First();
                                // With no Status 0 orders, the priority is left unchanged and the
                                // order is simply reloaded.
                                if(thisOrder != null)
                                {
                                    MySqlORM.DB.Update<OrderKds>()
                                        .Set(o => o.Priority == thisOrder.Priority - 1)
                                        .Where(o => o.Id == kdsId).ExecuteAffrows();
                                }
                               
                                kdsOrder = MySqlORM.DB.Select<OrderKds>()
                                        .Where(o => o.Id == kdsId)
                                        .ToOne();
                                
                            }
                            else if (data["method"] == "delete")
                            {
                                // A soft delete: the row stays and IsDeleted becomes 1. The
                                // printer lists then hide it unless they are asked for isDeleted
                                // 1.
                                OrderKds thisOrder = MySqlORM.DB.Select<OrderKds>()
                                        .Where(o => o.Id == kdsId).First();
                                if(thisOrder != null)
                                {
                                    MySqlORM.DB.Update<OrderKds>()
                                        .Set(o => o.IsDeleted == 1)
                                        .Where(o => o.Id == kdsId).ExecuteAffrows();
                                }

                                kdsOrder = MySqlORM.DB.Select<OrderKds>()
                                        .Where(o => o.Id == kdsId)
                                        .ToOne();
                            }
                            else if (data["method"] == "packer")
                            {
                                // Marks the order as handled by the packer by setting Packer to 1,
                                // which moves it into the packer route's packer=1 list.
                                OrderKds thisOrder = MySqlORM.DB.Select<OrderKds>()
                                        .Where(o => o.Id == kdsId).First();
                                if(thisOrder != null)
                                {
                                    MySqlORM.DB.Update<OrderKds>()
                                        .Set(o => o.Packer == 1)
                                        .Where(o => o.Id == kdsId).ExecuteAffrows();
                                }

                                // Reloads after the update so the response reflects the stored
                                // values.
                                kdsOrder = MySqlORM.DB.Select<OrderKds>()
                                        .Where(o => o.Id == kdsId)
                                        .ToOne();
                            }
                            else
                            {
                                // Any other method value saves the posted body by primary key,
                                // regardless of the id in the path.
                                kdsOrder = MySqlORM.DB.GetGuidRepository<OrderKds>().InsertOrUpdate(postData);
                            }
                            
                            // If the id matched no row, kdsOrder is null, reading Id throws, and
                            // the request ends in the 400 branch after any update has already run.
                            lstIds.Add(kdsOrder.Id);
                            // Passes the affected id list to NotifyClient with the code 13 and
                            // false.
                            NotifyClient(lstIds, 13, false);

                            resp = SerializeData(kdsOrder);

                            myResponse.WithContentType("application/json")
                                .WithCORS()
                                .WithCode(System.Net.HttpStatusCode.OK);
                            GZipResponse(resp, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json")
                        .WithCORS()
                        .WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }), HttpMethods.Method.PUT.ToString());
            //删除数据
            Route.Add(route + "/{id}", new HttpAction((myRequest, myResponse, data) =>
            {
                try
                {
                    // The request body is opened but not read; only the path id identifies the
                    // row.
                    using (Stream inputStream = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(inputStream, myRequest.ContentEncoding))
                        {
                            OrderKds obj = new OrderKds();
                            // Only the key is set on this entity; FreeSql's Where(entity) builds
                            // the condition from the primary key, so this deletes at most one row.
                            obj.Id = uint.Parse(data["id"]);
                            //通过URL的参数获取到该记录的参数
                            int intResult = MySqlORM.DB.Delete<OrderKds>().Where(obj).ExecuteAffrows();
                            // The response body is the affected-row count, which is 0 when the id
                            // did not exist.
                            string resp = SerializeData(intResult);
                            myResponse.WithContentType("application/json")
                                .WithCORS()
                                .WithCode(System.Net.HttpStatusCode.OK);
                            GZipResponse(resp, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json")
                        .WithCORS()
                        .WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }), HttpMethods.Method.DELETE.ToString());
        }
    }
}
