/*
 * Serves the order HTTP endpoints: paged and filtered listing, fetching one order with its items,
 * additionals and cached language rows, saving an order with its whole item tree, and deleting an
 * order. The constructor builds the sync service and binds each handler to its route, so it must
 * run before any request arrives. Upsert is the central path: it refuses locked orders, assigns a
 * ticket number and reconciles items and additionals inside one database transaction, then sets
 * the send status. After that it updates KDS rows, queues cloud sync, adjusts menu stock in the
 * background and notifies clients. Every handler answers through GZipResponse, and any exception
 * becomes a 400 whose body is the exception message.
 */
using FreeSql;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using uServe.Utils;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Menus;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Entity.Setting;
using ralnoTia.GlobalCache;
using ralnoTia.Models;
using SimpleHTTP.Common;
using ralnoTia.Sync.Services;
using ralnoTia.Sync.Repositories;
using ralnoTia.Sync.Clients;
using ralnoTia.Entity.Sync;
using ralnoTia.Sync.Interfaces;

namespace ralnoTia.Routes.V1.Orders
{
    public partial class OrderList : BaseRoute
    {
        private string route;
        /// <summary>
        /// Built once per instance in the constructor; only Upsert uses it, to queue a saved order
        /// for cloud sync.
        /// </summary>
        private readonly OrderSyncService _syncService;

        public OrderList()
        {
            // Base path shared by all five registrations below; each variant appends its own
            // suffix to it.
            route = GetRoutePath(this);
            
            // Initialize sync service
            var repository = new SyncRepository();
            var apiClient = new OrderCloudClient(null, null);
            _syncService = new OrderSyncService(repository, apiClient);
            
            // The {page}, {perpage}, {id} and {query} placeholders reach the handlers as keys of
            // the data dictionary, which is why the handlers read data["page"], data["id"] and
            // data["query"].
            SimpleHttp.Route.Add($"{route + "/{page}/{perpage}"}", Orders, SimpleHTTP.Common.HttpMethods.Method.GET.ToString());
            SimpleHttp.Route.Add($"{route + "/filter?{query}"}",  GetOrdersWithFilter, SimpleHTTP.Common.HttpMethods.Method.GET.ToString());
            SimpleHttp.Route.Add($"{route + "/{id}"}", GetOrderbyId, SimpleHTTP.Common.HttpMethods.Method.GET.ToString());
            SimpleHttp.Route.Add($"{route}", Upsert, SimpleHTTP.Common.HttpMethods.Method.POST.ToString());
            SimpleHttp.Route.Add($"{route + "/{id}"}", Delete, SimpleHTTP.Common.HttpMethods.Method.DELETE.ToString());

        }

