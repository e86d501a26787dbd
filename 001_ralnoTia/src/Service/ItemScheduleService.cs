/*
 * Sends an order's scheduled items once their scheduled time has passed. RunAsync reads the config
 * switch, builds the url field from the client address and port, and then calls ItemScheduleAsync.
 * ItemScheduleAsync walks pending OrderScheduled rows and calls PrintToKitchen for each order that
 * has due items, or deletes the schedule row once nothing is left waiting. PrintToKitchen prints
 * the due items to kitchen and label printers and mirrors them into the KDS tables. It can also
 * print packer and checklist tickets, and it finally marks the due items as sent and recomputes
 * the order's SendStatus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ralnoTia.Entity.Order;
using ralnoTia.Common;
using System.Configuration;
using ralnoTia.Models;
using System.Printing;
using ralnoTia.Entity.Setting;
using ralnoTia.GlobalCache;
using ralnoTia.PrintTemplate;
using ralnoTia.Service;
using System.Diagnostics;

namespace ralnoTia.Service
{
    public class ItemScheduleService
    {
        /// <summary>
        /// Base address built by RunAsync from client_address and client_port; it stays empty if
        /// RunAsync returns at the schedule_send check or throws before reaching this point.
        /// </summary>
        public string url = string.Empty;

        public async Task RunAsync()
        {
            try
            {
                // bool.Parse throws when schedule_send is missing or is not "true"/"false"; the
                // catch below only writes the message to debug output, so nothing is sent in that
                // case.
                if (!bool.Parse(ConfigurationManager.AppSettings["schedule_send"]))
                {
                    return;
                }

                string server = ConfigurationManager.AppSettings["client_address"];
                // Contains is case-sensitive, so only the lowercase "localhost" is swapped for the
                // machine's address; if no address is found the host is left as it was, and a
                // missing client_address throws here and is caught below.
                if (server.Contains("localhost"))
                {
                    string localIP = IpHelper.GetLocalIPAddress();
                    if (!string.IsNullOrEmpty(localIP))
                    {
                        server = server.Replace("localhost", localIP);
                    }
                }
                string port = ConfigurationManager.AppSettings["client_port"];
                url = $"http://{server}:{port}/";
                await ItemScheduleAsync();
            }
            catch (Exception e)
            {
                // Every exception ends here, so RunAsync never rethrows and the caller always sees
                // a completed task.
                Debug.WriteLine(e.Message);
            }
        }
        public async Task ItemScheduleAsync()
        {
            try
            {
                // The cutoff is taken once, so every order in this pass is compared against the
                // same moment.
                DateTime currentTime = DateTime.Now;
                List<OrderScheduled> orders = MySqlORM.DB.Select<OrderScheduled>().Where(o => o.Status == 0).ToList();
                foreach (OrderScheduled order in orders)
                {
                    // Each order has its own try, so a failing order is skipped silently and the
                    // loop moves on to the next one.
                    try
                    {
                    // An item counts as due when ScheduledSend is 1, ScheduledTime is at or before
                    // the cutoff, and Status is still 0.
                    List<OrderItems> MyItems = await MySqlORM.DB.Select<OrderItems>().Where(i => i.OrderId == order.OrderId).Where(i => i.ScheduledSend == 1).Where(i => i.ScheduledTime <= currentTime).Where(i => i.Status == 0).ToListAsync();
                    if (MyItems.Any())
                    {
                        // PrintToKitchen only reads OrderId from this object and reloads the items
                        // with its own, later cutoff.
                        order.Items = MyItems;
                        PrintToKitchen(order);
                    }
                    else
                    {
                        // This query drops the time condition, so it finds items that are still
                        // waiting for a future time.
                        List<OrderItems> list = await MySqlORM.DB.Select<OrderItems>().Where(i => i.OrderId == order.OrderId).Where(i => i.ScheduledSend == 1).Where(i => i.Status == 0).ToListAsync();
                        // Once an order has no unsent scheduled items at all, its schedule row is
                        // deleted so later passes stop scanning it; an order whose items are only
                        // due later keeps its row.
                        if (!list.Any())
                        {
                            await MySqlORM.DB.Delete<OrderScheduled>().Where(o => o.OrderId == order.OrderId).ExecuteAffrowsAsync();
                        }
                    }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// The parameter is the schedule row; its OrderId selects both the OrderLists row and the
        /// items to send.
        /// </summary>
        private void PrintToKitchen(OrderScheduled OrderId)
        {
            bool isPacker = false;
            bool isChecklist = false;
            // This cutoff is taken later than the one in ItemScheduleAsync, so items that became
            // due in between are also sent. The same value drives the final status update, which
            // keeps the marked rows equal to the printed ones.
            DateTime scheduledTime = DateTime.Now;
            OrderListModel order = new OrderListModel();
            // If the order no longer exists, its schedule row is removed so it is not retried on
            // every pass.
            OrderLists myOrder = MySqlORM.DB.Select<OrderLists>().Where(ul => ul.Id == OrderId.OrderId).ToOne();
            if (myOrder == null)
            {
                MySqlORM.DB.Delete<OrderScheduled>().Where(o => o.OrderId == OrderId.OrderId).ExecuteAffrows();
                return;
            }
            order.Order = myOrder;
            // Items are ordered by Sort, and IncludeMany attaches each item's additionals whose
            // ParentId equals the item Id.
            List<OrderItems> MyItems = MySqlORM.DB.Select<OrderItems>()
                .Where(item => item.ScheduledSend == 1)
                .Where(item => item.ScheduledTime <= scheduledTime)
                .Where(item => item.OrderId == myOrder.Id)
                .Where(item => item.Status == 0)
                .OrderBy(s => s.Sort)
                .IncludeMany(item => item.Additionals.Where(additonal => additonal.ParentId == item.Id)).ToList();
            order.Items = MyItems;
            // Keeps the due-only list, because the packer and checklist sections may replace
            // MyItems and order.Items with the whole order.
            List<OrderItems> dueItems = MyItems;

            // With nothing due, the method returns before printing and before any status change.
            if (!MyItems.Any()) return;
            /* Kitchen */
            LocalPrintServer localPrintServer = new LocalPrintServer();
            PrintQueueCollection prints = localPrintServer.GetPrintQueues(new EnumeratedPrintQueueTypes[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });
            List<string> printers = new List<string>();
            var kitchenPrinters = SettingListCache.SettingPrinterLists.FindAll(p => p.Type == 2);
            // Candidate printer names are the serial port names plus the names of local and
            // connected print queues. A configured PrinterName is matched by exact string after
            // trimming only the configured side.
            string[] serialPrintLists = System.IO.Ports.SerialPort.GetPortNames();

            foreach (string item in serialPrintLists)
            {
                printers.Add(item);
            }
            foreach (System.Printing.PrintQueue printItem in prints)
            {
                printers.Add(printItem.Name);
            }

            if (kitchenPrinters != null)
            {
                foreach (string lan in printers)
                {
                    foreach (SettingPrinterLists item in kitchenPrinters)
                    {
                        if (lan == item.PrinterName.Trim())
                        {
                            // The template instance is not kept, so its work is done by the
                            // constructor. A name listed both as a port and as a queue prints
                            // twice.
                            new KitchenTemplate(order, item, false);
                        }
                    }
                }
            }

            /* Label */
            var labelPrinters = SettingListCache.SettingPrinterLists.FindAll(p => p.Type == 3);
            if (labelPrinters != null)
            {
                foreach (string lan in printers)
                {
                    foreach (SettingPrinterLists item in labelPrinters)
                    {
                        if (lan == item.PrinterName.Trim())
                        {
                            new LabelTemplate(order, item);
                        }
                    }
                }
            }

            try
            {
                #region Send Server
                // KDS stations are the printers with COMType 4; their Ids are compared with each
                // item's comma-separated Printer list.
                List<SettingPrinterLists> kds = SettingListCache.SettingPrinterLists.FindAll(p => p.COMType == 4);
                var printerIds = kds.Select(c => c.Id).ToList();
                bool isOpen = false;
                bool wasClosed = false;
                if (kds != null && kds.Any())
                {
                    // Only a closed ticket (Status 1) for this order is reused, and it is reopened
                    // with wasClosed set; otherwise a new ticket is built and isOpen is set.
                    var kdsOrder = MySqlORM.DB.Select<OrderKds>().Where(k => k.OrderId == (ulong)order.Order.Id).Where(k => k.Status == 1).ToOne();
                    if (kdsOrder == null)
                    {
                        kdsOrder = new OrderKds();
                        kdsOrder.OrderId = (ulong)order.Order.Id;
                        kdsOrder.TicketNum = order.Order.TicketNum;
                        kdsOrder.Priority = 0;
                        kdsOrder.IsCallback = 0;
                        kdsOrder.IsDeleted = 0;
                        kdsOrder.Status = 0;
                        kdsOrder.Packer = 0;
                        kdsOrder.Notes = order.Order.Notes;
                        kdsOrder.OrderType = order.Order.OrderType;
                        kdsOrder.Table = order.Order.TableTag;
                        isOpen = true;
                    }
                    else
                    {
                        wasClosed = true;
                        kdsOrder.Status = 0;
                    }
                    // The returned entity carries the stored Id that links the item and additional
                    // rows below.
                    var kds_model = MySqlORM.DB.GetRepository<OrderKds>().InsertOrUpdate(kdsOrder);
                    if (kds_model != null)
                    {
                        List<ulong> ids = new List<ulong> { kds_model.Id };
                        foreach (OrderItems item in order.Items)
                        {
                            // An empty Printer becomes "0". A non-numeric entry makes uint.Parse
                            // throw, which abandons the rest of the KDS section through the outer
                            // catch, while the packer and checklist steps still run.
                            if (string.IsNullOrEmpty(item.Printer))
                                item.Printer = "0";
                            // Example: Printer "3,7" with KDS Ids {7} gives the match {7}, so the
                            // row is written with Status 0.
                            var itemPrinters = item.Printer.Split(',').Select(uint.Parse).ToList();
                            var matchingPrinters = itemPrinters.Intersect(printerIds);
                            // An item with no matching KDS printer is skipped unless it has
                            // additionals; in that case it is still written, with Status 1, so its
                            // additionals have a parent row.
                            if (item.Printer != null && !matchingPrinters.Any() && !item.Additionals.Any())
                            {
                                continue;
                            }
                            var cc = new OrderKdsItems();

                            cc.OrderId = kds_model.OrderId;
                            cc.KdsId = kds_model.Id;
                            cc.Course = item.Course;
                            cc.PrinterId = item.Printer;
                            cc.ItemName = item.ItemName;
                            cc.ItemPrice = item.Total;
                            cc.UnitPrice = item.UnitPrice;
                            cc.ItemType = item.ItemType;
                            cc.Quantity = item.Quantity;
                            cc.Togo = item.Togo;
                            cc.ItemId = item.ItemId;
                            cc.OrderItemId = item.Id;
                            // Status is 0 when the item is routed to a KDS printer and 1 when it
                            // is not.
                            cc.Status = matchingPrinters.Count() > 0 ? (sbyte)0 : (sbyte)1;
                            var od_model = MySqlORM.DB.GetRepository<OrderKdsItems>().InsertOrUpdate(cc);
                            if (item.Additionals != null)
                            {
                                foreach (OrderItemAdditionals additional in item.Additionals)
                                {
                                    // An additional whose Printer is "-1" is never written to the
                                    // KDS.
                                    if (additional.Printer == "-1")
                                        continue;

                                    if (string.IsNullOrEmpty(additional.Printer))
                                        additional.Printer = "0";
                                    var _ItemPrinters = additional.Printer.Split(',').Select(uint.Parse).ToList();
                                    var _MatchingPrinters = _ItemPrinters.Intersect(printerIds);

                                    // Additionals with Printer "0" or ItemType 4 are always
                                    // written. Any other additional is written only when one of
                                    // its printers is a KDS printer; for example, "0" with no
                                    // match is stored with Status 1.
                                    if (additional.Printer != "0" && additional.ItemType != 4)
                                    {
                                        if (additional.Printer == null)
                                            additional.Printer = null;

                                        if (additional.Printer != null && !_MatchingPrinters.Any())
                                        {
                                            continue;
                                        }
                                    }
                                    var ad_model = new OrderKdsItemsAdditionals();

                                    ad_model.OrderId = kds_model.OrderId;
                                    // Links the additional to the KDS item row inserted just
                                    // above.
                                    ad_model.ParentId = od_model.Id;
                                    ad_model.KdsId = kds_model.Id;
                                    ad_model.PrinterId = additional.Printer;
                                    ad_model.ItemName = additional.ItemName;
                                    ad_model.ItemPrice = additional.Total;
                                    ad_model.ItemType = additional.ItemType;
                                    ad_model.Quantity = additional.Quantity;
                                    ad_model.ItemId = additional.ItemId;
                                    ad_model.OrderItemId = additional.Id;
                                    ad_model.Tag = additional.Tag;
                                    ad_model.Status = _MatchingPrinters.Count() > 0 ? (sbyte)0 : (sbyte)1;
                                    var ad_model2 = MySqlORM.DB.GetRepository<OrderKdsItemsAdditionals>().InsertOrUpdate(ad_model);
                                }
                            }
                        }
                        // This reloads every row of the ticket, including rows from earlier sends,
                        // to decide the ticket state.
                        var kdsItem = MySqlORM.DB.Select<OrderKdsItems>().Where(k => k.KdsId == kds_model.Id).Where(k => k.Status >= 0).ToList();
                        var kdsAdditonalItems = MySqlORM.DB.Select<OrderKdsItemsAdditionals>().Where(k => k.KdsId == kds_model.Id).Where(k => k.Status >= 0).ToList();
                        // If every item and additional has Status 1, nothing is left for the KDS
                        // and the ticket is closed with an end time. For example, three rows all
                        // at Status 1 close it, while one row at 0 keeps it open.
                        if (
                            kdsItem.Count() == kdsItem.Where(k => k.Status == 1).Count() &&
                            kdsAdditonalItems.Count() == kdsAdditonalItems.Where(k => k.Status == 1).Count()
                           )
                        {
                            MySqlORM.DB.Update<OrderKds>().Set(k => k.Status == 1).Set(k => k.EndAt == DateTime.Now).Where(o => o.Id == kds_model.Id).ExecuteAffrows();
                        }
                        else
                        {
                            // A reopened ticket that now has work is reset to open, flagged as a
                            // callback, given a new start time, and has its end time cleared.
                            if (wasClosed)
                            {
                                MySqlORM.DB.Update<OrderKds>().Set(k => k.Status == 0).Set(k => k.IsCallback == 1).Set(k => k.StartAt == DateTime.Now).Set(k => k.EndAt == null).Where(o => o.Id == kds_model.Id).ExecuteAffrows();
                            }
                        }
                        // Sends the ticket id together with whether the ticket was newly created.
                        Notification.NotifyClient(ids, 13, isOpen);
                    }
                }
                #endregion
            }
            catch
            {
            }

            #region Packer
            /* Packer */

            if (myOrder.Packer == 0)
            {
                // Packer 0 means no packer ticket has printed yet. Once isPacker is set, the
                // order's Packer flag is set to 1 near the end, so later sends skip this section.
                List<SettingPrinterLists> packerPrinters = SettingListCache.SettingPrinterLists.FindAll(p => p.Type == 4);
                if (packerPrinters != null)
                {
                    isPacker = true;
                    // When packerItemIncrement is on, the packer ticket prints every item of the
                    // order, whatever its Status, instead of only the due items.
                    var packerSetting = SettingListCache.SettingConfigOptions.Find(t => t.Title.ToLower() == "packerItemIncrement".ToLower());
                    if (packerSetting != null && packerSetting.Status == 1)
                    {
                        MyItems = MySqlORM.DB.Select<OrderItems>()
                        .Where(item => item.OrderId == myOrder.Id)
                        .OrderBy(s => s.Sort)
                        .IncludeMany(item => item.Additionals.Where(additonal => additonal.ParentId == item.Id)).ToList();
                        order.Items = MyItems;
                    }
                    foreach (string lan in printers)
                    {
                        foreach (SettingPrinterLists item in packerPrinters)
                        {
                            // A null Package means the printer has no order-type filter.
                            var typeFilter = item.Package?.Split(',').ToList();

                            // 如果当前订单的类型不在允许的Package列表中，则跳过当前打印机的打印任务
                            if (typeFilter != null && !typeFilter.Contains(order.Order.OrderType.ToString()))
                            {
                                continue;
                            }

                            if (lan == item.PrinterName.Trim())
                            {
                                new PackageTemplate(order, item);
                            }
                        }
                    }
                }
            }
            #endregion

            #region Checklist
            /* Checklist */
            if (myOrder.Checklist == 0)
            {
                try
                {
                    // First throws when no station matches the order's StationId; the catch below
                    // then skips the checklist, and isChecklist stays false.
                    var station = SettingListCache.SettingStationLists.Where(s => s.Id == myOrder.StationId).First();
                    if (station != null)
                    {
                        order.Station = station;
                        isChecklist = true;

                        // The checkList option holds a comma-separated list of order types. If
                        // that option is missing, Find returns null, the access throws, and the
                        // checklist is skipped.
                        var types = SettingListCache.SettingConfigOptions.Find(c => c.Title.ToLower() == "checkList".ToLower()).Value.Split(',');
                        var checkListSetting = SettingListCache.SettingConfigOptions.Find(t => t.Title.ToLower() == "checklistItemIncrement".ToLower());
                        if (checkListSetting != null && checkListSetting.Status == 1)
                        {
                            MyItems = MySqlORM.DB.Select<OrderItems>()
                            .Where(item => item.OrderId == myOrder.Id)
                            .OrderBy(s => s.Sort)
                            .IncludeMany(item => item.Additionals.Where(additonal => additonal.ParentId == item.Id)).ToList();
                            order.Items = MyItems;
                        }
                        else
                        {
                            // Restores the due-only list, because the packer section may have
                            // replaced order.Items with the full order.
                            order.Items = dueItems;
                        }
                        if (types != null && types.Length > 0)
                        {
                            // The checklist printer is the station's ChecklistPrinter, and it must
                            // be a Type 1 printer.
                            var printer = SettingListCache.SettingPrinterLists.Find(p => p.Id == station.ChecklistPrinter && p.Type == 1);
                            if (printer != null)
                            {
                                foreach (string lan in printers)
                                {
                                    if (!types.Contains(order.Order.OrderType.ToString()))
                                    {
                                        continue;
                                    }

                                    if (lan == printer.PrinterName.Trim())
                                    {
                                        new ChecklistTemplate(order, printer);
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }
            #endregion

            // Marks exactly the rows selected at the start as sent (Status 1), using the same
            // cutoff. This runs even when no printer name matched.
            MySqlORM.DB.Update<OrderItems>()
                .Set(o => o.Status == 1)
                .Where(item => item.ScheduledSend == 1)
                .Where(item => item.ScheduledTime <= scheduledTime)
                .Where(o => o.OrderId == myOrder.Id)
                .Where(item => item.Status == 0)
                .ExecuteAffrows();

            // Sets Packer and/or Checklist to 1 in one update, so those tickets are not printed
            // again for this order.
            if (isPacker || isChecklist)
            {
                var updated = MySqlORM.DB.Update<OrderLists>();
                updated.Where(o => o.Id == myOrder.Id);
                if (isPacker)
                    updated.Set(o => o.Packer, 1);
                if (isChecklist)
                    updated.Set(o => o.Checklist, 1);
                updated.ExecuteAffrows();
            }
            // Rows with Status -1 are ignored. SendStatus becomes 1 when nothing is unsent, 3 when
            // some items are sent and others are not, and 0 when none are sent; for example,
            // statuses {1, 0} give 3.
            List<OrderItems> list = MySqlORM.DB.Select<OrderItems>().Where(item => item.OrderId == myOrder.Id).Where(item => item.Status != -1).ToList();
            if (list.Any(i => i.Status == 0))
            {
                if (list.Any(i => i.Status == 1))
                {
                    MySqlORM.DB.Update<OrderLists>().Set(o => o.SendStatus, 3).Where(o => o.Id == myOrder.Id).ExecuteAffrows();
                }
                else
                {
                    MySqlORM.DB.Update<OrderLists>().Set(o => o.SendStatus, 0).Where(o => o.Id == myOrder.Id).ExecuteAffrows();
                }
            }
            else
            {
                MySqlORM.DB.Update<OrderLists>().Set(o => o.SendStatus, 1).Where(o => o.Id == myOrder.Id).ExecuteAffrows();
            }
        }
    }
}
