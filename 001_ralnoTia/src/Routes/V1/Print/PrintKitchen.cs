/*
 * Registers a POST endpoint that takes an order id and a print option in the path and a JSON array
 * of item ids in the body, answers at once with an empty 200, and does the real work on a
 * background task. The task loads the order and its items, narrows the items by print option, and
 * routes the new ones to kitchen printers, kitchen-display records, label, checklist and package
 * printers installed on this machine, and to order displayers. It then marks those items as sent
 * unless printing threw, and recomputes the order's SendStatus from all of its live items.
 */
using Newtonsoft.Json;
using SimpleHttp;
using SimpleHTTP.Common;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Printing;
using System.Windows;

namespace ralnoTia.Routes.V1.Print
{
    /// <summary>
    /// Route handler whose constructor registers the whole behaviour; the instance keeps no state
    /// beyond the base path.
    /// </summary>
    public class PrintKitchen : BaseRoute
    {
        /// <summary>
        /// Base path from GetRoutePath; the registered template appends "/{id}/{printOption}",
        /// whose values reach the handler through the data dictionary.
        /// </summary>
        private string route;
        public PrintKitchen()
        {
            route = GetRoutePath(this);
            // The lambda receives the raw request, the response and the path values; data["id"]
            // and data["printOption"] are parsed as numbers inside the background task, so bad
            // values there never reach the client.
            SimpleHttp.Route.Add(route + "/{id}/{printOption}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Disposing the reader also closes the input stream; the body is read fully
                    // before the task starts, because the task must not depend on the request
                    // stream.
                    using (var inputstream = myRequest.InputStream)
                    {
                        using (var reader = new System.IO.StreamReader(inputstream, myRequest.ContentEncoding))
                        {
                            var jsonContent = reader.ReadToEnd();

                            // The body must be a JSON integer array, for example [12, 15]; a
                            // malformed body throws here, before the task is scheduled, so it
                            // lands in the outer catch and produces a 400.
                            var items = JsonConvert.DeserializeObject<List<int>>(jsonContent);
                            // A missing OperatorID header gives 0; a non-numeric one throws here
                            // and also yields a 400. The value is used only for the displayer
                            // notification.
                            uint operatorID = myRequest.Headers.Get("OperatorID") == null ? 0 : uint.Parse(myRequest.Headers.Get("OperatorID"));
                            // Fire-and-forget: the response lines below run without waiting, so
                            // the client gets 200 even when the order, station or printers are
                            // missing, and exceptions thrown in this task never reach the outer
                            // catch.
                            System.Threading.Tasks.Task.Run(() =>
                            {
                                // Read inside the task; when the header is absent the task stops
                                // after the item query, so nothing prints and no statuses change.
                                var stationID = myRequest.Headers.Get("StationID");
                                bool downloadLabels = false;
                                bool downloadChecklist = false;
                                bool printFailed = false;
                                // Captured once so the item query and the later status update
                                // apply the same scheduled-time cutoff.
                                DateTime scheduledTime = DateTime.Now;
                                ralnoTia.Models.OrderListModel order = new ralnoTia.Models.OrderListModel();
                                // Loads the order by the path id together with its payments; both
                                // go into the model handed to every print template.
                                ralnoTia.Entity.Order.OrderLists myOrder = ralnoTia.Common.MySqlORM.DB.Select<ralnoTia.Entity.Order.OrderLists>()
                                .Where(ul => ul.Id == ulong.Parse(data["id"]))
                                .IncludeMany(o => o.Payments)
                                .ToOne();
                                order.Order = myOrder;
                                order.Payments = myOrder.Payments;
                                // The select builder accumulates conditions in place, so every
                                // Where added later narrows the same query. Items come ordered by
                                // Course, then Sort.
                                var itemSelect = ralnoTia.Common.MySqlORM.DB.Select<ralnoTia.Entity.Order.OrderItems>();
                                itemSelect.Where(item => item.OrderId == myOrder.Id);
                                itemSelect.OrderBy(s => s.Course);
                                itemSelect.OrderBy(s => s.Sort);
                                // Each item brings its additionals whose ParentId is the item's
                                // id, plus its category links, which the packer filter reads
                                // later.
                                itemSelect.IncludeMany(item => item.Additionals.Where(additonal => additonal.ParentId == item.Id))
                                .IncludeMany(t => t.CategoriesToItems);
                                // Materialised before any print-option filter, so this holds every
                                // item of the order; only the checklist step reads it.
                                List<ralnoTia.Entity.Order.OrderItems> allItems = itemSelect.ToList();
                                // Option 1 adds the body's id list as a dynamic condition. Because
                                // the following else belongs to the option-2 test, option 1 and
                                // any value other than 2 also keep only ScheduledSend == 0.
                                // Example: option 1 with body [5, 7] selects items 5 and 7 that
                                // are not scheduled.
                                if (int.Parse(data["printOption"]) == 1)
                                {
                                    itemSelect.WhereDynamic(items);
                                }
                                // Option 2 selects scheduled items whose ScheduledTime is at or
                                // after the moment captured above.
                                if (int.Parse(data["printOption"]) == 2)
                                {
                                    itemSelect.Where(item => item.ScheduledSend == 1);
                                    itemSelect.Where(item => item.ScheduledTime >= scheduledTime);
                                }
                                else
                                {
                                    itemSelect.Where(item => item.ScheduledSend == 0);
                                }
                                // Runs the query again, now with the option filters applied; the
                                // update after printing repeats the same filters.
                                var orderItems = itemSelect.ToList();
                                // Status 0 marks an item not yet sent; printedItems takes every
                                // non-negative status, so it contains the new items as well as the
                                // already sent ones.
                                var newItems = orderItems.Where(i => i.Status == 0).ToList();
                                var printedItems = orderItems.Where(i => i.Status >=0).ToList();
                                List<ralnoTia.Entity.Order.OrderItems> fullOrderItems = new List<ralnoTia.Entity.Order.OrderItems>();
                                // Builds the full list for package printing, flagging the unsent
                                // items with IsNewPacker so they can be told apart from reprinted
                                // ones.
                                foreach (var item in printedItems)
                                {
                                    if (item.Status == 0) item.IsNewPacker = true;
                                    fullOrderItems.Add(item);
                                }
                                // 為空時直接返回
                                if (orderItems.Count == 0) return;
                                if (stationID == null)
                                {
                                    return;
                                }
                                // StationID must parse as an unsigned number; an unknown station
                                // ends the task without printing or status changes.
                                var myStation = ralnoTia.Common.MySqlORM.DB.Select<ralnoTia.Entity.Setting.SettingStationLists>().Where(s => s.Id == uint.Parse(stationID)).ToOne();
                                if (myStation == null)
                                {
                                    return;
                                }
                                order.Station = myStation;
                                // Installed queue names, local and connected, are collected once.
                                // Every configured printer below is matched against them by
                                // case-insensitive comparison with its trimmed name, so a
                                // configured printer that is not installed here is silently
                                // skipped.
                                LocalPrintServer localPrintServer = new LocalPrintServer();
                                PrintQueueCollection printQueues = localPrintServer.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });
                                List<string> printerNameList = new List<string>();
                                foreach (PrintQueue printQueue in printQueues)
                                {
                                    printerNameList.Add(printQueue.Name);
                                }
                                #region 打印廚房票
                                // Any exception in this block sets printFailed, which stops the
                                // items from being marked as sent; the SendStatus recompute still
                                // runs afterwards.
                                try
                                {
                                    // Printers of Type 2 get kitchen tickets. Each one's Package
                                    // is a comma list of order types; an empty or null Package
                                    // accepts every type. Example: Package "1,3" with OrderType 2
                                    // skips that printer.
                                    var kdsPrinter = ralnoTia.GlobalCache.SettingListCache.SettingPrinterLists.FindAll(p => p.Type == 2);
                                    if (kdsPrinter != null)
                                    {
                                        //2025/3/5 整合kds到kitchen功能
                                        foreach (var item in kdsPrinter)
                                        {
                                            string package = item.Package;
                                            List<string> packages = null;
                                            if (package != null && !string.IsNullOrEmpty(package))
                                            {
                                                packages = item.Package.Split(',').ToList();
                                            }
                                            if (packages != null && !packages.Contains(order.Order.OrderType.ToString()))
                                            {
                                                continue;
                                            }
                                            // A printer matching several installed names prints
                                            // once per match. Only unsent items are printed, and
                                            // nothing prints when there are none.
                                            foreach (var str in printerNameList)
                                            {
                                                if (str.ToLower() == item.PrinterName.ToLower().Trim())
                                                {
                                                    order.Items = newItems;
                                                    if (order.Items.Count() == 0)
                                                    {
                                                        continue;
                                                    }
                                                    new ralnoTia.PrintTemplate.KitchenTemplate(order, item, false);
                                                }
                                            }
                                        }

                                    }
                                    //Kitchen使用
                                    try
                                    {
                                        // COMType 4 printers are the kitchen-display targets;
                                        // their ids are matched against each item's Printer list.
                                        List<ralnoTia.Entity.Setting.SettingPrinterLists> current = ralnoTia.GlobalCache.SettingListCache.SettingPrinterLists
                                            .FindAll(p => p.COMType == 4);
                                        if (current != null && current.Any())
                                        {
                                            List<uint> current1 = current.Select(c => c.Id).ToList();
                                            bool request = false;
                                            ralnoTia.Entity.Order.OrderKds order2 = null;
                                            // Reuses the order's display ticket that has Status 1
                                            // and reopens it to 0; if none exists a fresh ticket
                                            // is built and request records that it was created.
                                            order2 = ralnoTia.Common.MySqlORM.DB
                                            .Select<ralnoTia.Entity.Order.OrderKds>()
                                            .Where(k =>
                                            k.OrderId == order.Order.Id).Where(k => k.Status == 1)
                                            .ToOne();
                                            if (order2 == null)
                                            {
                                                order2 = new ralnoTia.Entity.Order.OrderKds();
                                                order2.OrderId = order.Order.Id;
                                                order2.TicketNum = order.Order.TicketNum;
                                                order2.Priority = 0;
                                                order2.IsCallback = 0;
                                                order2.IsDeleted = 0;
                                                order2.Status = 0;
                                                order2.Packer = 0;
                                                order2.Notes = order.Order.Notes;
                                                order2.OrderType = order.Order.OrderType;
                                                order2.Table = order.Order.TableTag;
                                                request = true;
                                            }
                                            else
                                            {
                                                order2.Status = 0;
                                            }
                                            // The saved ticket comes back with its Id, which every
                                            // item and additional row below is linked to.
                                            var receipt = ralnoTia.Common.MySqlORM.DB.GetRepository<ralnoTia.Entity.Order.OrderKds>()
                                            .InsertOrUpdate(order2);
                                            if (receipt != null)
                                            {
                                                // Only the ticket id goes out in the notification,
                                                // not the item ids.
                                                List<ulong> kitchenIds = new List<ulong> { receipt.Id };
                                                foreach (var item in newItems)
                                                {
                                                    // Printer is a comma list of printer ids, with "0"
                                                    // when empty. Example: "3,5" with display printers
                                                    // {5} intersects to {5}; "0" intersects to nothing.
                                                    // A non-numeric entry throws into the discarding
                                                    // catch.
                                                    if (string.IsNullOrEmpty(item.Printer)) item.Printer = "0";
                                                    var printer = item.Printer.Split(',').Select(uint.Parse).ToList();
                                                    var result = printer.Intersect(current1);
                                                    // An item routed to no display printer is still
                                                    // written when it has additionals, so those can be
                                                    // shown under it.
                                                    if (result.Count() == 0 && item.Additionals.Any() == false)
                                                    {
                                                        continue;
                                                    }

                                                    var orderitem1 = new ralnoTia.Entity.Order.OrderKdsItems();
                                                    orderitem1.OrderId = receipt.OrderId;
                                                    orderitem1.KdsId = receipt.Id;
                                                    orderitem1.Course = item.Course;
                                                    orderitem1.PrinterId = item.Printer;
                                                    orderitem1.ItemName = item.ItemName;
                                                    orderitem1.ItemPrice = item.Total;
                                                    orderitem1.UnitPrice = item.UnitPrice;
                                                    orderitem1.ItemType = item.ItemType;
                                                    orderitem1.Quantity = item.Quantity;
                                                    orderitem1.Togo = item.Togo;
                                                    orderitem1.ItemId = item.ItemId;
                                                    orderitem1.OrderItemId = item.Id;
                                                    // Status 0 means shown on the display; 1 means the
                                                    // row exists only to carry its additionals and
                                                    // counts as done.
                                                    orderitem1.Status = result.Count() > 0 ? (sbyte)0 : (sbyte)1;
                                                    // The saved row's Id becomes the ParentId of this
                                                    // item's additionals.
                                                    var receipt1 = ralnoTia.Common.MySqlORM.DB.GetRepository<ralnoTia.Entity.Order.OrderKdsItems>().InsertOrUpdate(orderitem1);
                                                    if (item.Additionals != null)
                                                    {
                                                        foreach (var additional in item.Additionals)
                                                        {
                                                            // Additionals with Printer "-1" are never written.
                                                            if (additional.Printer == "-1") continue;
                                                            if (string.IsNullOrEmpty(additional.Printer)) additional.Printer = "0";
                                                            // A non-type-4 additional is dropped when neither it
                                                            // nor its parent item names any printer.
                                                            if (!(additional.ItemType == 4) && item.Printer == "0" && additional.Printer == "0")
                                                            {
                                                                continue;
                                                            }
                                                            var printeradditional = additional.Printer.Split(',').Select(uint.Parse).ToList();
                                                            var result1 = printeradditional.Intersect(current1);
                                                            // An additional with its own printers, not of type
                                                            // 4, must hit a display printer to be written; type
                                                            // 4 additionals and those with "0" pass through.
                                                            if (additional.Printer != "0" && additional.ItemType != 4)
                                                            {
                                                                if (additional.Printer != null && result1.Any() == false)
                                                                {
                                                                    continue;
                                                                }
                                                            }
                                                            var orderitemAdditional = new ralnoTia.Entity.Order.OrderKdsItemsAdditionals();
                                                            orderitemAdditional.OrderId = receipt.OrderId;
                                                            orderitemAdditional.ParentId = receipt1.Id;
                                                            orderitemAdditional.KdsId = receipt.Id;
                                                            orderitemAdditional.PrinterId = additional.Printer;
                                                            orderitemAdditional.ItemName = additional.ItemName;
                                                            orderitemAdditional.ItemPrice = additional.Total;
                                                            orderitemAdditional.ItemType = additional.ItemType;
                                                            orderitemAdditional.Quantity = additional.Quantity;
                                                            orderitemAdditional.ItemId = additional.ItemId;
                                                            orderitemAdditional.OrderItemId = additional.Id;
                                                            orderitemAdditional.Tag = additional.Tag;
                                                            orderitemAdditional.Status = 0;
                                                            // When the parent item was written only as a carrier
                                                            // and the additional names no printer, the
                                                            // additional is written as done too.
                                                            if (orderitem1.Status == 1 && additional.Printer == "0") orderitemAdditional.Status = 1;
                                                            ralnoTia.Common.MySqlORM.DB.GetRepository<ralnoTia.Entity.Order.OrderKdsItemsAdditionals>().InsertOrUpdate(orderitemAdditional);
                                                        }
                                                    }
                                                }
                                                // Reads back every non-negative row on the ticket,
                                                // including rows from earlier sends when the ticket
                                                // was reused.
                                                var kitchenItems = ralnoTia.Common.MySqlORM.DB.Select<ralnoTia.Entity.Order.OrderKdsItems>().
                                                 Where(k => k.KdsId == receipt.Id).Where(k => k.Status >= 0).ToList();
                                                var kitchenItemsAdditionals = ralnoTia.Common.MySqlORM.DB.Select<ralnoTia.Entity.Order.OrderKdsItemsAdditionals>().
                                                Where(k => k.KdsId == receipt.Id).Where(k => k.Status >= 0).ToList();
                                                // The ticket is closed with an end time when every
                                                // row on both sides is done; zero rows on a side
                                                // count as all done. Example: three items all Status
                                                // 1 and no additionals closes it.
                                                if ((kitchenItems.Count() == kitchenItems.Where(k => k.Status == 1).Count()) && kitchenItemsAdditionals.Count()
                                                   == kitchenItemsAdditionals.Where(k => k.Status == 1).Count())
                                                {
                                                    ralnoTia.Common.MySqlORM.DB.Update<ralnoTia.Entity.Order.OrderKds>()
                                                     .Set(k => k.Status == 1).Set(k => k.EndAt == DateTime.Now).Where(o => o.Id == receipt.Id).ExecuteAffrows();

                                                }
                                                else
                                                {
                                                    // A reused ticket with pending rows is reopened as a
                                                    // callback with a fresh start time and a cleared end
                                                    // time; a newly created ticket keeps the values it
                                                    // was inserted with.
                                                    if (!request)
                                                    {
                                                        ralnoTia.Common.MySqlORM.DB.Update<ralnoTia.Entity.Order.OrderKds>()
                                                        .Set(k => k.Status == 0).Set(k => k.IsCallback == 1).Set(k => k.StartAt == DateTime.Now).Set(k => k.EndAt == null).Where(o => o.Id == receipt.Id).ExecuteAffrows();
                                                    }
                                                }

                                                // Notifies clients with the ticket id, event code 13
                                                // and whether the ticket was newly created.
                                                this.NotifyClient(kitchenIds, 13, request);
                                            }
                                        }
                                    }
                                    catch
                                    { }
                                    // Type 3 printers get labels for the unsent items only; unlike
                                    // kitchen printers they are not filtered by order type.
                                    var labelsPrinter = ralnoTia.GlobalCache.SettingListCache.SettingPrinterLists.FindAll(p => p.Type == 3);
                                    if (labelsPrinter != null)
                                    {
                                        foreach (var printer in printerNameList)
                                        {
                                            foreach (var item in labelsPrinter)
                                            {
                                                if (printer.ToLower() == item.PrinterName.ToLower().Trim())
                                                {
                                                    order.Items = newItems;
                                                    if (order.Items.Count() == 0)
                                                    {
                                                        continue;
                                                    }
                                                    new ralnoTia.PrintTemplate.LabelTemplate(order, item);
                                                }
                                            }
                                        }
                                    }
                                    // The optional "checklist" config value is a comma list of
                                    // order types allowed to print checklists; when the option is
                                    // absent or its value is empty, every order type may print.
                                    var checklistOption = ralnoTia.GlobalCache.SettingListCache.SettingConfigOptions.Find(c => c.Title.ToLower() == "checklist".ToLower());
                                    var checklistOrderType = (string)null;
                                    var checklistOrderTypeArray = (string[])null;
                                    if (checklistOption != null)
                                    {
                                        checklistOrderType = checklistOption.Value;
                                        checklistOrderTypeArray = checklistOrderType.Split(',');
                                    }
                                    // Uses the station's checklist printer when it is Type 1,
                                    // otherwise falls back to its receipt printer, also only when
                                    // it is Type 1.
                                    var checklistPrinter = ralnoTia.GlobalCache.SettingListCache.SettingPrinterLists.Find(p => p.Id == myStation.ChecklistPrinter && p.Type == 1);
                                    if (checklistPrinter == null)
                                    {
                                        checklistPrinter = ralnoTia.GlobalCache.SettingListCache.SettingPrinterLists.Find(p => p.Id == myStation.ReceiptPrinter && p.Type == 1);
                                    }
                                    if (checklistPrinter != null)
                                    {
                                        // Built from the unfiltered item list, so the checklist
                                        // ignores the print option. downloadChecklist is set as
                                        // soon as a printer is found, even if nothing ends up
                                        // printing, which still flags the order afterwards.
                                        var newItemsChk = allItems.Where(i => i.Status == 0).ToList();
                                        var printedItemsChk = allItems.Where(i => i.Status >=0).ToList();
                                        downloadChecklist = true;
                                        //無更新也強制印全部item
                                        var fullChklist = ralnoTia.GlobalCache.SettingListCache.SettingConfigOptions.Find(t => t.Title.ToLower() == "checklistItemIncrement".ToLower());
                                        if (fullChklist != null)
                                        {
                                            if (fullChklist.Status == 0)
                                            {
                                                order.Items = printedItemsChk;
                                            }
                                            else
                                            {
                                                order.Items = newItemsChk;
                                            }
                                        }

                                        foreach (var printer in printerNameList)
                                        {
                                            // With an order-type restriction set, the order's type
                                            // must be listed and there must be items to print.
                                            if (!string.IsNullOrEmpty(checklistOrderType))
                                            {
                                                if (checklistOrderTypeArray == null || checklistOrderTypeArray.Length == 0)
                                                {
                                                    continue;
                                                }
                                                if (!checklistOrderTypeArray.Contains(order.Order.OrderType.ToString()) || !order.Items.Any())
                                                {
                                                    continue;
                                                }
                                            }
                                            if (printer.ToLower() == checklistPrinter.PrinterName.ToLower().Trim())
                                            {
                                                if (order.Items.Count() == 0)
                                                {
                                                    continue;
                                                }
                                                // In full mode the checklist prints only while the
                                                // order's Checklist flag, as loaded at the start, is
                                                // not yet 1.
                                                if (fullChklist != null && fullChklist.Status == 0 && myOrder.Checklist==1)
                                                {
                                                    continue;

                                                }
                                                new ralnoTia.PrintTemplate.ChecklistTemplate(order, checklistPrinter);
                                            }
                                        }
                                    }
                                    // Type 4 printers get package tickets. downloadLabels is set
                                    // here whether or not a ticket prints, so the order's Packer
                                    // flag is still updated afterwards.
                                    var packagePrinter = ralnoTia.GlobalCache.SettingListCache.SettingPrinterLists.FindAll(p => p.Type == 4);
                                    if (packagePrinter != null)
                                    {
                                        downloadLabels = true;
                                        // Unsent items with Togo > 0. They are always added for
                                        // OrderType 1 and also let a package printer print for an
                                        // order type missing from its Package list.
                                        var printpack = newItems.Where(t => t.Togo > 0).ToList();
                                        var packIncrementOption = ralnoTia.GlobalCache.SettingListCache.SettingConfigOptions.Find(t => t.Title.ToLower() == "packerItemIncrement".ToLower());
                                        if (packIncrementOption != null)
                                        {
                                            if (order.Order.OrderType == 1)
                                            {
                                                List<uint> exclude = new List<uint>();
                                                // exclude_packer_categories is a comma list of
                                                // category ids. For OrderType 1, an item stays if
                                                // its ItemType is 102 or it has at least one
                                                // category outside the list. Example: exclude {4};
                                                // categories {4} drops the item, {4, 9} keeps it,
                                                // and no categories drops it unless it is type 102.
                                                string packerExclude = ConfigurationManager.AppSettings["exclude_packer_categories"];
                                                if (!string.IsNullOrEmpty(packerExclude))
                                                {
                                                    exclude = packerExclude.Split(',').Select(uint.Parse).ToList();
                                                }
                                                if (packIncrementOption.Status == 0)
                                                {
                                                    order.Items = fullOrderItems.Where(t => t.ItemType == 102 || t.CategoriesToItems.Any(item => exclude.Contains(item.CategoryId) == false)).ToList();
                                                    
                                                }
                                                else
                                                { order.Items = newItems.Where(t => t.ItemType == 102 || t.CategoriesToItems.Any(item => exclude.Contains(item.CategoryId) == false)).ToList(); }
                                                // Adds back togo items that the category filter
                                                // removed.
                                                order.Items = order.Items.Union(printpack).ToList();
                                            }
                                            else
                                            {
                                                // Other order types skip the category filter: full
                                                // mode takes every non-negative item, incremental
                                                // mode only the unsent ones. Without the option,
                                                // order.Items is left as the earlier steps set it.
                                                if (packIncrementOption.Status == 0)
                                                {
                                                    order.Items = fullOrderItems;
                                                }
                                                else { order.Items = newItems; }
                                            }
                                        }
                                        foreach (var printer in printerNameList)
                                        {
                                            foreach (var item in packagePrinter)
                                            {
                                                var package = item.Package;
                                                List<string> packages = null;
                                                if (package != null && !string.IsNullOrEmpty(package))
                                                {
                                                    packages = item.Package.Split(',').ToList();
                                                }
                                                // Unlike kitchen printers, a package printer with no
                                                // Package list never prints.
                                                if (packages == null)
                                                {
                                                    continue;
                                                }
                                                if (packages.Contains(order.Order.OrderType.ToString()) == false && !printpack.Any())
                                                {
                                                    continue;
                                                }

                                                if (printer.ToLower() == item.PrinterName.ToLower().Trim())
                                                {
                                                    if (order.Items.Count() == 0)
                                                    {
                                                        continue;
                                                    }
                                                    // In full mode the package ticket prints only while
                                                    // the order's Packer flag, as loaded at the start,
                                                    // is not yet 1.
                                                    if (packIncrementOption != null && packIncrementOption.Status == 0 && myOrder.Packer == 1)
                                                    {
                                                        continue;

                                                    }
                                                    new ralnoTia.PrintTemplate.PackageTemplate(order, item);
                                                }
                                            }
                                        }
                                    }
                                    // OrderDisplayer is a comma list of displayer ids. Queue rows
                                    // are written only when there are unsent items and the order
                                    // has no display ticket at all, so a ticket just created in
                                    // the kitchen-display step means no queue rows are written.
                                    if (!string.IsNullOrEmpty(myStation.OrderDisplayer))
                                    {
                                        List<uint> displayers = myStation.OrderDisplayer.Split(',').Select(uint.Parse).ToList();
                                        if (displayers.Any() == true && newItems.Any() == true)
                                        {
                                            if (ralnoTia.Common.MySqlORM.DB.Select<ralnoTia.Entity.Order.OrderKds>().Where(q => q.OrderId == order.Order.Id).Any() == false)
                                            {
                                                foreach (var id in displayers)
                                                {
                                                    var queue = new ralnoTia.Entity.Order.OrderQueuesLists();
                                                    queue.OrderId = order.Order.Id;
                                                    queue.TicketNum = order.Order.TicketNum;
                                                    queue.DisplayerId = id;
                                                    queue.Status = 0;
                                                    // One queue row per displayer id, then a single
                                                    // notification with event code 9 carrying the order,
                                                    // table and operator.
                                                    ralnoTia.Common.MySqlORM.DB.GetGuidRepository<ralnoTia.Entity.Order.OrderQueuesLists>().InsertOrUpdate(queue);
                                                }
                                                this.NotifyClient((ulong)order.Order.Id, order.Order.TableId, operatorID, 9);
                                            }

                                        }
                                    }
                                    //update order
                                    if (downloadLabels || downloadChecklist)
                                    {
                                        // Setting Packer and Checklist to 1 makes later calls in
                                        // full mode skip package and checklist printing for this
                                        // order.
                                        var orderUpdate = ralnoTia.Common.MySqlORM.DB.Update<ralnoTia.Entity.Order.OrderLists>();
                                        orderUpdate.Where(o => o.Id == order.Order.Id);
                                        if (downloadLabels)
                                            orderUpdate.Set(o => o.Packer, 1);
                                        if (downloadChecklist)
                                            orderUpdate.Set(o => o.Checklist, 1);
                                        orderUpdate.ExecuteAffrows();
                                    }
                                }
                                catch { printFailed = true; }
                                #endregion
                                // Marks items as sent using the same option filters as the
                                // selection, limited to this order's unsent items. It is skipped
                                // only when the printing block threw, not when nothing matched a
                                // printer.
                                var update = ralnoTia.Common.MySqlORM.DB.Update<ralnoTia.Entity.Order.OrderItems>().Set(o => o.Status == 1);
                                if (int.Parse(data["printOption"]) == 1)
                                {
                                    update.WhereDynamic(items);
                                }
                                if (int.Parse(data["printOption"]) == 2)
                                {
                                    update.Where(item => item.ScheduledSend == 1);
                                    update.Where(item => item.ScheduledTime >= scheduledTime);
                                }
                                else
                                {
                                    update.Where(item => item.ScheduledSend == 0);
                                }
                                update.Where(o => o.OrderId == myOrder.Id);
                                update.Where(item => item.Status == 0);
                                if (!printFailed)
                                    update.ExecuteAffrows();

                                // SendStatus from the items whose status is not -1: some unsent
                                // and some sent gives 3, some unsent and none sent gives 0, none
                                // unsent gives 1, and that includes an order with no items.
                                // Example: statuses {0, 1, 1} give 3.
                                List<ralnoTia.Entity.Order.OrderItems> allItem = ralnoTia.Common.MySqlORM.DB.Select<ralnoTia.Entity.Order.OrderItems>().Where(item => item.OrderId == myOrder.Id)
                                .Where(item => item.Status != -1).ToList();
                                if (allItem.Any(i => i.Status == 0))
                                {
                                    if (allItem.Any(i => i.Status == 1))
                                    {
                                        ralnoTia.Common.MySqlORM.DB.Update<ralnoTia.Entity.Order.OrderLists>()
                                        .Set(o => o.SendStatus, 3).Where(o => o.Id == myOrder.Id).ExecuteAffrows();
                                    }
                                    else
                                    {
                                        ralnoTia.Common.MySqlORM.DB.Update<ralnoTia.Entity.Order.OrderLists>()
                                        .Set(o => o.SendStatus, 0).Where(o => o.Id == myOrder.Id).ExecuteAffrows();
                                    }

                                }
                                else
                                {
                                    ralnoTia.Common.MySqlORM.DB.Update<ralnoTia.Entity.Order.OrderLists>()
                                    .Set(o => o.SendStatus, 1).Where(o => o.Id == myOrder.Id).ExecuteAffrows();
                                }
                            });
                            // Sent as soon as the task is queued; the body is empty and says
                            // nothing about how printing went.
                            SimpleHttp.ResponseExtensions.WithContentType(myResponse, "application/json");
                            SimpleHttp.ResponseExtensions.WithCORS(myResponse);
                            SimpleHttp.ResponseExtensions.WithCode(myResponse, HttpStatusCode.OK);
                            SimpleHttp.ResponseExtensions.AsText(myResponse, "", "text/html");
                        }

                    }
                }
                catch (Exception ex)
                {
                    // Only errors from reading the body, parsing the JSON or the OperatorID
                    // header, or queuing the task reach here; the exception message is returned
                    // with a 400.
                    SimpleHttp.ResponseExtensions.WithContentType(myResponse, "application/json");
                    SimpleHttp.ResponseExtensions.WithCORS(myResponse);
                    SimpleHttp.ResponseExtensions.WithCode(myResponse, HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.POST.ToString());
        }
    }
}
