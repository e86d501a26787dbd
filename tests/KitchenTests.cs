/*
 * Drives kitchen printing and the kitchen display through the server's HTTP routes, then checks
 * the results in print-queue folders and in database rows. Each test builds its own Shop, which
 * creates a template, printers, a payment terminal and a station through the settings routes,
 * places orders with NewOrder and sends print requests as that station. WaitPrint polls a
 * printer's queue folder until a job holds the expected text, and MySqlORM reads confirm item,
 * order and KDS statuses. Disposing the Shop deletes its printers, queue folders, station,
 * terminal and template.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.GlobalCache;
using Xunit;
using static Tests.ServerFixture;

namespace Tests
{
    [Collection("server")]
    public class KitchenTests
    {
        private readonly ServerFixture f;
        public KitchenTests(ServerFixture fixture) => f = fixture;

        [Fact] // J49
        public void SendAnOrderToTheKitchen()
        {
            // kitchen: true adds the kitchen, KDS and packer printers; the using declaration
            // disposes the Shop, and with it every printer it made, when the test ends.
            using var s = new Shop(f, kitchen: true);
            // The 12.50 total is split evenly, so each of the two items is priced 6.25, and both
            // items are routed to the kitchen printer and the KDS screen.
            var (orderId, itemIds) = s.NewOrder(12.50m, "Beef Noodle", "Spring Roll");

            // The body is an empty JSON array, the same body every printkitchen call in this class
            // sends.
            Assert.Equal(HttpStatusCode.OK, s.Send(HttpMethod.Post, $"/v1/print/printkitchen/{orderId}/0", "[]").StatusCode);

            // Waits for the kitchen job that holds "Spring Roll" and keeps its text for the checks
            // below; the job begins with the two bytes ESC and @.
            string ticket = s.WaitPrint(s.Kitchen, "Spring Roll");
            Assert.StartsWith("\x1b@", ticket);
            Assert.Contains("Beef Noodle", ticket);
            // The template's first line is "TICKET {TicketNum}", so the printed number must match
            // the order row's TicketNum.
            Assert.Contains("TICKET " + s.Order(orderId).TicketNum, ticket);
            s.WaitPrint(s.Packer, "Beef Noodle");
            // The station's checklist printer is the receipt printer, so the checklist lands in
            // the receipt queue.
            s.WaitPrint(s.Receipt, "Spring Roll"); // the checklist

            // SendStatus is written after printing finishes, so it is polled for up to 10 s rather
            // than read once.
            Assert.True(Until(() => s.Order(orderId).SendStatus == 1, 10000), "timed out");
            Assert.All(MySqlORM.DB.Select<OrderItems>().Where(i => i.OrderId == orderId).ToList(), i => Assert.Equal(1, i.Status));
            var kds = MySqlORM.DB.Select<OrderKds>().Where(k => k.OrderId == orderId).ToOne();
            Assert.Equal((sbyte)0, kds.Status);
            var kdsItems = MySqlORM.DB.Select<OrderKdsItems>().Where(k => k.KdsId == kds.Id).ToList();
            // Both id lists are sorted before comparing, so the KDS items only need to match the
            // order items as a set, one KDS item per order item.
            Assert.Equal(itemIds.OrderBy(i => i), kdsItems.Select(k => k.OrderItemId).OrderBy(i => i));

            // A kitchen printer whose template is gone prints no ticket, and the items stay unsent.
            var (unsent, _) = s.NewOrder(5m, "Tofu");
            // Edits the cached printer entry the server prints from; nothing here writes the
            // database, and Dispose deletes the printer anyway.
            SettingListCache.SettingPrinterLists.Single(p => p.Id == s.Kitchen).FormatId = 0;
            s.Send(HttpMethod.Post, $"/v1/print/printkitchen/{unsent}/0", "[]");
            // The wait is expected to time out after 3 s with SendStatus still 0; any change
            // inside that window fails the test.
            Assert.False(Until(() => s.Order(unsent).SendStatus != 0, 3000), "the items were marked sent");
            Assert.All(MySqlORM.DB.Select<OrderItems>().Where(i => i.OrderId == unsent).ToList(), i => Assert.Equal(0, i.Status));
        }

        [Fact] // J50
        public void RunTheKitchenDisplay()
        {
            using var s = new Shop(f, kitchen: true);
            var (orderId, _) = s.NewOrder(9m, "Dumplings", "Green Tea");
            s.Send(HttpMethod.Post, $"/v1/print/printkitchen/{orderId}/0", "[]");
            // The KDS items are written after the kitchen request returns, so the test waits for
            // both rows before reading the screen.
            Assert.True(Until(() => MySqlORM.DB.Select<OrderKdsItems>().Where(k => k.OrderId == orderId).Count() == 2, 10000), "timed out");

            var screen = (JArray)s.Json(HttpMethod.Get, $"/v1/orders/orderkdsdisplay/kds/{s.Kds}/0/0/0/0");
            // Single fails if the screen shows this order as no ticket or as more than one.
            var ticket = screen.Single(t => (uint)t["OrderId"] == orderId);
            var items = (JArray)ticket["OrderItemList"];
            // Names are sorted, so the order in which the screen lists the items does not matter.
            Assert.Equal(new[] { "Dumplings", "Green Tea" }, items.Select(i => (string)i["ItemName"]).OrderBy(n => n));
            ulong kdsId = (ulong)ticket["Id"];

            // Bumping one item leaves the ticket open; bumping the last one closes it.
            items[0]["Status"] = 1;
            // Status is changed in the JSON taken from the screen, and just that one item is sent
            // back as a one-element array.
            s.Json(HttpMethod.Put, $"/v1/orders/orderkdsitemdisplay/{kdsId}", new JArray(items[0]));
            // One of the two items is still open, so the ticket keeps Status 0.
            Assert.Equal((sbyte)0, MySqlORM.DB.Select<OrderKds>().Where(k => k.Id == kdsId).ToOne().Status);
            items[1]["Status"] = 1;
            s.Json(HttpMethod.Put, $"/v1/orders/orderkdsitemdisplay/{kdsId}", new JArray(items[1]));
            var closed = MySqlORM.DB.Select<OrderKds>().Where(k => k.Id == kdsId).ToOne();
            // With both items bumped the ticket gets Status 1 and an EndAt time, and it leaves the
            // screen.
            Assert.Equal((sbyte)1, closed.Status);
            Assert.NotNull(closed.EndAt);
            Assert.DoesNotContain(s.Json(HttpMethod.Get, $"/v1/orders/orderkdsdisplay/kds/{s.Kds}/0/0/0/0"), t => (uint)t["OrderId"] == orderId);

            // Un-bumping reopens it as a callback.
            items[1]["Status"] = 0;
            // Setting the second item back to 0 reopens the closed ticket: Status returns to 0 and
            // IsCallback becomes 1.
            s.Json(HttpMethod.Put, $"/v1/orders/orderkdsitemdisplay/{kdsId}", new JArray(items[1]));
            var reopened = MySqlORM.DB.Select<OrderKds>().Where(k => k.Id == kdsId).ToOne();
            Assert.Equal((sbyte)0, reopened.Status);
            Assert.Equal((sbyte)1, reopened.IsCallback);
            Assert.Contains(s.Json(HttpMethod.Get, $"/v1/orders/orderkdsdisplay/kds/{s.Kds}/0/0/0/0"), t => (uint)t["OrderId"] == orderId);

            // A deleted ticket leaves the screen.
            s.Json(HttpMethod.Put, $"/v1/orders/orderkdsdisplay/{kdsId}/delete", new { });
            Assert.DoesNotContain(s.Json(HttpMethod.Get, $"/v1/orders/orderkdsdisplay/kds/{s.Kds}/0/0/0/0"), t => (uint)t["OrderId"] == orderId);
        }

        [Fact] // J51
        public void ReprintForKdsPackerOrChecklist()
        {
            using var s = new Shop(f, kitchen: true);
            var (orderId, _) = s.NewOrder(7m, "Fried Rice");

            // The checklist is printed before any kitchen request, straight to the receipt printer
            // that serves as the checklist printer.
            s.Send(HttpMethod.Post, $"/v1/print/printchecklist/{orderId}");
            s.WaitPrint(s.Receipt, "Fried Rice");

            s.Send(HttpMethod.Post, $"/v1/print/printkitchen/{orderId}/0", "[]");
            s.WaitPrint(s.Kitchen, "Fried Rice");
            s.WaitPrint(s.Packer, "Fried Rice");
            // The KDS ticket made by the kitchen request supplies the id that the printkds route
            // needs.
            var kds = MySqlORM.DB.Select<OrderKds>().Where(k => k.OrderId == orderId).ToOne();
            // Deletes the jobs printed so far, so the WaitPrint calls below can only match the
            // reprints and not the first prints.
            s.ClearPrints();

            // The route names the order, the KDS ticket and the printer, here the kitchen printer.
            Assert.Equal(HttpStatusCode.OK, s.Send(HttpMethod.Post, $"/v1/print/printkds/{orderId}/{kds.Id}/{s.Kitchen}").StatusCode);
            s.WaitPrint(s.Kitchen, "Fried Rice");
            Assert.Equal(HttpStatusCode.OK, s.Send(HttpMethod.Post, $"/v1/print/printpacker/{orderId}/0", "[]").StatusCode);
            s.WaitPrint(s.Packer, "Fried Rice");
        }

        /// <summary>
        /// A station of this group's own, set up through the settings routes as the back office
        /// does: a print template (ticket number, items, pay-by-QR image), a receipt printer (also
        /// the checklist printer), a PAX terminal and, for the kitchen, a kitchen printer, a KDS
        /// screen and a packer printer. The print queues are folders of the print-spooler stand-in.
        /// Dispose removes it all again, so the printers never print for other groups' orders.
        /// </summary>
        public sealed class Shop : IDisposable
        {
            private readonly ServerFixture f;
            /// <summary>
            /// "tpay" plus the first 8 hex digits of a new GUID; it prefixes every printer name, so
            /// Dispose can find this Shop's printers by prefix.
            /// </summary>
            private readonly string tag = "tpay" + Guid.NewGuid().ToString("N").Substring(0, 8);
            /// <summary>
            /// Kitchen, Kds and Packer stay 0 when the Shop is built without kitchen; NewOrder and
            /// ClearPrints check for that 0.
            /// </summary>
            public readonly uint Template, Receipt, Kitchen, Kds, Packer, Station;
            public readonly int Terminal;

            public Shop(ServerFixture f, bool kitchen = false)
            {
                this.f = f;
                Template = (uint)Json(HttpMethod.Post, "/v1/setting/printertemplate", new { Title = tag, Separate = 0, Copies = 1, Language = "1" })["Id"];
                // The template holds three lines in Sort order: the ticket number text, the order
                // items and a QR image.
                Json(HttpMethod.Post, "/v1/setting/printertemplateformat", new
                {
                    Id = Template,
                    FormatList = new object[]
                    {
                        new { ParentId = Template, Type = "Text", Notes = "TICKET {TicketNum}", Width = 1, Sort = 1, Status = 1 },
                        new { ParentId = Template, Type = "Items", Width = 1, Sort = 2, Status = 1 },
                        new { ParentId = Template, Type = "QRImage", Width = 1, Sort = 3, Status = 1 },
                    },
                });
                // The same printer serves as the station's receipt printer and as its checklist
                // printer.
                Receipt = Printer("receipt", 1, 0, null);
                if (kitchen)
                {
                    Kitchen = Printer("kitchen", 2, 0, null);
                    // COMType 4 gets no queue folder in Printer, so nothing can wait on KDS jobs
                    // in a folder; the KDS is checked through its routes and rows.
                    Kds = Printer("kds", 2, 4, null);
                    Packer = Printer("packer", 4, 0, "2");
                }
                Terminal = (int)Json(HttpMethod.Post, "/v1/setting/terminal", new
                {
                    Name = tag, Manufacturer = "PAX", Model = "A920", CommunicationType = "TCP", Ip = "127.0.0.9", Port = "10009", TimeOut = "60000",
                    IsScreenPinpad = 0, PinpadSignature = 0, PinpadTipAdjustment = 0,
                })["Id"];
                // The station is created last because its body names the receipt printer, the
                // template and the terminal by id.
                Station = (uint)Json(HttpMethod.Post, "/v1/setting/station", new
                {
                    Name = tag, ReceiptPrinter = Receipt, ChecklistPrinter = Receipt, ChecklistTemplate = Template, Terminal, IsMaster = 0,
                })["Id"];
            }

            private uint Printer(string kind, byte type, sbyte comType, string package)
            {
                string name = tag + "-" + kind;
                // Only printers whose COMType is not 4 get a queue folder, which must exist before
                // the server can put jobs in it.
                if (comType != 4) Directory.CreateDirectory(PrintQueue(name));
                // The bulk route answers with no id, so Printer reads the new row back by its
                // tag-based name, which is unique to this Shop.
                Buffet("ADD", new SettingPrinterLists { Title = name, PrinterName = name, Model = "TM-T88", PaperSize = 80, Type = type, COMType = comType, Package = package, FormatId = Template });
                return MySqlORM.DB.Select<SettingPrinterLists>().Where(p => p.PrinterName == name).ToOne().Id;
            }

            /// <summary>
            /// The bulk route takes an array of entries, each with the entity's full type name, the
            /// record serialized as a JSON string, and a command such as ADD or DELETE.
            /// </summary>
            private void Buffet(string command, SettingPrinterLists printer) =>
                Json(HttpMethod.Patch, "/v1/batch/bbuffet", new JArray(new JObject { ["model"] = typeof(SettingPrinterLists).FullName, ["data"] = JObject.FromObject(printer).ToString(), ["command"] = command }));

            /// <summary>
            /// Maps a printer id to its PrinterName in the database, then to that name's queue
            /// folder.
            /// </summary>
            private string QueueOf(uint printer) => PrintQueue(MySqlORM.DB.Select<SettingPrinterLists>().Where(p => p.Id == printer).ToOne().PrinterName);

            /// <summary>A request as the front end of this station sends it.</summary>
            public HttpResponseMessage Send(HttpMethod method, string path, object body = null, params (string, string)[] headers) =>
                f.Send(method, path, body, station: Station == 0 ? 1 : Station, headers: headers);

            /// <summary>
            /// Requests sent while the constructor runs, before Station is set, go out as station
            /// 1.
            /// </summary>
            public JToken Json(HttpMethod method, string path, object body = null, params (string, string)[] headers) =>
                f.Json(method, path, body, station: Station == 0 ? 1 : Station, headers: headers);

            /// <summary>A new order of one of each item, each routed to the kitchen printer and the KDS screen.</summary>
            public (uint, uint[]) NewOrder(decimal total, params string[] items)
            {
                // Each item is priced total divided by the item count, e.g. 9 split over two items
                // gives 4.5 each; Printer is "Kitchen,Kds" as ids, or "0" when there are no
                // kitchen printers.
                var body = new JObject
                {
                    ["Order"] = new JObject { ["OrderType"] = 2, ["Subtotal"] = total, ["Total"] = total, ["StationId"] = Station, ["OperatorId"] = 1, ["OrderDate"] = DateTime.Now },
                    ["Items"] = new JArray(items.Select(n => new JObject
                    {
                        ["ItemName"] = n, ["Quantity"] = 1, ["Price"] = total / items.Length, ["UnitPrice"] = total / items.Length, ["Total"] = total / items.Length,
                        ["Printer"] = Kitchen == 0 ? "0" : $"{Kitchen},{Kds}",
                    })),
                };
                var order = Json(HttpMethod.Post, "/v1/orders/orderlist", body);
                // Returns the new order id and the item ids in the order the response lists them.
                return ((uint)order["Order"]["Id"], order["Items"].Select(i => (uint)i["Id"]).ToArray());
            }

            public OrderLists Order(uint id) => MySqlORM.DB.Select<OrderLists>().Where(o => o.Id == id).ToOne();

            /// <summary>Waits for a print job in the printer's queue that holds the text (fails after 10 s); its bytes as Latin-1 text.</summary>
            public string WaitPrint(uint printer, string text)
            {
                // found is assigned inside the polling lambda, so it holds the matching job once
                // the condition succeeds.
                string found = null;
                // Every job file is reread on each poll and decoded as Latin-1, which maps each
                // byte to one character, so control bytes survive the text match.
                Assert.True(Until(() => (found = PrintJobs(QueueOf(printer)).Select(p => Encoding.Latin1.GetString(File.ReadAllBytes(p))).FirstOrDefault(t => t.Contains(text))) != null, 10000), "timed out");
                return found;
            }

            public void ClearPrints()
            {
                // Ids of 0 are skipped because without kitchen printers there is no such printer
                // to find; the KDS printer has no folder and is left out.
                foreach (var p in new[] { Receipt, Kitchen, Packer }.Where(p => p != 0))
                    foreach (var file in Directory.GetFiles(QueueOf(p))) File.Delete(file);
            }

            public void Dispose()
            {
                // Printers are found by the tag prefix in the database, so each one this Shop made
                // is removed even if a test changed it.
                foreach (var p in MySqlORM.DB.Select<SettingPrinterLists>().Where(p => p.PrinterName.StartsWith(tag)).ToList())
                {
                    Buffet("DELETE", new SettingPrinterLists { Id = p.Id });
                    // The existence check covers the KDS printer, which never had a folder.
                    if (Directory.Exists(PrintQueue(p.PrinterName))) Directory.Delete(PrintQueue(p.PrinterName), true);
                }
                // The station goes before the terminal and the template that its settings name.
                Send(HttpMethod.Delete, $"/v1/setting/station/{Station}");
                Send(HttpMethod.Delete, $"/v1/setting/terminal/{Terminal}");
                Send(HttpMethod.Delete, $"/v1/setting/printertemplate/{Template}");
            }
        }
    }
}