        /// <summary>
        /// Brings menu stock in line with an order edit by comparing the order's lines before and
        /// after the save, matched on the order-line Id rather than the menu ItemId. Only menu
        /// items with Inventory == 1 are changed, and the affected-row counts are discarded. For
        /// example, a line that held 3 and now holds 5 takes 2 more from stock, while a line
        /// dropped from the order puts its 3 back.
        /// </summary>
        private static void DeductInventory(List<OrderItems> orderOldItems, List<OrderItems> orderNewitems)
        {
            //扣减库存
            if (orderOldItems == null || !orderOldItems.Any())
            {
                // With no earlier lines, as for a brand-new order whose itemsList stays empty,
                // each new line consumes its full quantity.
                foreach (OrderItems item in orderNewitems)
                {
                    // FreeSql turns an arithmetic Set expression into "Quantity = Quantity - n" in
                    // SQL, so the stock is decremented in the database rather than overwritten
                    // with a value read earlier.
                    int affectRows = MySqlORM.DB.Update<MenuItems>().Set(i => i.Quantity - item.Quantity).Where(i => i.Inventory == 1).Where(i => i.Id == item.ItemId).ExecuteAffrows();
                }
            }
            else
            {
                // An earlier line with no counterpart in the new list was removed from the order,
                // so its whole quantity is returned to stock.
                foreach (OrderItems oldItem in orderOldItems)
                {
                    OrderItems newItem = orderNewitems.FirstOrDefault(n => n.Id == oldItem.Id);
                    if (newItem == null)
                    {
                        int affectRows = MySqlORM.DB.Update<MenuItems>().Set(i => i.Quantity + oldItem.Quantity).Where(i => i.Inventory == 1).Where(i => i.Id == oldItem.ItemId).ExecuteAffrows();
                    }
                }
                foreach (OrderItems newItem in orderNewitems)
                {
                    OrderItems oldItem = orderOldItems.FirstOrDefault(o => o.Id == newItem.Id);
                    if (oldItem != null)
                    {
                        // Diff is signed: new 2 against old 5 gives -3, and subtracting -3 adds 3
                        // back to stock. A zero diff skips the update entirely.
                        int Diff = newItem.Quantity - oldItem.Quantity;
                        if (Diff != 0)
                        {
                            int affectRows = MySqlORM.DB.Update<MenuItems>().Set(i => i.Quantity - Diff).Where(i => i.Inventory == 1).Where(i => i.Id == newItem.ItemId).ExecuteAffrows();
                        }
                    }
                    else
                    {
                        // A line that exists only in the new list was added in this save and takes
                        // its full quantity from stock.
                        int affectRows = MySqlORM.DB.Update<MenuItems>().Set(i => i.Quantity - newItem.Quantity).Where(i => i.Inventory == 1).Where(i => i.Id == newItem.ItemId).ExecuteAffrows();
                    }
                }
            }
        }

        private void Orders(
            HttpListenerRequest myRequest,
            HttpListenerResponse myResponse,
            Dictionary<string, string> data
            )
        {
            // FreeSql's Page takes a 1-based page number and a page size, so page=2 with
            // perpage=20 returns rows 21–40. No ordering clause is given, so the row order is
            // whatever the database returns.
            try
            {
                List<OrderLists> myData;

                myData = MySqlORM.DB.Select<OrderLists>()
                    .Count(out long total)
                    .Page(int.Parse(data["page"]), int.Parse(data["perpage"]))
                    .ToList();

                string json = this.SerializeData(myData);

                myResponse
                    .WithContentType("application/json")
                    .WithCORS()
                    .WithCode(HttpStatusCode.OK);

                GZipResponse(json, myRequest, myResponse);
            }
            catch (Exception ex)
            {

                // A non-numeric page or perpage makes int.Parse throw, and that exception lands
                // here as a 400 whose body is the exception message.
                myResponse
                    .WithContentType("application/json")
                    .WithCORS()
                    .WithCode(HttpStatusCode.BadRequest);

                GZipResponse(ex.Message, myRequest, myResponse);
            }

        }

        /// <summary>
        /// Orders whose fields equal the query parameters (name=value, every one must match), newest first.
        /// </summary>
        private void GetOrdersWithFilter(
            HttpListenerRequest myRequest,
            HttpListenerResponse myResponse,
            Dictionary<string, string> data
            )
        {
            try
            {
                // The raw query text is parsed as name=value pairs. For a repeated name, the
                // collection indexer joins all its values with commas into one string.
                var query = System.Web.HttpUtility.ParseQueryString(data["query"]);
                JArray filters = new JArray();
                foreach (string key in query)
                {
                    // Each pair becomes an equality test on the field of that name, and every
                    // value is passed as a string.
                    filters.Add(new JObject { { "Field", key }, { "Operator", "Eq" }, { "Value", query[key] } });
                }
                // The filter tree is built as JSON and then converted, so its shape must match
                // FreeSql's DynamicFilterInfo: a Logic value and a Filters array of
                // Field/Operator/Value entries.
                var dfi = new JObject { { "Logic", "And" }, { "Filters", filters } }.ToObject<FreeSql.Internal.Model.DynamicFilterInfo>();

                List<OrderLists> myData = MySqlORM.DB.Select<OrderLists>()
                    .WhereDynamicFilter(dfi)
                    .OrderByDescending(o => o.Id)
                    .ToList();

                string json = this.SerializeData(myData);

                myResponse
                    .WithContentType("application/json")
                    .WithCORS()
                    .WithCode(HttpStatusCode.OK);

                GZipResponse(json, myRequest, myResponse);
            }
            catch (Exception ex)
            {
                myResponse
                    .WithContentType("application/json")
                    .WithCORS()
                    .WithCode(HttpStatusCode.BadRequest);

                GZipResponse(ex.Message, myRequest, myResponse);
            }
        }

