/*
 * Exercises the order endpoints of a running server end to end. Each test places orders through
 * the same JSON POST the front end uses, drives one feature over HTTP, then checks the HTTP
 * replies and also reads the database rows and the OrderLists cache set directly. Item, Place and
 * Id build order lines, post them and read the new order id from the reply. KitchenPrinter sets up
 * a printer and template for the void-slip tests and returns an undo action that each caller runs
 * in finally. Tests keep out of each other's way through distinct item names and per-test customer
 * ids, and effects that may land after the reply are polled with Until.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using ralnoTia.Common;
using ralnoTia.GlobalCache;
using Xunit;
using static Tests.ServerFixture;

namespace Tests
{
    /// <summary>
    /// Being in the "server" collection, the class gets the shared ServerFixture injected, and
    /// xUnit does not run it in parallel with other classes of that collection.
    /// </summary>
    [Collection("server")]
    public class OrderTests
    {
        /// <summary>
        /// The shared fixture that sends HTTP requests to the running server.
        /// </summary>
        private readonly ServerFixture f;
        public OrderTests(ServerFixture fixture) => f = fixture;

        /// <summary>
        /// Short names for the HTTP verbs, so the calls to f.Json and f.Send read like the routes
        /// they hit.
        /// </summary>
        private static readonly HttpMethod Get = HttpMethod.Get, Post = HttpMethod.Post, Put = HttpMethod.Put, Delete = HttpMethod.Delete;

        /// <summary>
        /// Builds one order line at a fixed price of 5, with Total worked out from the quantity:
        /// qty 2 gives Total 10. An itemId of 0 ties the line to no menu item, so no stock is
        /// tracked for it.
        /// </summary>
        private static JObject Item(string name, int qty = 1, uint itemId = 0) =>
            new JObject { ["ItemId"] = itemId, ["ItemName"] = name, ["Quantity"] = qty, ["Price"] = 5, ["UnitPrice"] = 5, ["Total"] = 5 * qty };

        /// <summary>Places an order as the front end does (POST /v1/orders/orderlist) and returns {Order, Items}.</summary>
        public static JToken Place(ServerFixture f, JObject order, params JObject[] items)
        {
            // The ??= only fills a property that is absent, because the JObject indexer returns C#
            // null for a missing key. A property that is present but holds JSON null comes back as
            // a JValue and is kept as it is.
            order["OrderDate"] ??= DateTime.Now;
            // Operator 1 is the default, and the void tests later look up rows with operator_id=1.
            order["OperatorId"] ??= 1;
            return f.Json(Post, "/v1/orders/orderlist", new JObject { ["Order"] = order, ["Items"] = new JArray(items) });
        }

        /// <summary>
        /// Reads the server-assigned order id from a {Order, Items} reply. The cast throws if the
        /// reply carries no Order.Id.
        /// </summary>
        private static uint Id(JToken t) => (uint)t["Order"]["Id"];

        [Fact] // J37
        public void PlaceUpdateAndDeleteAnOrder()
        {
            // The test takes the value Exec returns as the new menu item's id. Stock starts at 10,
            // so the later checks can trace it: 10 − 2 = 8, then 8 − 1 = 7 when the line grows to
            // 3, then back to 10 when the line is removed.
            long menuItem = Exec("INSERT INTO menu_items (name, is_inventory, quantity) VALUES ('torders stock', 1, 10)");
            var item = Item("torders stock", 2, (uint)menuItem);
            item["Additionals"] = new JArray(new JObject { ["ItemName"] = "torders extra", ["Quantity"] = 1, ["Price"] = 1 });
            var placed = Place(f, new JObject { ["OrderType"] = 1, ["TableId"] = 9001, ["TableTag"] = "A1" }, item);
            uint id = Id(placed);
            // The test inserts a kitchen ticket row by hand, so the update further down has a row
            // it can copy type and table into. The table column is backquoted because TABLE is a
            // reserved word in MySQL.
            long kds = Exec("INSERT INTO order_kds (order_id, order_type, `table`, status) VALUES (@p0, 1, 'A1', 0)", id);

            // The order's ticket number must equal the counter as it stands after placing, and it
            // must also be stored on the order row.
            Assert.Equal(Scalar("SELECT current_number FROM setting_tickets").ToString(), (string)placed["Order"]["TicketNum"]);
            Assert.Equal(placed["Order"]["TicketNum"].ToString(), Scalar("SELECT ticket_num FROM order_lists WHERE id=@p0", id));
            long itemId = Convert.ToInt64(Scalar("SELECT id FROM order_items WHERE order_id=@p0 AND quantity=2", id));
            Assert.Equal("torders extra", Scalar("SELECT item_name FROM order_items_additionals WHERE order_id=@p0 AND parent_id=@p1", id, itemId));
            Assert.True(CSRedisORM.DB.SIsMember("OrderLists", id));
            // Stock is deducted asynchronously, so the test polls until 10 − 2 = 8 rather than
            // reading once.
            Assert.True(Until(() => Convert.ToInt32(Scalar("SELECT quantity FROM menu_items WHERE id=@p0", menuItem)) == 8), "stock not deducted");

            // An update keeps the ticket number, changes the line, moves stock by the difference and copies a new type or table to the kitchen ticket.
            var order = (JObject)placed["Order"];
            order["OrderType"] = 2;
            order["TableId"] = 9002;
            order["TableTag"] = "B2";
            var line = (JObject)placed["Items"][0];
            line["Quantity"] = 3;
            var updated = f.Json(Post, "/v1/orders/orderlist", new JObject { ["Order"] = order, ["Items"] = new JArray(line) });
            Assert.Equal(id, Id(updated));
            Assert.Equal(order["TicketNum"].ToString(), Scalar("SELECT ticket_num FROM order_lists WHERE id=@p0", id));
            Assert.Equal(3, Convert.ToInt32(Scalar("SELECT quantity FROM order_items WHERE id=@p0", itemId)));
            Assert.True(Until(() => Convert.ToInt32(Scalar("SELECT quantity FROM menu_items WHERE id=@p0", menuItem)) == 7), "stock not adjusted");
            Assert.Equal(2, Convert.ToInt32(Scalar("SELECT order_type FROM order_kds WHERE id=@p0", kds)));
            Assert.Equal("B2", Scalar("SELECT `table` FROM order_kds WHERE id=@p0", kds));

            // An update that takes every line off gives their stock back.
            f.Json(Post, "/v1/orders/orderlist", new JObject { ["Order"] = order, ["Items"] = new JArray() });
            // Once a line is left out of an update, its order_items row is deleted.
            Assert.Null(Scalar("SELECT id FROM order_items WHERE id=@p0", itemId));
            Assert.True(Until(() => Convert.ToInt32(Scalar("SELECT quantity FROM menu_items WHERE id=@p0", menuItem)) == 10), "stock not restored");

            // Deleting an order returns 1, and it removes both the row and the order's entry in
            // the cache set.
            Assert.Equal(1, (int)f.Json(Delete, "/v1/orders/orderlist/" + id));
            Assert.Null(Scalar("SELECT id FROM order_lists WHERE id=@p0", id));
            Assert.False(CSRedisORM.DB.SIsMember("OrderLists", id));
        }

        [Fact] // J37: an order that is no longer open (status != 0) takes no changes
        public void AClosedOrderIsRefused()
        {
            // The item name is unique to this test, which keeps its rows apart from those of other
            // tests.
            var placed = Place(f, new JObject { ["OrderType"] = 1 }, Item("torders locked"));
            uint id = Id(placed);
            // The test closes the order straight in the database, because only status 0 counts as
            // open.
            Exec("UPDATE order_lists SET status=1 WHERE id=@p0", id);
            var order = (JObject)placed["Order"];
            order["Notes"] = "changed";
            // Send is used rather than Json because the reply is expected to fail, and the test
            // reads its status and body itself.
            var res = f.Send(Post, "/v1/orders/orderlist", new JObject { ["Order"] = order, ["Items"] = placed["Items"] });
            Assert.False(res.IsSuccessStatusCode);
            Assert.Contains("Order Locked", res.Content.ReadAsStringAsync().Result);
            // The notes column is still null, which shows the refused request wrote nothing.
            Assert.Null(Scalar("SELECT notes FROM order_lists WHERE id=@p0", id));
        }

        [Fact] // J37: SettingTickets roll-over and daily reset
        public void TicketNumberRollsOverAndResets()
        {
            // The test saves the reset time so the finally block can put it back. Only reset_time
            // is restored there; current_number is left as the test set it.
            var reset = (DateTime)Scalar("SELECT reset_time FROM setting_tickets");
            try
            {
                // With the counter at its roll-over value, the next ticket wraps to 1 and the one
                // after that is 2.
                Exec("UPDATE setting_tickets SET current_number=roll_over");
                Assert.Equal("1", (string)Place(f, new JObject { ["OrderType"] = 1 })["Order"]["TicketNum"]);
                Assert.Equal("2", (string)Place(f, new JObject { ["OrderType"] = 1 })["Order"]["TicketNum"]);

                // The reset time is moved into the past while the counter is at 50. The next order
                // resets the counter to 1 instead of taking 51, and the server moves reset_time
                // forward by no more than a day.
                Exec("UPDATE setting_tickets SET current_number=50, reset_time=NOW() - INTERVAL 1 HOUR");
                Assert.Equal("1", (string)Place(f, new JObject { ["OrderType"] = 1 })["Order"]["TicketNum"]);
                var next = (DateTime)Scalar("SELECT reset_time FROM setting_tickets");
                Assert.InRange(next, DateTime.Now, DateTime.Now.AddDays(1));
            }
            finally
            {
                Exec("UPDATE setting_tickets SET reset_time=@p0", reset);
            }
        }

        [Fact] // J38
        public void LookUpOrders()
        {
            // The customer id is 700000 plus the last five digits of the tick count. It scopes the
            // filters below to this test's order, and other tests use other base values.
            int customer = 700000 + Environment.TickCount % 100000;
            var item = Item("torders lookup");
            item["Additionals"] = new JArray(new JObject { ["ItemName"] = "torders lookup extra", ["Quantity"] = 1 });
            uint id = Id(Place(f, new JObject { ["OrderType"] = 2, ["CustomerId"] = customer }, item));

            var one = f.Json(Get, "/v1/orders/orderlist/" + id);
            Assert.Equal(id, (uint)one["Order"]["Id"]);
            Assert.Equal("torders lookup extra", (string)one["Items"][0]["Additionals"][0]["ItemName"]);
            // Page 1 with a page size of 100000 is big enough that the new order shows up in the
            // plain list.
            Assert.Contains(f.Json(Get, "/v1/orders/orderlist/1/100000"), o => (uint)o["Id"] == id);
            // Filtering by this customer must return exactly one order, this one.
            Assert.Equal(new[] { id }, f.Json(Get, $"/v1/orders/orderlist/filter?CustomerId={customer}").Select(o => (uint)o["Id"]));
            // The orderfilters route answers only true or false, telling whether any order
            // matches. The order is type 2 with status 0, so it matches. The pipe list 1|3 on the
            // next line names types it does not have, so the answer is false.
            Assert.True((bool)f.Json(Get, $"/v1/orders/orderfilters/filter?orderType=2&status=0&customerId={customer}"));
            Assert.False((bool)f.Json(Get, $"/v1/orders/orderfilters/filter?orderType=1|3&customerId={customer}"));
            // Narrowed by how the order was paid.
            Exec("INSERT INTO order_payments (order_id, payment_method) VALUES (@p0, 1)", id);
            Assert.True((bool)f.Json(Get, $"/v1/orders/orderfilters/filter?paymentMethod=1&customerId={customer}"));
            Assert.False((bool)f.Json(Get, $"/v1/orders/orderfilters/filter?paymentMethod=2|3&customerId={customer}"));
            // The history list is paged (page 1, size 10) and returns a Count together with the
            // List.
            var history = f.Json(Get, $"/v1/orders/orderhistory/1/10/filter?customerId={customer}");
            Assert.Equal(1, (int)history["Count"]);
            Assert.Equal(id, (uint)history["List"][0]["Id"]);
        }

        [Fact] // J39
        public void EditRawOrderLines()
        {
            // An order with no lines, so the raw line endpoints below work on a clean order.
            uint order = Id(Place(f, new JObject { ["OrderType"] = 1 }));
            // A raw line is added straight through the orderitem route, bypassing the full-order
            // POST. The reply is the stored line with its new Id.
            var line = f.Json(Post, "/v1/orders/orderitem", new JObject { ["OrderId"] = order, ["ItemName"] = "torders raw", ["Quantity"] = 1, ["Price"] = 2 });
            uint lineId = (uint)line["Id"];
            line["Quantity"] = 4;
            f.Json(Put, "/v1/orders/orderitem/" + lineId, line);
            Assert.Equal(4, Convert.ToInt32(Scalar("SELECT quantity FROM order_items WHERE id=@p0", lineId)));
            // A line can be found three ways: by order id in the path, by orderid in the query,
            // and in the unfiltered list.
            Assert.Contains(f.Json(Get, "/v1/orders/orderitem/" + order), i => (uint)i["Id"] == lineId);
            Assert.Contains(f.Json(Get, "/v1/orders/orderitem?orderid=" + order), i => (uint)i["Id"] == lineId);
            Assert.Contains(f.Json(Get, "/v1/orders/orderitem"), i => (uint)i["Id"] == lineId);

            var add = f.Json(Post, "/v1/orders/orderitemadditional", new JObject { ["OrderId"] = order, ["ParentId"] = lineId, ["ItemName"] = "torders raw extra", ["Quantity"] = 1 });
            uint addId = (uint)add["Id"];
            add["ItemName"] = "torders raw extra 2";
            f.Json(Put, "/v1/orders/orderitemadditional/" + addId, add);
            Assert.Equal("torders raw extra 2", Scalar("SELECT item_name FROM order_items_additionals WHERE id=@p0", addId));
            Assert.Contains(f.Json(Get, "/v1/orders/orderitemadditional/" + lineId), a => (uint)a["Id"] == addId);
            Assert.Contains(f.Json(Get, "/v1/orders/orderitemadditional"), a => (uint)a["Id"] == addId);

            // The additional is deleted before its parent line. Each delete returns 1, and neither
            // row remains afterwards.
            Assert.Equal(1, (int)f.Json(Delete, "/v1/orders/orderitemadditional/" + addId));
            Assert.Equal(1, (int)f.Json(Delete, "/v1/orders/orderitem/" + lineId));
            Assert.Null(Scalar("SELECT id FROM order_items WHERE id=@p0", lineId));
            Assert.Null(Scalar("SELECT id FROM order_items_additionals WHERE id=@p0", addId));
        }

        [Fact] // J40 (and the lock and select lists of J38)
        public void LockOrSelectAnOrderForOneStation()
        {
            // This uses the same per-test customer scheme as LookUpOrders, but with an 800000
            // base.
            int customer = 800000 + Environment.TickCount % 100000;
            uint id = Id(Place(f, new JObject { ["OrderType"] = 1, ["CustomerId"] = customer }));

            // The route is {order}/{station}/{1 to lock, 0 to release}. It returns 1 on success
            // and −1 when another station holds the lock, and the holder's code is stored in the
            // locked column.
            Assert.Equal(1, (int)f.Json(Put, $"/v1/orders/orderlocker/{id}/st1/1"));
            Assert.Equal("st1", Scalar("SELECT locked FROM order_lists WHERE id=@p0", id));
            // Locking again from the station that already holds the lock still returns 1.
            Assert.Equal(1, (int)f.Json(Put, $"/v1/orders/orderlocker/{id}/st1/1"));
            Assert.Equal(-1, (int)f.Json(Put, $"/v1/orders/orderlocker/{id}/st2/1")); // held by another station
            Assert.Equal("st1", Scalar("SELECT locked FROM order_lists WHERE id=@p0", id));
            Assert.Equal(id, (uint)f.Json(Get, $"/v1/orders/orderlocker/{id}/st1")["Id"]);
            // Reading the order as a station that does not hold the lock returns JSON null instead
            // of the order.
            Assert.Equal(JTokenType.Null, f.Json(Get, $"/v1/orders/orderlocker/{id}/st2").Type);
            Assert.Equal("st1", (string)f.Json(Get, $"/v1/orders/orderlocker/{id}")["Locked"]);
            // A second order for the same customer, neither locked nor selected, so the locked
            // list must still hold only the first order. Count and the single entry are checked
            // together as a tuple.
            Place(f, new JObject { ["OrderType"] = 1, ["CustomerId"] = customer }); // neither locked nor selected
            var locked = f.Json(Get, $"/v1/orders/orderlocker/1/10/filter?customerid={customer}");
            Assert.Equal((id, 1), ((uint)locked["List"].Single()["Id"], (int)locked["Count"]));
            Assert.Equal(-1, (int)f.Json(Put, $"/v1/orders/orderlocker/{id}/st2/0")); // another station can't release it
            Assert.Equal("st1", Scalar("SELECT locked FROM order_lists WHERE id=@p0", id));
            Assert.Equal(1, (int)f.Json(Put, $"/v1/orders/orderlocker/{id}/st1/0"));
            // Releasing writes the string "0" into locked, not null.
            Assert.Equal("0", Scalar("SELECT locked FROM order_lists WHERE id=@p0", id));

            // Released by the station's code alone, the update names no order id, and no id 0 goes to the sync set.
            f.Json(Put, $"/v1/orders/orderlocker/{id}/st1/1");
            CSRedisORM.DB.SRem("OrderLists", 0);
            // With order id 0, the release is made by the station code alone and must still free
            // the order locked above.
            f.Json(Put, "/v1/orders/orderlocker/0/st1/0");
            Assert.Equal("0", Scalar("SELECT locked FROM order_lists WHERE id=@p0", id));
            Assert.False(CSRedisORM.DB.SIsMember("OrderLists", 0));

            // PATCH with 1 marks the order selected. It can then be fetched by id and shows up in
            // the selected list for this customer.
            Assert.Equal(1, (int)f.Json(HttpMethod.Patch, $"/v1/orders/orderselect/{id}/1"));
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT selected FROM order_lists WHERE id=@p0", id)));
            Assert.Equal(id, (uint)f.Json(Get, $"/v1/orders/orderselect/{id}/1")["Id"]);
            var selected = f.Json(Get, $"/v1/orders/orderselect/1/10/filter?customerid={customer}");
            Assert.Equal((id, 1), ((uint)selected["List"].Single()["Id"], (int)selected["Count"]));
        }

        [Fact] // J41
        public void ChangeWhoHandlesAnOrder()
        {
            // The order is placed as type 3.
            uint id = Id(Place(f, new JObject { ["OrderType"] = 3 }));
            // Each route takes the order id in its path and only the fields it changes in its
            // body. Name goes to server_tag, Id goes to operator_id or driver, and IsPickup goes
            // to is_pickup.
            f.Json(Put, "/v1/orders/orderdriver/" + id, new JObject { ["Id"] = 7 });
            f.Json(Put, "/v1/orders/orderoperator/" + id, new JObject { ["Id"] = 5, ["Name"] = "torders server" });
            f.Json(Put, "/v1/orders/ordernotepickup/" + id, new JObject { ["IsPickup"] = 1 });
            Assert.Equal(7, Convert.ToInt32(Scalar("SELECT driver FROM order_lists WHERE id=@p0", id)));
            Assert.Equal(5, Convert.ToInt32(Scalar("SELECT operator_id FROM order_lists WHERE id=@p0", id)));
            Assert.Equal("torders server", Scalar("SELECT server_tag FROM order_lists WHERE id=@p0", id));
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT is_pickup FROM order_lists WHERE id=@p0", id)));
        }

        [Fact] // J42
        public void HoldItemsForATimedKitchenSend()
        {
            var placed = Place(f, new JObject { ["OrderType"] = 1 }, Item("torders later"), Item("torders now"));
            // The server assigns line Ids in the order the items were sent, so index 0 is the
            // delayed line and index 1 is the one sent now.
            uint id = Id(placed), later = (uint)placed["Items"][0]["Id"], now = (uint)placed["Items"][1]["Id"];
            // ScheduledTime is in minutes from now, and 0 means do not hold the line.
            f.Json(Put, "/v1/orders/orderitemschedule/" + id, new JArray(
                new JObject { ["OrderID"] = id, ["ItemID"] = later, ["ScheduledTime"] = 15 },
                new JObject { ["OrderID"] = id, ["ItemID"] = now, ["ScheduledTime"] = 0 }));
            // The schedule row for the order starts at status 0.
            Assert.Equal(0, Convert.ToInt32(Scalar("SELECT status FROM order_scheduled WHERE order_id=@p0", id)));
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT scheduled_send FROM order_items WHERE id=@p0", later)));
            // A one-minute margin either side of 15 minutes allows for clock and request delay.
            Assert.InRange((DateTime)Scalar("SELECT scheduled_time FROM order_items WHERE id=@p0", later), DateTime.Now.AddMinutes(14), DateTime.Now.AddMinutes(16));
            Assert.Equal(0, Convert.ToInt32(Scalar("SELECT scheduled_send FROM order_items WHERE id=@p0", now)));
            // The unscheduled line is not flagged for a timed send and has no send time.
            Assert.Null(Scalar("SELECT scheduled_time FROM order_items WHERE id=@p0", now));
        }

        [Fact] // J43
        public void MergeOrders()
        {
            var master = Place(f, new JObject { ["OrderType"] = 1 }, Item("torders master"));
            var slave = Place(f, new JObject { ["OrderType"] = 1 }, Item("torders slave"));
            uint masterId = Id(master), slaveId = Id(slave), slaveLine = (uint)slave["Items"][0]["Id"];
            var masterOrder = (JObject)master["Order"];
            masterOrder["Total"] = 10;
            // The merge moves the slave's lines onto the master and returns the master order. The
            // slave is closed with status −1 and gets a void record whose note names the master's
            // id.
            var merged = f.Json(Post, "/v1/orders/ordermerge", new JObject { ["MasterID"] = masterId, ["SlaveID"] = slaveId, ["MasterOrder"] = masterOrder });
            Assert.Equal(masterId, (uint)merged["Id"]);
            Assert.Equal(masterId, Convert.ToUInt32(Scalar("SELECT order_id FROM order_items WHERE id=@p0", slaveLine)));
            Assert.Equal(10m, Convert.ToDecimal(Scalar("SELECT total FROM order_lists WHERE id=@p0", masterId)));
            Assert.Equal(-1, Convert.ToInt32(Scalar("SELECT status FROM order_lists WHERE id=@p0", slaveId)));
            Assert.Equal("Merge Table to Order" + masterId, Scalar("SELECT notes FROM order_void_lists WHERE order_id=@p0", slaveId));
        }

        [Fact] // J44
        public void UndoASplitBill()
        {
            // The order is placed already marked as split, and the test then inserts one split and
            // one split line by hand.
            var placed = Place(f, new JObject { ["OrderType"] = 1, ["IsSplit"] = 1 }, Item("torders split"));
            uint id = Id(placed);
            long split = Exec("INSERT INTO order_split_lists (order_id, amount) VALUES (@p0, 5)", id);
            Exec("INSERT INTO order_split_items (order_id, order_item_id, split_id, quantity) VALUES (@p0, @p1, @p2, 1)", id, (uint)placed["Items"][0]["Id"], split);
            // Voiding the split returns 1, clears is_split and deletes every split list and split
            // item row for the order. COUNT(*) comes back as a long, which is why the expected
            // value is 0L.
            Assert.Equal(1, (int)f.Json(Put, "/v1/orders/ordersplitvoid/" + id));
            Assert.Equal(0, Convert.ToInt32(Scalar("SELECT is_split FROM order_lists WHERE id=@p0", id)));
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM order_split_lists WHERE order_id=@p0", id));
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM order_split_items WHERE order_id=@p0", id));
        }

        /// <summary>
        /// A kitchen printer (type 2) whose queue is a folder of the print-queue stand-in, and a template that prints the
        /// item lines, set as the template of the option (voidOrder, voidItem); the returned action puts all back.
        /// </summary>
        private static (uint id, string folder, Action remove) KitchenPrinter(string name, string option)
        {
            // The title and printer_name are both set to the given name, and type is 2. The
            // printer's id is returned so test items can be routed to it through their Printer
            // field.
            uint id = (uint)Exec("INSERT INTO setting_printer_lists (title, printer_name, type, package) VALUES (@p0, @p0, 2, '')", name);
            long template = Exec("INSERT INTO setting_printer_templates (title) VALUES (@p0)", name);
            // The template gets a single format row of type 'items', so a printed slip holds the
            // item lines the tests look for.
            Exec("INSERT INTO setting_printer_formats (parent_id, type, sort, status) VALUES (@p0, 'items', 1, 1)", template);
            // The option's current value is kept for the undo action, and the option is then
            // pointed at the new template's id.
            object old = Scalar("SELECT value FROM setting_config_options WHERE title=@p0", option);
            Exec("UPDATE setting_config_options SET value=@p1 WHERE title=@p0", option, template.ToString());
            string folder = PrintQueue(name);
            Directory.CreateDirectory(folder);
            // Job files left in the queue folder from an earlier run are deleted, so the first job
            // a test finds is its own.
            foreach (string prn in Directory.GetFiles(folder)) File.Delete(prn);
            // SettingListCache.Rest is called after the settings rows change, both here and in the
            // undo action.
            SettingListCache.Rest();
            return (id, folder, () =>
            {
                // The undo puts the option back first. It then removes rows child before parent:
                // formats, then template, then printer.
                Exec("UPDATE setting_config_options SET value=@p1 WHERE title=@p0", option, old);
                Exec("DELETE FROM setting_printer_formats WHERE parent_id=@p0", template);
                Exec("DELETE FROM setting_printer_templates WHERE id=@p0", template);
                Exec("DELETE FROM setting_printer_lists WHERE id=@p0", id);
                SettingListCache.Rest();
            });
        }

        [Fact] // J45
        public void VoidAWholeOrder()
        {
            var (printer, folder, remove) = KitchenPrinter("torders-void-order", "voidOrder");
            try
            {
                var item = Item("torders voided");
                // The item's Printer field holds the new printer's id as a string.
                item["Printer"] = printer.ToString();
                uint id = Id(Place(f, new JObject { ["OrderType"] = 1 }, item));
                // Kitchen ticket and kitchen item rows are inserted by hand, so the void can be
                // seen to reach them.
                long kds = Exec("INSERT INTO order_kds (order_id, status) VALUES (@p0, 0)", id);
                Exec("INSERT INTO order_kds_items (kds_id, order_id, status) VALUES (@p0, @p1, 0)", kds, id);

                // ItemId 0 asks for the whole order to be voided. The reply is the void record.
                var voided = f.Json(Post, "/v1/orders/ordervoid", new JObject { ["OrderId"] = id, ["ItemId"] = 0, ["Notes"] = "torders void" });
                uint voidId = (uint)voided["Id"];
                Assert.Equal(id, Convert.ToUInt32(Scalar("SELECT order_id FROM order_void_lists WHERE id=@p0 AND operator_id=1", voidId)));
                Assert.Equal(-1, Convert.ToInt32(Scalar("SELECT status FROM order_lists WHERE id=@p0", id)));
                // A MAX(status) of −1 shows that every line of the order was voided, not just one.
                Assert.Equal(-1, Convert.ToInt32(Scalar("SELECT MAX(status) FROM order_items WHERE order_id=@p0", id)));
                Assert.Equal(-1, Convert.ToInt32(Scalar("SELECT status FROM order_kds WHERE id=@p0", kds)));
                Assert.Equal(-1, Convert.ToInt32(Scalar("SELECT status FROM order_kds_items WHERE kds_id=@p0", kds)));
                Assert.Equal("torders void", (string)f.Json(Get, "/v1/orders/ordervoid/" + voidId)["Notes"]);
                Assert.Contains(f.Json(Get, "/v1/orders/ordervoid/filter?orderid=" + id), v => (uint)v["Id"] == voidId);
                Assert.Contains(f.Json(Get, "/v1/orders/ordervoid/1/100000"), v => (uint)v["Id"] == voidId);

                // The print call only queues the job, so the test polls the folder before reading
                // the first file as UTF-8 text.
                f.Json(Get, "/v1/print/printvoidorder/" + id);
                Assert.True(Until(() => PrintJobs(folder).Length > 0), "no void slip printed");
                Assert.Contains("torders voided", Encoding.UTF8.GetString(File.ReadAllBytes(PrintJobs(folder)[0])));
            }
            finally { remove(); }
        }

        [Fact] // J46
        public void VoidItems()
        {
            var (printer, folder, remove) = KitchenPrinter("torders-void-item", "voidItem");
            try
            {
                // Line A (qty 2) will be voided in full and line B (qty 3) only in part, so both
                // paths through the item void are covered.
                var a = Item("torders void all", 2); a["Printer"] = printer.ToString();
                var b = Item("torders void part", 3); b["Printer"] = printer.ToString();
                var placed = Place(f, new JObject { ["OrderType"] = 1 }, a, b);
                uint id = Id(placed), lineA = (uint)placed["Items"][0]["Id"], lineB = (uint)placed["Items"][1]["Id"];
                long kds = Exec("INSERT INTO order_kds (order_id, status) VALUES (@p0, 0)", id);
                // Each kitchen item row copies its line's quantity, so the split of B's row can be
                // checked with real numbers.
                long kdsA = Exec("INSERT INTO order_kds_items (kds_id, order_id, order_item_id, quantity, status) VALUES (@p0, @p1, @p2, 2, 0)", kds, id, lineA);
                long kdsB = Exec("INSERT INTO order_kds_items (kds_id, order_id, order_item_id, quantity, status) VALUES (@p0, @p1, @p2, 3, 0)", kds, id, lineB);

                var voids = new JArray(
                    new JObject { ["OrderId"] = id, ["OrderItemId"] = lineA, ["Quantity"] = 2, ["Notes"] = "torders item void" },
                    new JObject { ["OrderId"] = id, ["OrderItemId"] = lineB, ["Quantity"] = 1, ["Notes"] = "torders item void" });
                f.Json(Post, "/v1/orders/orderitemvoid", voids);
                Assert.Equal(2L, Scalar("SELECT COUNT(*) FROM order_void_lists WHERE order_id=@p0 AND operator_id=1", id));
                // A full void marks A's kitchen row −1. The partial void of B cuts its open row
                // from 3 to 2 and adds a separate −1 row for the 1 voided.
                Assert.Equal(-1, Convert.ToInt32(Scalar("SELECT status FROM order_kds_items WHERE id=@p0", kdsA)));
                Assert.Equal(2, Convert.ToInt32(Scalar("SELECT quantity FROM order_kds_items WHERE id=@p0 AND status=0", kdsB)));
                Assert.Equal(1, Convert.ToInt32(Scalar("SELECT quantity FROM order_kds_items WHERE order_item_id=@p0 AND status=-1", lineB)));

                // The void slip is printed from the same void entries, sent as OrderVoidLists in
                // the body of a GET.
                f.Json(Get, "/v1/print/printvoiditem/" + id, new JObject { ["OrderVoidLists"] = voids });
                Assert.True(Until(() => PrintJobs(folder).Length > 0), "no void slip printed");
                Assert.Contains("torders void part", Encoding.UTF8.GetString(File.ReadAllBytes(PrintJobs(folder)[0])));
            }
            finally { remove(); }
        }

        [Fact] // J47
        public void ArchiveAndUnarchiveOrders()
        {
            uint id = Id(Place(f, new JObject { ["OrderType"] = 1 }));
            // A payment row for the order, so archiving can be seen to reach payments as well as
            // orders.
            long pay = Exec("INSERT INTO order_payments (order_id) VALUES (@p0)", id);
            // Archive takes everything created up to the date, unarchive everything from it: old and future dates keep others' orders out.
            Exec("UPDATE order_lists SET created_at='2001-01-01' WHERE id=@p0", id);
            Exec("UPDATE order_payments SET created_at='2001-01-01' WHERE id=@p0", pay);
            // The cut-off is posted as a bare date string: rows created on 2001-01-01 fall before
            // 2001-01-02 and are archived.
            f.Json(Post, "/v1/orders/orderarchive", "2001-01-02");
            Assert.True(Until(() => Convert.ToInt32(Scalar("SELECT is_archive FROM order_lists WHERE id=@p0", id)) == 1), "order not archived");
            Assert.True(Until(() => Convert.ToInt32(Scalar("SELECT is_archive FROM order_payments WHERE id=@p0", pay)) == 1), "payment not archived");

            Exec("UPDATE order_lists SET created_at='2037-06-01' WHERE id=@p0", id);
            Exec("UPDATE order_payments SET created_at='2037-06-01' WHERE id=@p0", pay);
            // The unarchive cut-off of 2037-05-31 covers rows dated 2037-06-01, which turns
            // is_archive back to 0. Both steps are polled with Until.
            f.Json(Delete, "/v1/orders/orderarchive", "2037-05-31");
            Assert.True(Until(() => Convert.ToInt32(Scalar("SELECT is_archive FROM order_lists WHERE id=@p0", id)) == 0), "order not unarchived");
            Assert.True(Until(() => Convert.ToInt32(Scalar("SELECT is_archive FROM order_payments WHERE id=@p0", pay)) == 0), "payment not unarchived");
        }

        [Fact] // J48
        public void AnOutsideClientPullsOrders()
        {
            // This uses the same per-test customer scheme, with a 900000 base.
            int customer = 900000 + Environment.TickCount % 100000;
            uint id = Id(Place(f, new JObject { ["OrderType"] = 1, ["CustomerId"] = customer }, Item("torders pulled")));
            // The outside client's page nests each order's lines under OrderItemList. With only
            // one order for this customer, Count is 1.
            var page = f.Json(Get, $"/v1/orders/ordersync/1/10/filter?customerid={customer}", token: "");
            Assert.Equal(1, (int)page["Count"]);
            Assert.Equal("torders pulled", (string)page["List"][0]["OrderItemList"][0]["ItemName"]);
            // PUT on the order's id marks it as pulled by setting is_syncronized to 1, and it
            // returns 1.
            Assert.Equal(1, (int)f.Json(Put, "/v1/orders/ordersync/" + id));
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT is_syncronized FROM order_lists WHERE id=@p0", id)));
        }
    }
}
