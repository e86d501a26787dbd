/*
 * Tests staff clock-in and clock-out, shift close, cash drawer slips, guest checks and payment
 * receipts, drawer opening and printer discovery against the running server, as seen from one
 * dedicated station. The first instance builds that station: a printer template with three format
 * lines, a printer row whose name is the queue folder, a cash drawer on that printer, and the
 * station tying them together. Every row goes in through Batch, and its id is read back by a
 * unique title or key. Requests go through Json, which tags them with the station id. Print checks
 * list the queue folder before a call and then read the first new job after it.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Entity.User;
using Xunit;
using static Tests.ServerFixture;

namespace Tests
{
    /// <summary>
    /// Staff, cash and printing jobs on a station of their own: its receipt printer is the print
    /// queue folder "tcust-receipt" with a layout of a ticket line and the items, its cash drawer
    /// hangs on that printer. Everything is set up through the bulk writer as a back office does.
    /// </summary>
    [Collection("server")]
    public class StaffPrintTests
    {
        /// <summary>
        /// Serves both as the printer name stored in the printer row and, through PrintQueue, as
        /// the folder the test reads jobs from.
        /// </summary>
        private const string Queue = "tcust-receipt";
        /// <summary>
        /// Guards the one-time setup when several instances are constructed.
        /// </summary>
        private static readonly object gate = new();
        /// <summary>
        /// Static because xUnit builds a new instance for each test; zero means the station has not
        /// been built yet.
        /// </summary>
        private static uint station;
        private readonly ServerFixture f;

        public StaffPrintTests(ServerFixture fixture)
        {
            f = fixture;
            // The station id is assigned only at the end of SetUpStation, so it stays zero until
            // the whole chain of rows exists.
            lock (gate) if (station == 0) SetUpStation();
        }

        private static string QueueDir => PrintQueue(Queue);

        /// <summary>
        /// Builds the rows in dependency order, each after the one it points at. The formats need
        /// the template id, the printer needs the template as FormatId, the drawer needs the
        /// printer, and the station needs all three. Batch returns nothing used here, so each id is
        /// looked up afterwards by its title or printer name.
        /// </summary>
        private void SetUpStation()
        {
            // Creates the queue folder before any job can be written into it.
            Directory.CreateDirectory(QueueDir);
            Batch("Setting.SettingPrinterTemplates", new { Title = "tcust", Language = "1", Copies = 1 });
            uint template = MySqlORM.DB.Select<SettingPrinterTemplates>().Where(t => t.Title == "tcust").First().Id;
            // The Sort values 1, 2 and 3 fix the layout as a ticket line, then the items, then one
            // Payments line carrying the {Paid} and {CardNum} placeholders.
            Batch("Setting.SettingPrinterFormats", new { ParentId = template, Type = "text", Notes = "Ticket {TicketNum}", Fontsize = 10, Width = 1, Sort = 1, Status = 1 },
                  "Setting.SettingPrinterFormats", new { ParentId = template, Type = "items", Fontsize = 10, Width = 1, Sort = 2, Status = 1 },
                  "Setting.SettingPrinterFormats", new { ParentId = template, Type = "Payments", Notes = "Paid {Paid} card {CardNum}", Fontsize = 10, Width = 1, Sort = 3, Status = 1 });
            Batch("Setting.SettingPrinterLists", new { Title = "tcust", PrinterName = Queue, Type = 1, FormatId = template });
            uint printer = MySqlORM.DB.Select<SettingPrinterLists>().Where(p => p.PrinterName == Queue).First().Id;
            Batch("Setting.SettingCashDrawerLists", new { Printer = printer, Sort = 61 });
            uint drawer = MySqlORM.DB.Select<SettingCashDrawerLists>().Where(d => d.Printer == printer).First().Id;
            // PaymentTemplate points at the same template, so payment receipts use this layout,
            // including its Payments line.
            Batch("Setting.SettingStationLists", new { Name = "tcust", ReceiptPrinter = printer, CashDrawer = drawer, PaymentTemplate = template });
            station = MySqlORM.DB.Select<SettingStationLists>().Where(s => s.Name == "tcust").First().Id;
        }

        /// <summary>ADDs (entity under ralnoTia.Entity, data) pairs through /v1/batch/bbuffet.</summary>
        private void Batch(params object[] pairs)
        {
            // Each pair becomes one ADD entry, and all entries travel in a single PATCH. For
            // example, four arguments give two entries. The data goes in as a JSON string rather
            // than a nested object. An odd argument count throws on pairs[i + 1].
            var list = new JArray();
            for (int i = 0; i < pairs.Length; i += 2)
                list.Add(new JObject { ["model"] = "ralnoTia.Entity." + pairs[i], ["data"] = JObject.FromObject(pairs[i + 1]).ToString(), ["command"] = "ADD" });
            Json(HttpMethod.Patch, "/v1/batch/bbuffet", list);
        }

        /// <summary>As the front end of this station sends it.</summary>
        private JToken Json(HttpMethod method, string path, object body = null, string token = null) => f.Json(method, path, body, token, station);

        /// <summary>The bytes of the next job that lands in the queue after the jobs in before.</summary>
        private static byte[] NextJob(string[] before) => File.ReadAllBytes(NewPrintJobs(QueueDir, before).OrderBy(j => j).First());

        /// <summary>
        /// Latin1 maps every byte to one character, so raw printer bytes survive and substring
        /// checks match the printed text.
        /// </summary>
        private static string Printed(string[] before) => Encoding.Latin1.GetString(NextJob(before));

        /// <summary>An order of this station with one item and, if paid, a cash payment; returns its id.</summary>
        private uint Order(string ticket, decimal total, bool paid)
        {
            // The ticket is unique, so the TicketNum lookup finds exactly this order.
            Batch("Order.OrderLists", new { TicketNum = ticket, OrderType = 1, StationId = station, Subtotal = total, Total = total, OrderDate = DateTime.Now });
            uint id = MySqlORM.DB.Select<OrderLists>().Where(o => o.TicketNum == ticket).First().Id;
            Batch("Order.OrderItems", new { OrderId = id, ItemName = "Tcust Burger", Quantity = 1, Price = total, UnitPrice = total, Total = total, Status = 1 });
            // The payment carries the same total as the order and is tied to this station, so
            // shift and report code can find it by station.
            if (paid) Batch("Order.OrderPayments", new { OrderId = id, Type = 1, Status = 1, PaymentMethod = 2, Total = total, Paid = total, Station = (int)station });
            return id;
        }

        [Fact] // J65
        public void ClockInAndOutByBadge()
        {
            // A unique badge lets the Barcode lookup match only this user.
            string badge = UniqueDigits("B");
            Batch("User.UserList", new { Name = "Tcust Clerk", Barcode = badge, Status = 1 });
            uint user = MySqlORM.DB.Select<UserList>().Where(u => u.Barcode == badge).First().Id;

            // The punch needs no token.
            var clockIn = Json(HttpMethod.Post, "/v1/common/clockinout", new { Barcode = badge, OperatorId = user, OperatorName = "Tcust Clerk" }, token: "");
            // The user's Punch field holds the id of the open clock row while the user is clocked
            // in.
            uint punch = (uint)clockIn["ClockList"]["Id"];
            Assert.Equal(punch, MySqlORM.DB.Select<UserList>().Where(u => u.Id == user).First().Punch);
            Assert.Null(MySqlORM.DB.Select<ClockInOutList>().Where(c => c.Id == punch).First().ClockOut);

            // The same route with the same badge now clocks out: Punch returns to 0 and the row
            // gets a ClockOut.
            Json(HttpMethod.Post, "/v1/common/clockinout", new { Barcode = badge }, token: "");
            Assert.Equal(0u, MySqlORM.DB.Select<UserList>().Where(u => u.Id == user).First().Punch);
            Assert.NotNull(MySqlORM.DB.Select<ClockInOutList>().Where(c => c.Id == punch).First().ClockOut);

            // Filtering by operator must return only this user's single row.
            var list = Json(HttpMethod.Get, $"/v1/common/clockinout/1/10/filter?operatorId={user}");
            Assert.Equal(punch, (uint)list["List"].Single()["Id"]);
            var before = PrintJobs(QueueDir);
            // The report goes to this station's receipt printer, so the next queue job holds it.
            Json(HttpMethod.Get, $"/v1/print/printclockinoutreport/filter?operatorId={user}");
            Assert.Contains("Tcust Clerk", Printed(before));

            // An unknown badge punches nobody.
            Assert.Equal(HttpStatusCode.BadRequest, f.Send(HttpMethod.Post, "/v1/common/clockinout", new { Barcode = badge + "x" }, token: "", station: station).StatusCode);

            // An open clock-in that was deleted: the clock-out is refused once, then the clerk can clock in again.
            uint open = (uint)Json(HttpMethod.Post, "/v1/common/clockinout", new { Barcode = badge }, token: "")["ClockList"]["Id"];
            // Deletes the open row while the user's Punch still points at it.
            Json(HttpMethod.Delete, $"/v1/common/clockinout/{open}");
            // The first punch after the deletion is rejected; the one after it opens a row with a
            // new id.
            Assert.Equal(HttpStatusCode.BadRequest, f.Send(HttpMethod.Post, "/v1/common/clockinout", new { Barcode = badge }, token: "", station: station).StatusCode);
            Assert.NotEqual(open, (uint)Json(HttpMethod.Post, "/v1/common/clockinout", new { Barcode = badge }, token: "")["ClockList"]["Id"]);
        }

        [Fact] // J66
        public void CloseAShift()
        {
            string ticket = UniqueDigits("S");
            uint order = Order(ticket, 12.34m, paid: true);
            var before = PrintJobs(QueueDir);
            // The zero ShiftId and OperatorId ask the server to close the current shift of the
            // station.
            Json(HttpMethod.Post, "/v1/print/printusershiftsummaryreport", new { ShiftId = 0, OperatorId = 0 });

            ShiftLists shift = null;
            // Polls until a shift row appears for this station.
            Until(() => (shift = MySqlORM.DB.Select<ShiftLists>().Where(s => s.StationId == station).First()) != null);
            Assert.NotNull(shift);
            // Checks for at least 12.34 rather than an exact amount, since other cash payments of
            // the station may fall into the same shift.
            Assert.True(shift.Cash >= 12.34m);
            uint shiftId = 0;
            // The payment is stamped with the shift id after the close, so this polls until the id
            // is non-zero.
            Until(() => (shiftId = MySqlORM.DB.Select<OrderPayments>().Where(p => p.OrderId == order).First().ShiftId) != 0);
            Assert.Equal(shift.Id, shiftId);
            Assert.Equal(shift.Id, MySqlORM.DB.Select<OrderLists>().Where(o => o.Id == order).First().ShiftId);
            // The summary lists the order as "#" followed by its ticket.
            Assert.Contains("#" + ticket, Printed(before));
            Assert.Equal(shift.Id, (uint)Json(HttpMethod.Get, $"/v1/common/shiftlist/1/10/filter?stationId={station}")["List"].Single()["Id"]);
        }

        [Fact] // J67
        public void PrintCashDrawerSlips()
        {
            // Clock ticks give a group id distinct for each run, which the lookup on the next
            // lines depends on.
            ulong group = (ulong)DateTime.Now.Ticks;
            Batch("Setting.SettingCashHistory", new { Type = 1, Amount = 40.5m, PayTo = "Tcust Vendor", Notes = "float", OperatorId = 1, StationId = station, TransactionGroupId = group });
            uint id = MySqlORM.DB.Select<SettingCashHistory>().Where(c => c.TransactionGroupId == group).First().Id;

            foreach (var path in new[] { "/v1/print/printcashpayout", "/v1/print/printsafedropreport" })
            {
                // The queue is listed again before each print, so each check reads its own job
                // rather than the previous one.
                var before = PrintJobs(QueueDir);
                Json(HttpMethod.Post, path, new { Id = id, OperatorId = "1" });
                // The 40.5 amount must appear with two decimals, as "40.50".
                Assert.Contains("40.50", Printed(before));
            }
            var jobs = PrintJobs(QueueDir);
            // Prints the drawer session by its group and station; a zero group is rejected below.
            Json(HttpMethod.Post, "/v1/print/printshiftsummaryreport", new { TransactionGroupId = group, StationId = station });
            Assert.Contains("40.50", Printed(jobs));

            // A drawer session needs its group id.
            Assert.Equal(HttpStatusCode.BadRequest, f.Send(HttpMethod.Post, "/v1/print/printshiftsummaryreport", new { TransactionGroupId = 0 }, station: station).StatusCode);
        }

        [Fact] // J68
        public void PrintAGuestCheck()
        {
            string ticket = UniqueDigits("T");
            uint order = Order(ticket, 9.5m, paid: false);
            var before = PrintJobs(QueueDir);
            // A zero payment method, type and id against an unpaid order prints a guest check from
            // the template.
            Json(HttpMethod.Post, "/v1/print/printreceipt", new { PaymentMethod = 0, PaymentType = 0, SplitId = 0, OrderId = order, PaymentId = 0 });

            string check = Printed(before);
            Assert.Contains("Ticket " + ticket, check);
            Assert.Contains("Tcust Burger", check);
            Assert.Contains("9.50", check);
            // Printing the check sets the order's Print field to 1.
            Assert.Equal(1, MySqlORM.DB.Select<OrderLists>().Where(o => o.Id == order).First().Print);

            // An online order's payment receipt prints a line for each of its payments.
            long online = Exec("INSERT INTO online_orders (payid, subtotal, total) VALUES ('tcust', 30, 30)");
            // Two payments of 12.5 and 17.5 add up to the order total of 30.
            Exec("INSERT INTO online_order_payments (order_id, type, status, payment_method, terminal, paid, card_num) VALUES (@p0, 1, 1, 2, -1, 12.5, '4111'), (@p0, 1, 1, 2, -1, 17.5, '4222')", online);
            before = PrintJobs(QueueDir);
            Json(HttpMethod.Post, "/v1/print/printonlinepaymentreceipt", new { PaymentMethod = 2, PaymentType = 1, SplitId = 0, OrderId = online, PaymentId = 0 });
            string receipt = Printed(before);
            // The Payments format line repeats once per payment, filling in its paid amount and
            // card number.
            Assert.Contains("Paid 12.50 card 4111", receipt);
            Assert.Contains("Paid 17.50 card 4222", receipt);
        }

        [Fact] // J69
        public void OpenTheCashDrawer()
        {
            var before = PrintJobs(QueueDir);
            Json(HttpMethod.Get, "/v1/print/opencashdrawer");
            // The job must be exactly these five bytes, with no template text around them.
            Assert.Equal(new byte[] { 0x1B, 0x70, 0, 25, 250 }, NextJob(before));
        }

        [Fact] // J70
        public void FindAndTestPrinters()
        {
            // The printer list must include the queue name that the printer row uses.
            Assert.Contains(Queue, Json(HttpMethod.Get, "/v1/print/printerlist").Select(p => (string)p));
            // Expects the same port names, in the same order, that SerialPort reports on the
            // machine running the tests.
            Assert.Equal(SerialPort.GetPortNames(), Json(HttpMethod.Get, "/v1/common/comlist").Select(p => (string)p));
            var before = PrintJobs(QueueDir);
            Json(HttpMethod.Get, "/v1/print/printertest/" + Queue);
            // The test page is addressed by printer name, and the printed job contains that name.
            Assert.Contains(Queue, Printed(before));
        }
    }
}