        /// <summary>
        /// Returns one order together with its loyalty record, point list, lines and per-line
        /// additionals. Language rows for the lines and additionals come from the in-memory
        /// CommonCache.
        /// </summary>
        private void GetOrderbyId(
            HttpListenerRequest myRequest,
            HttpListenerResponse myResponse,
            Dictionary<string, string> data
        )
        {
            try
            {
                uint operatorID = myRequest.Headers.Get("OperatorID") == null ? 0 : uint.Parse(myRequest.Headers.Get("OperatorID"));

                OrderListModel items = null;
                // The id comes from the route and goes through ulong.Parse, so a non-numeric id
                // throws and the request ends with a 400.
                var myOrder = MySqlORM.DB.Select<OrderLists>()
                    .Where(ul => ul.Id == ulong.Parse(data["id"]))
                    .Include(o => o.Loyalty)
                    .IncludeMany(o => o.PointList)
                    .ToOne();

                if (myOrder != null)
                {
                    items = new OrderListModel();
                    items.Order = myOrder;
                    List<OrderItems> itemsList = new List<OrderItems>();
                    // Lines and additionals are each loaded with one query for the whole order,
                    // and the additionals are then grouped under their lines in memory through
                    // ParentId.
                    List<OrderItems> myItems = MySqlORM.DB.Select<OrderItems>().Where(item => item.OrderId == myOrder.Id).ToList();
                    List<OrderItemAdditionals> myAdditionals = MySqlORM.DB.Select<OrderItemAdditionals>().Where(additonal => additonal.OrderId == myOrder.Id).ToList();
                    foreach (OrderItems item in myItems)
                    {
                        List<OrderItemAdditionals> addList = new List<OrderItemAdditionals>();
                        // Names for an order line are cached language rows whose RefId is the menu
                        // ItemId and whose FormSlug is 3.
                        item.Language = CommonCache.LanguageList.Where(c => c.RefId == item.ItemId).Where(c => c.FormSlug == 3).ToList();
                        foreach (OrderItemAdditionals orderItemAdditional in myAdditionals.Where(a => a.ParentId == item.Id))
                        {
                            // For an additional, the FormSlug to match is taken from its own
                            // ItemProperty. Its tag names use FormSlug 7, keyed on TagMethod
                            // instead of ItemId.
                            orderItemAdditional.Language = CommonCache.LanguageList.Where(c => c.RefId == orderItemAdditional.ItemId).Where(c => c.FormSlug == orderItemAdditional.ItemProperty).ToList();
                            orderItemAdditional.TagLanguage = CommonCache.LanguageList.Where(c => c.RefId == orderItemAdditional.TagMethod).Where(c => c.FormSlug == 7).ToList();

                            addList.Add(orderItemAdditional);
                        }
                        item.Additionals = addList;

                        itemsList.Add(item);
                    }
                    items.Items = itemsList;
                }

                // When no order matches the id, items is still null, and the null is serialized
                // and sent with status 200.
                var json = this.SerializeData(items);

                myResponse
                      .WithCORS()
                      .WithCode(HttpStatusCode.OK);

                GZipResponse(json, myRequest, myResponse);


            }
            catch (Exception ex)
            {
                myResponse
                    .WithContentType("application/json")
                    .WithCORS()
                    .WithCode(HttpStatusCode.BadRequest);

                GZipResponse(ex.Message, myRequest, myResponse);

            }
        }



