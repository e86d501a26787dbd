/*
 * Pulls marketplace orders from the Chowly feed and turns each one into a local order. RunAsync
 * takes a static one-at-a-time lock, posts to the feed and parses the reply leniently. For each
 * order it calls CreateOrder, then Acknowledge, then AutoPrintOrder; a failing order is logged and
 * skipped without stopping the rest. CreateOrder writes the order, its optional payment, items and
 * modifiers in one transaction and returns the new id or 0. AutoPrintOrder hands printing and
 * terminal notification to a background task, so the poll ends before the tickets come out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Printing;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.GlobalCache;
using ralnoTia.Models;
using ralnoTia.Models.JsonObject;
using ralnoTia.PrintTemplate;
using uServe.Utils;
using ChowlyOrder = ralnoTia.Models.JsonObject.Chowly.Order.Chowly;

namespace ralnoTia.Service
{
    /// <summary>
    /// Polls the Chowly order feed (POST {chowly_api_url} with the storeId and token headers),
    /// saves each new marketplace order with its items and, when save_payment is "1" and the
    /// marketplace collected the money, its payment; then acknowledges it with DELETE
    /// {chowly_api_url}/{uuid}, prints kitchen and packing tickets and notifies the terminals.
    /// The feed answers a JSON array of orders (a single order object is accepted too).
    /// </summary>
    public class SyncChowlyService
    {
        /// <summary>
        /// One HttpClient is shared by every instance, for both polls and acknowledgements. A poll
        /// that runs past 30 seconds throws into the outer catch; an acknowledgement that does so
        /// is caught for its order only.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        /// <summary>
        /// One poll at a time; a run that finds another one busy returns at once.
        /// </summary>
        private static readonly SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);

        public async Task RunAsync()
        {
            // WaitAsync(0) does not wait: it returns false at once when another poll holds the
            // lock, so overlapping calls simply return.
            if (!await semaphore.WaitAsync(0))
                return;
            // Every path taken after the lock is acquired, the early returns included, goes
            // through finally and releases it.
            try
            {
                string url = ChowlyOrderSettingCache.API;
                if (string.IsNullOrEmpty(url))
                {
                    Logger.Info("Chowly order API (chowly_api_url) is not set");
                    return;
                }
                // A new request message is built on each call because an HttpRequestMessage cannot
                // be sent twice.
                var request = new HttpRequestMessage(HttpMethod.Post, url);
                request.Headers.Add("storeId", ChowlyOrderSettingCache.StoreId);
                request.Headers.Add("token", ChowlyOrderSettingCache.Token);
                string body;
                using (var response = await Http.SendAsync(request))
                {
                    // The body is read before the status check so that an error reply can be
                    // logged with its text.
                    body = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        Logger.Info($"Chowly order poll answered {(int)response.StatusCode}: {body}");
                        return;
                    }
                }
                // An empty reply means there is nothing to take in; it is not treated as an error.
                if (string.IsNullOrWhiteSpace(body))
                    return;

                // Bad fields are skipped and left at their defaults rather than failing the batch.
                var serializer = JsonSerializer.Create(new JsonSerializerSettings { Error = (s, e) => e.ErrorContext.Handled = true });
                // Parse still throws on text that is not JSON at all; the lenient serializer only
                // covers fields that fail to convert. Such a failure ends this poll in the outer
                // catch.
                var json = JToken.Parse(body);
                var orders = json is JArray array
                    ? array.ToObject<List<ChowlyOrder>>(serializer)
                    : new List<ChowlyOrder> { json.ToObject<ChowlyOrder>(serializer) };

                // Orders without payload.info, null array entries included, are skipped and never
                // acknowledged, so the feed offers them again.
                foreach (var order in orders.Where(o => o?.payload?.info != null))
                {
                    // Acknowledge runs only after CreateOrder returns, so an order whose save
                    // throws stays in the feed for the next poll. A duplicate or cancelled ticket
                    // (id 0) is still acknowledged, and AutoPrintOrder ignores 0.
                    try
                    {
                        // A cancelled ticket is not taken in, only acknowledged.
                        uint orderId = order.ticket_cancelled_at == default(DateTime) ? CreateOrder(order) : 0;
                        // A refused acknowledgement is only logged and the order stays in the
                        // feed. On the next poll the duplicate check in CreateOrder finds the
                        // saved copy and returns 0, and the order is acknowledged again.
                        await Acknowledge(url, order.uuid);
                        AutoPrintOrder(orderId);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error($"Chowly order {order.uuid} not saved");
                        Logger.Exception(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors outside a single order, such as a failed request or an unparsable body,
                // end only this poll; the next run starts over.
                Logger.Exception(ex);
            }
            finally
            {
                semaphore.Release();
            }
        }

        /// <summary>
        /// Saves the order in one transaction and returns its id, or 0 when an order with the same
        /// ticket number and platform is already stored.
        /// </summary>
        private uint CreateOrder(ChowlyOrder chowly)
        {
            var info = chowly.payload.info;
            var customer = chowly.payload.customer;
            // info.id is used as the ticket number; the feed uuid is used when it is empty.
            string ticketNum = string.IsNullOrEmpty(info.id) ? chowly.uuid : info.id;
            // The order is tied to the delivery platform of the same name, when one is set up.
            uint platformId = MySqlORM.DB.Select<PlatformLists>().Where(p => p.Name == chowly.platform_name).First()?.Id ?? 0;
            // Duplicates are matched on ticket number and platform together. When no platform name
            // matches, platformId is 0 and the check compares against orders stored with platform
            // 0.
            if (MySqlORM.DB.Select<OrderLists>().Where(o => o.TicketNum == ticketNum && o.Platform == platformId).Any())
                return 0;

            // The comparison ignores case, so "Delivery" and "DELIVERY" both count. Any other
            // service type, or null, is handled as pickup.
            bool delivery = string.Equals(info.service_type, "delivery", StringComparison.OrdinalIgnoreCase);
            // paid is true unless payment_is_cash reads "true" in any case, so a missing value
            // counts as paid.
            bool paid = !string.Equals(info.payment_is_cash, "true", StringComparison.OrdinalIgnoreCase);
            // Pickup tips are taken only when chowly_add_pickup_tip is "1".
            decimal tips = delivery || ChowlyOrderSettingCache.AddPickupTip == "1" ? info.tip : 0;
            // A station or operator setting that is empty or not a number gives 0.
            uint stationId = uint.TryParse(ChowlyOrderSettingCache.StationId, out var sid) ? sid : 0;
            uint operatorId = uint.TryParse(ChowlyOrderSettingCache.OperatorId, out var oid) ? oid : 0;
            // A ticket time left at the default value is replaced by the current local time.
            // Otherwise the time is converted to local time for both OrderDate and CreatedAt.
            DateTime createdAt = chowly.ticket_created_at == default(DateTime) ? DateTime.Now : chowly.ticket_created_at.ToLocalTime();
            uint newId = 0;

            // Everything inside runs in one database transaction, so an exception in any insert
            // leaves no partial order behind. newId is set inside and read afterwards.
            MySqlORM.DB.Transaction(() =>
            {
                // Daily ticket counter reset: once now is past ResetTime, ResetTime moves forward
                // by whole days to the first such moment after now, and CurrentNumber is set to
                // InitNumber - 1. The comparison-style Set is FreeSql's form for assigning an
                // expression. For example, at 2 days 5 hours past ResetTime, elapsed.Days is 2, so
                // ResetTime moves 3 days ahead, 19 hours into the future.
                var ticket = MySqlORM.DB.Select<SettingTickets>().ToOne();
                if (ticket != null && DateTime.Compare(DateTime.Now, ticket.ResetTime) > 0)
                {
                    TimeSpan elapsed = DateTime.Now.Subtract(ticket.ResetTime);
                    MySqlORM.DB.Update<SettingTickets>(ticket.Id)
                        .Set(t => t.ResetTime, ticket.ResetTime.AddDays(elapsed.Days + 1))
                        .Set(t => t.CurrentNumber == t.InitNumber - 1)
                        .ExecuteAffrows();
                }

                // Delivery orders get OrderType 8 and all others 9. Status and PaymentStatus are 1
                // when paid and 0 otherwise. With no discounts, OrderDiscount is 0. Total drops
                // the tip, e.g. total 32.50 with tip 4.00 stores 28.50. A future order's Estimate
                // reads "RSVD#" plus its local date and time. Station and ServerTag are empty when
                // their ids are not cached.
                var order = new OrderLists
                {
                    Platform = platformId,
                    OrderType = (short)(delivery ? 8 : 9),
                    Subtotal = info.subtotal,
                    DeliveryFee = info.delivery_charge,
                    Tax = info.sales_tax,
                    Tips = tips,
                    OrderDiscount = info.discounts?.Sum(d => d.amount) ?? 0,
                    // Tips are kept in their own column, out of Total.
                    Total = info.total - info.tip,
                    Estimate = info.is_future ? "RSVD#" + info.future_at.ToLocalTime().ToString("yyyy-MM-dd HH:mm") : "ASAP",
                    Notes = $"{chowly.platform_name} {customer?.name}, {customer?.phone}:{customer?.special_instructions} {info.pickup_instructions}".Trim(),
                    CustomerTag = customer?.name,
                    Status = (sbyte)(paid ? 1 : 0),
                    PaymentStatus = (sbyte)(paid ? 1 : 0),
                    TicketNum = ticketNum,
                    StationId = stationId,
                    OperatorId = operatorId,
                    Station = SettingListCache.SettingStationLists.FirstOrDefault(s => s.Id == stationId)?.Name ?? string.Empty,
                    ServerTag = OperatorCache.Operator.FirstOrDefault(o => o.Id == operatorId)?.Name ?? string.Empty,
                    OrderDate = createdAt,
                    CreatedAt = createdAt
                };
                // The address is stored as DeliveryAddress JSON only for delivery orders that
                // carry customer data.
                if (delivery && customer != null)
                {
                    order.CustomerAddress = JsonConvert.SerializeObject(new DeliveryAddress
                    {
                        Name = customer.name,
                        Phone = customer.phone,
                        Email = customer.email,
                        Street = customer.address1,
                        Optional = customer.address2,
                        City = customer.city,
                        State = customer.state,
                        Zip = customer.zip,
                        OrderNotes = customer.special_instructions,
                        DeliveryFee = info.delivery_charge
                    });
                }
                // InsertOrUpdate returns the saved row, whose Id the payment, items and modifiers
                // below all need.
                var saved = MySqlORM.DB.GetRepository<OrderLists>().InsertOrUpdate(order);
                newId = saved.Id;

                // A payment row is written only for orders the marketplace collected, and only
                // when save_payment is "1". Its amounts are copied from the saved order, with Paid
                // and ApprovedAmount equal to Total.
                if (paid && ChowlyOrderSettingCache.SavePayment == "1")
                {
                    MySqlORM.DB.GetRepository<OrderPayments>().InsertOrUpdate(new OrderPayments
                    {
                        Type = 1,
                        OrderId = saved.Id,
                        PaymentMethod = 6,
                        ExtralType = -1,
                        Tax = saved.Tax,
                        Tips = saved.Tips,
                        DeliveryFee = saved.DeliveryFee,
                        ServiceFee = saved.ServiceFee,
                        Discount = saved.OrderDiscount,
                        Total = saved.Total,
                        Paid = saved.Total,
                        ApprovedAmount = saved.Total,
                        Status = 1,
                        OperatorId = operatorId,
                        Station = (int)stationId,
                        Terminal = -2
                    });
                }

                // A missing mapping list gives an order with no items.
                foreach (var line in chowly.mapping ?? new List<Models.JsonObject.Chowly.Order.Mapping>())
                {
                    // A pos_id that is missing or not a number leaves itemId at 0, and the item is
                    // still saved. Its name falls back to the open item title when external_title
                    // is absent.
                    uint.TryParse(line.item?.pos_id, out uint itemId);
                    // A quantity of zero or less is saved as 1.
                    int quantity = line.quantity > 0 ? line.quantity : 1;
                    // Printer holds the comma-joined printer ids mapped to the item, or null when
                    // there are none; modifiers below use "0" instead.
                    var printers = MenuListCache.MenuItemToPrinters.FindAll(p => p.ItemId == itemId);
                    var item = MySqlORM.DB.GetRepository<OrderItems>().InsertOrUpdate(new OrderItems
                    {
                        OrderId = saved.Id,
                        ItemId = itemId,
                        ItemName = line.item?.external_title ?? line.open_item?.title,
                        Price = line.price,
                        RegularPrice = line.price,
                        Quantity = quantity,
                        Total = line.price * quantity,
                        Notes = string.IsNullOrEmpty(line.notes) ? line.customer_name : line.notes,
                        Printer = printers.Count > 0 ? string.Join(",", printers.Select(p => p.PrinterId)) : null,
                        OperatorId = operatorId
                    });
                    // modTotal collects each modifier price times the line quantity so that the
                    // item total can include it. For example, price 10.00, quantity 2 and one
                    // modifier at 1.50 give 20.00 + 3.00 = 23.00.
                    decimal modTotal = 0;
                    foreach (var mod in line.mods ?? new List<Models.JsonObject.Chowly.Order.Mod>())
                    {
                        uint.TryParse(mod.pos_id, out uint modId);
                        var modPrinters = MenuListCache.ModifyItemToPrinters.FindAll(p => p.ItemId == modId);
                        // A modifier with its own price (local item property 6) is listed under
                        // the item and added to its total.
                        MySqlORM.DB.GetRepository<OrderItemAdditionals>().InsertOrUpdate(new OrderItemAdditionals
                        {
                            ParentId = item.Id,
                            OrderId = saved.Id,
                            ItemId = modId,
                            ItemName = mod.external_title,
                            Quantity = quantity,
                            Price = mod.price,
                            Total = mod.price * quantity,
                            ItemType = 6,
                            ItemProperty = 6,
                            ExtraId = 1,
                            Status = 1,
                            Printer = modPrinters.Count > 0 ? string.Join(",", modPrinters.Select(p => p.PrinterId)) : "0"
                        });
                        modTotal += mod.price * quantity;
                    }
                    // The item is saved a second time only when modifiers changed its total. The
                    // item already carries its Id, so this updates the same row.
                    if (modTotal != 0)
                    {
                        item.Total += modTotal;
                        MySqlORM.DB.GetRepository<OrderItems>().InsertOrUpdate(item);
                    }
                }
            });
            Logger.Info($"Chowly order {chowly.uuid} saved as order {newId}");
            return newId;
        }

        private static async Task Acknowledge(string url, string uuid)
        {
            // An order without a uuid cannot be addressed, so it is not acknowledged.
            if (string.IsNullOrEmpty(uuid))
                return;
            // The uuid is escaped and joined to the url with exactly one slash; for example,
            // ".../orders/" and "a b" give ".../orders/a%20b".
            var request = new HttpRequestMessage(HttpMethod.Delete, url.TrimEnd('/') + "/" + Uri.EscapeDataString(uuid));
            request.Headers.Add("storeId", ChowlyOrderSettingCache.StoreId);
            request.Headers.Add("token", ChowlyOrderSettingCache.Token);
            using (var response = await Http.SendAsync(request))
            {
                if (!response.IsSuccessStatusCode)
                    Logger.Info($"Chowly order {uuid} not acknowledged: {(int)response.StatusCode}");
            }
        }

        /// <summary>
        /// In the background: kitchen tickets for the unsent items, a packing ticket where the
        /// packing printer serves the order type, then the items are marked sent and the terminals
        /// are told. Printing errors are logged and do not stop the rest.
        /// </summary>
        private static void AutoPrintOrder(uint orderId)
        {
            // 0 means nothing was saved, because the ticket was a duplicate or cancelled.
            if (orderId == 0)
                return;
            // The task is not awaited, so RunAsync and its lock finish without waiting for
            // printing. Errors are caught inside the task because nothing else observes it.
            Task.Run(() =>
            {
                try
                {
                    // The order is read back from the database, so the tickets show what was
                    // committed.
                    var order = MySqlORM.DB.Select<OrderLists>().Where(o => o.Id == orderId).ToOne();
                    if (order != null)
                        PrintAndNotify(order);
                }
                catch (Exception ex)
                {
                    Logger.Exception(ex);
                }
            });
        }

        private static void PrintAndNotify(OrderLists order)
        {
            uint orderId = order.Id;
            // Only unsent items (Status 0) are printed, in Sort order and with their modifiers.
            // Marking them 1 afterwards keeps a later print from repeating them.
            var items = MySqlORM.DB.Select<OrderItems>()
                .Where(i => i.OrderId == orderId && i.Status == 0)
                .OrderBy(i => i.Sort)
                .IncludeMany(i => i.Additionals.Where(a => a.ParentId == i.Id))
                .ToList();
            var model = new OrderListModel
            {
                Order = order,
                Items = items,
                Station = SettingListCache.SettingStationLists.FirstOrDefault(s => s.Id == order.StationId)
            };
            bool packed = false;
            try
            {
                // Only printers whose configured name, trimmed, matches a serial port or print
                // queue on this machine are used.
                var installed = InstalledPrinters();
                foreach (var printer in SettingListCache.SettingPrinterLists.Where(p => installed.Contains(p.PrinterName?.Trim() ?? string.Empty)))
                {
                    // Type 2 printers get a kitchen ticket. Type 4 printers get a packing ticket
                    // when Package lists the order type, e.g. Package "8,9" with OrderType 8. The
                    // list is split on commas without trimming, so "8, 9" does not match 9. With
                    // no unsent items, nothing is printed.
                    if (printer.Type == 2 && items.Count > 0)
                        new KitchenTemplate(model, printer, false);
                    else if (printer.Type == 4 && items.Count > 0 && !string.IsNullOrEmpty(printer.Package)
                        && printer.Package.Split(',').Contains(order.OrderType.ToString()))
                    {
                        new PackageTemplate(model, printer);
                        packed = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // A printing error stops the remaining printers but not the status updates below.
                Logger.Exception(ex);
            }
            // Items count as sent even when printing failed, as in the other order feeds.
            var update = MySqlORM.DB.Update<OrderLists>().Set(o => o.SendStatus, (sbyte)1).Where(o => o.Id == orderId);
            // Packer is set only when a packing ticket was actually produced.
            if (packed)
                update.Set(o => o.Packer, (sbyte)1);
            update.ExecuteAffrows();
            // Only items still at Status 0 are marked sent, which is the same set that was just
            // printed.
            MySqlORM.DB.Update<OrderItems>().Set(i => i.Status, (sbyte)1).Where(i => i.OrderId == orderId && i.Status == 0).ExecuteAffrows();
            Notification.NotifyClient(order.Id, order.TableId, order.OperatorId, 1);
        }

        /// <summary>
        /// Serial ports and print queues of this machine, matched case-insensitively.
        /// </summary>
        private static HashSet<string> InstalledPrinters()
        {
            // Port names and queue names share one set with a case-insensitive comparer, so a
            // printer setting of "com3" matches port "COM3".
            var names = new HashSet<string>(System.IO.Ports.SerialPort.GetPortNames(), StringComparer.OrdinalIgnoreCase);
            // Both local queues and connected network queues are included.
            var queues = new LocalPrintServer().GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });
            foreach (PrintQueue queue in queues)
                names.Add(queue.Name);
            return names;
        }
    }
}