        /// <summary>
        /// Creates or updates an order and all of its lines and additionals from a JSON
        /// OrderListModel. A non-zero Order.Id means update, and any line or additional stored for
        /// the order but missing from the payload is deleted. The OperatorID header, or 0 when it
        /// is absent, is passed on to NotifyClient.
        /// </summary>
        private async Task Upsert(
            HttpListenerRequest myRequest,
            HttpListenerResponse myResponse,
            Dictionary<string, string> data
            )
        {
            try
            {
                using (Stream body = myRequest.InputStream) // here we have data
                {

                    using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                    {
                        string stringJSON = reader.ReadToEnd();

                        // The payload must contain Order; if it is missing, the Id read below
                        // throws and the request ends with a 400.
                        OrderListModel items = Newtonsoft.Json.JsonConvert.DeserializeObject<OrderListModel>(stringJSON);

                        short? orderType = null;
                        uint? tableId = null;
                        uint operatorID = myRequest.Headers.Get("OperatorID") == null ? 0 : uint.Parse(myRequest.Headers.Get("OperatorID"));

                        List<OrderItems> itemsList = new List<OrderItems>();
                        List<OrderItems> itemsnewList = new List<OrderItems>();
                        
                        // Only existing orders go through the lock check and get a snapshot of
                        // their current lines. For a new order, itemsList stays empty and
                        // orderType and tableId stay null.
                        if (items.Order.Id != 0)
                        {
                            var oldOrder = MySqlORM.DB.Select<OrderLists>()
                                .Where(o => o.Id == items.Order.Id)
                                .Take(1)
                                .ToOne();

                            // The stored type and table are kept so that, after saving, a change
                            // can be pushed to the KDS rows of this order.
                            orderType = oldOrder.OrderType;
                            tableId = oldOrder.TableId;
                            
                            // Any status other than 0 counts as locked, and the order is rejected
                            // before anything is written.
                            if (oldOrder.Status != 0)
                            {
                                throw new InvalidOperationException("Order Locked!");
                            }
                            
                            // This is a snapshot of the lines before the edit. DeductInventory
                            // compares it with the lines after the save.
                            itemsList = MySqlORM.DB.Select<OrderItems>()
                              .Where(m => m.OrderId == items.Order.Id)
                              .ToList();

                            //补漏
                            if (items.Items != null && items.Items.Any())
                            {
                                // Both lists hold order-line Ids. A new line in the payload has Id
                                // 0, which never appears among the stored Ids.
                                List<uint> myDBItems = itemsList.Select(e => e.Id).ToList();
                                List<uint> myOrderItems = items.Items.Select(i => i.Id).ToList();
                                
                                // The setting is found by a case-insensitive match on its title,
                                // and the reset below runs only when that setting exists and its
                                // Status is 1.
                                var autoPacker = SettingListCache.SettingConfigOptions.Find(o => o.Title.ToLower() == ("auto-packer-reprint".ToLower()));
                                if (autoPacker?.Status == 1)
                                {
                                    // The reset triggers when the payload holds an Id that is not
                                    // stored, or when the counts differ. For example, stored [5,6]
                                    // against payload [5,6,0] triggers it because of the 0, and
                                    // stored [5,6] against payload [5] triggers it on the count.
                                    if (!myOrderItems.All(myDBItems.Contains) || myDBItems.Count != myOrderItems.Count)
                                    {
                                        MySqlORM.DB.Update<OrderLists>()
                                            .Where(o => o.Id == items.Order.Id)
                                            .Set(o => o.Packer, 0)
                                            .Set(o => o.Checklist, 0)
                                            .ExecuteAffrows();

                                        // The payload is cleared as well, because the later
                                        // InsertOrUpdate writes items.Order and would otherwise
                                        // put the old Packer and Checklist values back.
                                        items.Order.Packer = 0;
                                        items.Order.Checklist = 0;
                                    }
                                }
                            }
                        }

                        OrderListModel order = new OrderListModel();

                        OrderLists myOrder = null;

                        // Ticket numbering, the order write and all line and additional changes
                        // run inside one transaction, so an exception here rolls them back
                        // together and surfaces as a 400.
                        MySqlORM.DB.Transaction(() =>
                        {
                            SettingTickets ticket = MySqlORM.DB.Select<SettingTickets>().ToOne();
                            // A single SettingTickets row holds the counter. Once the current time
                            // is past ResetTime, the counter starts over.
                            int dateDiff = DateTime.Compare(DateTime.Now, ticket.ResetTime);
                            if (dateDiff > 0)
                            {
                                TimeSpan eachDayDiff = DateTime.Now.Subtract(ticket.ResetTime);
                                // ResetTime is moved forward by whole elapsed days plus one, so it
                                // lands on the next future occurrence. For example, ResetTime
                                // yesterday 04:00 and now today 10:00 gives Days = 1, so ResetTime
                                // moves 2 days ahead to tomorrow 04:00.
                                int chooseDateInt = eachDayDiff.Days + 1;
                                // In FreeSql, "==" inside Set means assignment. The counter is set
                                // to InitNumber - 1 so that the increment for the next new order
                                // yields InitNumber.
                                MySqlORM.DB.Update<SettingTickets>(ticket.Id)
                                    .Set(t => t.ResetTime, ticket.ResetTime.AddDays(chooseDateInt))
                                    .Set(t => t.CurrentNumber == t.InitNumber - 1)
                                    .ExecuteAffrows();
                            }
                            
                            // This check still reads the ticket values loaded before any reset
                            // above. For example, InitNumber 1, RollOver 999 and CurrentNumber 999
                            // set the counter to 0, so the next order gets ticket 1. A RollOver of
                            // 0 turns this off.
                            if (ticket.RollOver > 0 && ticket.CurrentNumber >= ticket.RollOver)
                            {
                                MySqlORM.DB.Update<SettingTickets>(ticket.Id)
                                    .Set(t => t.CurrentNumber == t.InitNumber - 1)
                                    .ExecuteAffrows();
                            }
                            
                            // Only new orders take a ticket number. Updates keep the TicketNum
                            // already in the payload.
                            if (items.Order.Id == 0)
                            {
                                MySqlORM.DB.Update<SettingTickets>(ticket.Id)
                                    .Set(t => t.CurrentNumber == t.CurrentNumber + 1)
                                    .ExecuteAffrows();

                                // The row is read again so that TicketNum reflects the incremented
                                // value stored in the database.
                                ticket = MySqlORM.DB.Select<SettingTickets>().ToOne();
                                items.Order.TicketNum = ticket.CurrentNumber.ToString();
                            }
                            
                            // InsertOrUpdate decides between insert and update by primary key. The
                            // row is then re-read by that key to pick up database-filled values
                            // and the Loyalty navigation.
                            myOrder = MySqlORM.DB.GetGuidRepository<OrderLists>().InsertOrUpdate(items.Order);
                            myOrder = MySqlORM.DB.Select<OrderLists>()
                                .WhereDynamic(myOrder)
                                .Include(o => o.Loyalty)
                                .First();

                            order.Order = myOrder;

                            if (myOrder != null)
                            {
                                // The RND key sent by the client is logged beside the order Id.
                                Logger.Exception("Order Id:" + myOrder.Id.ToString() + " RND：" + items.RndKey);

                                // These are the line Ids stored before reconciliation. Any of them
                                // not seen again in the payload is deleted after the loop.
                                var existOrderItemIds = MySqlORM.DB.Select<OrderItems>().Where(m => m.OrderId == myOrder.Id).ToList(e => e.Id);
                                var newOrderItemIds = new List<uint>();

                                List<OrderItems> orderItems = new List<OrderItems>();
                                
                                // Process each item in the Items list
                                if (items.Items != null && items.Items.Count > 0)
                                {
                                    foreach (var item in items.Items)
                                    {
                                        long myItemId;
                                        // Lines and additionals without an owner are attached to
                                        // the saved order, which is how a brand-new order's lines
                                        // get its freshly assigned Id.
                                        if (item.OrderId == 0)
                                        {
                                            item.OrderId = myOrder.Id;
                                        }

                                        if (item.OperatorId == 0)
                                        {
                                            item.OperatorId = myOrder.OperatorId;
                                        }

                                        OrderItems myItem = null;

                                        // Line breaks are stripped from notes so that each note is
                                        // stored on one line.
                                        if (item.Notes != null)
                                            item.Notes = item.Notes.Replace("\r\n", "").Replace("\r", "").Replace("\n", "");

                                        if (item.Id == 0)
                                        {
                                            // The payload's Status is written only when it is -1
                                            // or 1. For any other value, the Status column is left
                                            // out of the insert, so the row takes whatever the
                                            // database supplies.
                                            if (item.Status == -1 || item.Status == 1)
                                            {
                                                myItemId = MySqlORM.DB
                                                     .Insert<OrderItems>(item)
                                                     .IgnoreColumns(a => new { CreatedAt = a.CreatedAt, UpdatedAt = a.UpdatedAt })
                                                     .ExecuteIdentity();
                                            }
                                            else
                                            {

                                                myItemId = MySqlORM.DB
                                                     .Insert<OrderItems>(item)
                                                     .IgnoreColumns(a => new { Status = a.Status, CreatedAt = a.CreatedAt, UpdatedAt = a.UpdatedAt })
                                                     .ExecuteIdentity();
                                            }



                                            Logger.Exception("Add Order Item:" + myItemId.ToString());

                                            // The inserted row is read back by its identity so the
                                            // response carries database-filled columns.
                                            myItem = MySqlORM.DB.Select<OrderItems>().Where(o => o.Id == myItemId).ToOne();
                                            //receipt should be reprint due to new order items.
                                            if (items.Order.Id != 0)
                                            {
                                                // Adding a line to an order that already existed
                                                // clears Print, which marks the receipt for
                                                // reprinting.
                                                MySqlORM.DB.Update<OrderLists>(items.Order.Id)
                                                    .Set(t => t.Print, 0)
                                                    .ExecuteAffrows();
                                            }
                                        }
                                        else
                                        {
                                            //不重复添加 ID已存在
                                            if (item.Status == -1 || item.Status == 1)
                                            {
                                                // SetSource updates the row matched by the line's
                                                // primary key. The same Status rule as for inserts
                                                // applies, so a status other than -1 or 1 leaves the
                                                // stored status unchanged.
                                                int affectRows = MySqlORM.DB.Update<OrderItems>()
                                                .SetSource(item)
                                                .IgnoreColumns(a => new { CreatedAt = a.CreatedAt, UpdatedAt = a.UpdatedAt })
                                                .ExecuteAffrows();

                                            }
                                            else
                                            {
                                                int affectRows = MySqlORM.DB.Update<OrderItems>()
                                               .SetSource(item)
                                               .IgnoreColumns(a => new { Status = a.Status, CreatedAt = a.CreatedAt, UpdatedAt = a.UpdatedAt })
                                               .ExecuteAffrows();

                                            }

                                            myItemId = item.Id;
                                            myItem = MySqlORM.DB.Select<OrderItems>().Where(o => o.Id == myItemId).ToOne();
                                        }

                                        // Ids of every line sent in the payload, whether inserted
                                        // or updated, so they survive the deletion after the loop.
                                        newOrderItemIds.Add(myItem.Id);

                                        // A null Additionals list deletes every additional under
                                        // the line. An empty list deletes them too, through the
                                        // Except below, since no new Ids are collected.
                                        if (item.Additionals != null)
                                        {
                                            //找出所有additional, 计算要删除的记录
                                            var existOrderItemAdditionalIds = MySqlORM.DB.Select<OrderItemAdditionals>().Where(m => m.ParentId == myItem.Id).ToList(e => e.Id);
                                            var newOrderItemAdditionalIds = new List<uint>();

                                            List<OrderItemAdditionals> orderItemAdditionals = new List<OrderItemAdditionals>();
                                            foreach (OrderItemAdditionals add in item.Additionals)
                                            {
                                                if (add.OrderId == 0)
                                                {
                                                    add.OrderId = myOrder.Id;
                                                }

                                                if (add.ParentId == 0)
                                                {
                                                    add.ParentId = myItem.Id;
                                                }

                                                // Each additional is upserted by primary key, and
                                                // its resulting Id is kept so the ones still wanted
                                                // are known.
                                                OrderItemAdditionals myAdd = MySqlORM.DB.GetGuidRepository<OrderItemAdditionals>().InsertOrUpdate(add);

                                                orderItemAdditionals.Add(myAdd);

                                                newOrderItemAdditionalIds.Add(myAdd.Id);
                                            }

                                            myItem.Additionals = orderItemAdditionals;

                                            //移除多余的Additional
                                            var exceptIds = existOrderItemAdditionalIds.Except(newOrderItemAdditionalIds).ToList();
                                            // Stored additionals of this line that are absent from
                                            // the payload are deleted by primary key.
                                            int affectRows = MySqlORM.DB.Delete<OrderItemAdditionals>(exceptIds).ExecuteAffrows();
                                        }
                                        else
                                        {
                                            //删除所有addtional
                                            int affectRows = MySqlORM.DB.Delete<OrderItemAdditionals>().Where(m => m.ParentId == myItem.Id).ExecuteAffrows();
                                        }
                                        
                                        // Unlike GetOrderbyId, line names here are queried from
                                        // the database rather than read from CommonCache, using
                                        // the same FormSlug 3 rule.
                                        myItem.Language = MySqlORM.DB.Select<LanguageList>().Where(l => l.RefId == myItem.ItemId).Where(l => l.FormSlug == 3).ToList();
                                        
                                        orderItems.Add(myItem);
                                    }
                                    
                                    // Stored lines whose Ids were not in the payload are deleted.
                                    // For example, stored [5,6,7] with payload Ids [5,7] deletes
                                    // 6.
                                    var exceptItemIds = existOrderItemIds.Except(newOrderItemIds).ToList();
                                    int affectItemRows = MySqlORM.DB.Delete<OrderItems>(exceptItemIds).ExecuteAffrows();
                                    order.Items = orderItems;
                                }
                                else
                                {
                                    //删除所有items
                                    int affectItemRows = MySqlORM.DB.Delete<OrderItems>().Where(m => m.OrderId == myOrder.Id).ExecuteAffrows();
                                    // With no lines in the payload, every line and additional of
                                    // the order is removed, and order.Items is left null in the
                                    // response.
                                    int affectAdditionalRows = MySqlORM.DB.Delete<OrderItemAdditionals>().Where(m => m.OrderId == myOrder.Id).ExecuteAffrows();
                                }

                                //order item status
                                itemsnewList = MySqlORM.DB.Select<OrderItems>().Where(item => item.OrderId == myOrder.Id).ToList();
                                // Lines with Status -1 are ignored when working out the order's
                                // SendStatus.
                                List<OrderItems> myNewOrderItems = itemsnewList.Where(item => item.OrderId == myOrder.Id).Where(item => item.Status != -1).ToList();
                                // SendStatus is 3 when the remaining lines mix statuses 0 and 1,
                                // and 0 when some are 0 but none are 1. In every other case it is
                                // 1, including when no lines remain. For example, [0,1] gives 3,
                                // [0,0] gives 0, and [1] gives 1.
                                if (myNewOrderItems.Any(i => i.Status == 0) )
                                {
                                    if (myNewOrderItems.Any(i => i.Status == 1))
                                    {
                                        MySqlORM.DB.Update<OrderLists>()
                                            .Set(o => o.SendStatus, 3)
                                            .Where(o => o.Id == myOrder.Id).ExecuteAffrows();
                                    }
                                    else
                                    {
                                        MySqlORM.DB.Update<OrderLists>()
                                        .Set(o => o.SendStatus, 0)
                                        .Where(o => o.Id == myOrder.Id).ExecuteAffrows();
                                    }
                                }
                                else
                                {
                                    MySqlORM.DB.Update<OrderLists>()
                                      .Set(o => o.SendStatus, 1)
                                      .Where(o => o.Id == myOrder.Id).ExecuteAffrows();
                                }
                            }
                        }
                        );

                        //修改订单类型
                        if (orderType != null && (Int32)orderType != items.Order.OrderType)
                        {
                            // orderType is only set for an existing order, so this runs only when
                            // an edit changed the order type. The KDS rows of the order are
                            // updated, and their Ids are sent to NotifyClient with code 13.
                            var kdsId = new List<ulong>();
                            MySqlORM.DB.Update<OrderKds>().Where(k => k.OrderId == items.Order.Id).Set(k => k.OrderType, items.Order.OrderType).ExecuteAffrows();
                            kdsId = MySqlORM.DB.Select<OrderKds>().Where(k => k.OrderId == items.Order.Id).ToList(k => k.Id);
                            NotifyClient(kdsId, 13);
                        }

                        //修改桌号
                        if (tableId != null && tableId != items.Order.TableId)
                        {
                            // The same applies to a changed table: the KDS rows get the order's
                            // TableTag, and their Ids are sent to NotifyClient with code 13.
                            var kdsId = new List<ulong>();
                            MySqlORM.DB.Update<OrderKds>().Where(k => k.OrderId == items.Order.Id).Set(k => k.Table, items.Order.TableTag).ExecuteAffrows();
                            kdsId = MySqlORM.DB.Select<OrderKds>().Where(k => k.OrderId == items.Order.Id).ToList(k => k.Id);
                            NotifyClient(kdsId, 13);
                        }

                        SystemCloudSettings cloudSettings = MySqlORM.DB.Select<SystemCloudSettings>().First();

                        // Cloud sync is queued only when a settings row exists and has syncing
                        // enabled. It is queued as SyncOperation.Create whether the order was
                        // inserted or updated.
                        if (myOrder != null && cloudSettings != null && cloudSettings.CloudSyncEnabled)
                        {
                            await _syncService.QueueForSync(myOrder, SyncOperation.Create);
                        }

                        string json = this.SerializeData(order);

                        // Stock adjustment runs on a background task outside the transaction,
                        // after the response body has been built, so its failures never reach the
                        // response. itemsnewList also contains lines with Status -1.
                        Task.Run(() =>
                        {
                            DeductInventory(itemsList, itemsnewList);
                        });
                        
                        // Clients are notified with the saved order's Id, its table and the
                        // operator taken from the header.
                        NotifyClient((ulong)order.Order.Id, order.Order.TableId, operatorID);

                        myResponse
                            .WithContentType("application/json")
                            .WithCORS()
                            .WithCode(HttpStatusCode.OK);

                        GZipResponse(json, myRequest, myResponse);
                    }
                }
            }
            catch (Exception ex)
            {
                myResponse
                    .WithContentType("application/json")
                    .WithCORS()
                    .WithCode(HttpStatusCode.BadRequest);

                GZipResponse(ex.Message, myRequest, myResponse);
            }
        }

        /// <summary>
        /// Deletes one OrderLists row by the id in the route and replies with the affected-row
        /// count, which is 0 when no order had that id.
        /// </summary>
        private void Delete(
            HttpListenerRequest myRequest,
            HttpListenerResponse myResponse,
            Dictionary<string, string> data
            )
        {
            try
            {
                // The request body is opened but never read. The id comes only from the route.
                using (Stream body = myRequest.InputStream) // here we have data
                {

                    using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                    {
                        OrderLists delId = new OrderLists();
                        // A non-numeric or out-of-range id makes uint.Parse throw, and the request
                        // ends with a 400.
                        delId.Id = uint.Parse(data["id"]);

                        // Passing an entity to Where makes FreeSql match on its primary key, which
                        // is the only field set here.
                        int delRow = MySqlORM.DB.Delete<OrderLists>()
                           .Where(delId)
                           .ExecuteAffrows();

                        string json = this.SerializeData(delRow);

                        myResponse
                             .WithContentType("application/json")
                             .WithCORS()
                             .WithCode(HttpStatusCode.OK);

                        GZipResponse(json, myRequest, myResponse);
                    }
                }
            }
            catch (Exception ex)
            {
                myResponse
                    .WithContentType("application/json")
                    .WithCORS()
                    .WithCode(HttpStatusCode.BadRequest);

                GZipResponse(ex.Message, myRequest, myResponse);
            }
        }
    }
}
