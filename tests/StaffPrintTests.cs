using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Printing;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Entity.User;
using Xunit;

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
        private const string Queue = "tcust-receipt";
        private static readonly object gate = new();
        private static uint station;
        private readonly ServerFixture f;

        public StaffPrintTests(ServerFixture fixture)
        {
            f = fixture;
            lock (gate) if (station == 0) SetUpStation();
        }

        private static string QueueDir => Path.Combine(LocalPrintServer.QueuesDirectory, Queue);

        private void SetUpStation()
        {
            Directory.CreateDirectory(QueueDir);
            Batch("Setting.SettingPrinterTemplates", new { Title = "tcust", Language = "1", Copies = 1 });
            uint template = MySqlORM.DB.Select<SettingPrinterTemplates>().Where(t => t.Title == "tcust").First().Id;
            Batch("Setting.SettingPrinterFormats", new { ParentId = template, Type = "text", Notes = "Ticket {TicketNum}", Fontsize = 10, Width = 1, Sort = 1, Status = 1 },
                  "Setting.SettingPrinterFormats", new { ParentId = template, Type = "items", Fontsize = 10, Width = 1, Sort = 2, Status = 1 });
            Batch("Setting.SettingPrinterLists", new { Title = "tcust", PrinterName = Queue, Type = 1, FormatId = template });
            uint printer = MySqlORM.DB.Select<SettingPrinterLists>().Where(p => p.PrinterName == Queue).First().Id;
            Batch("Setting.SettingCashDrawerLists", new { Printer = printer, Sort = 61 });
            uint drawer = MySqlORM.DB.Select<SettingCashDrawerLists>().Where(d => d.Printer == printer).First().Id;
            Batch("Setting.SettingStationLists", new { Name = "tcust", ReceiptPrinter = printer, CashDrawer = drawer });
            station = MySqlORM.DB.Select<SettingStationLists>().Where(s => s.Name == "tcust").First().Id;
        }

        /// <summary>ADDs (entity under ralnoTia.Entity, data) pairs through /v1/batch/bbuffet.</summary>
        private void Batch(params object[] pairs)
        {
            var list = new JArray();
            for (int i = 0; i < pairs.Length; i += 2)
                list.Add(new JObject { ["model"] = "ralnoTia.Entity." + pairs[i], ["data"] = JObject.FromObject(pairs[i + 1]).ToString(), ["command"] = "ADD" });
            Json(new HttpMethod("PATCH"), "/v1/batch/bbuffet", list);
        }

        /// <summary>As the front end of this station sends it; token "" sends none.</summary>
        private HttpResponseMessage Send(HttpMethod method, string path, object body = null, string token = null)
        {
            var req = new HttpRequestMessage(method, ServerFixture.Api + path);
            if (token != "") req.Headers.TryAddWithoutValidation("Authorization", token ?? ServerFixture.Token("user", ServerFixture.UserId));
            req.Headers.TryAddWithoutValidation("StationID", station.ToString());
            req.Headers.TryAddWithoutValidation("OperatorID", "1");
            if (body != null) req.Content = new StringContent(JToken.FromObject(body).ToString(), Encoding.UTF8, "application/json");
            return f.Http.Send(req);
        }

        private JToken Json(HttpMethod method, string path, object body = null, string token = null)
        {
            var res = Send(method, path, body, token);
            string text = CustomerTests.Text(res);
            Assert.True(res.IsSuccessStatusCode, $"{method} {path}: {(int)res.StatusCode} {text}");
            return string.IsNullOrEmpty(text) ? null : JToken.Parse(text);
        }

        private static HashSet<string> Jobs() => Directory.GetFiles(QueueDir, "*.prn").ToHashSet();

        /// <summary>The bytes of the next job that lands in the queue after the jobs in before.</summary>
        private static byte[] NextJob(HashSet<string> before)
        {
            for (int i = 0; i < 100; i++)
            {
                var file = Directory.GetFiles(QueueDir, "*.prn").Where(j => !before.Contains(j)).OrderBy(j => j).FirstOrDefault();
                if (file != null) return File.ReadAllBytes(file);
                Thread.Sleep(50);
            }
            throw new Xunit.Sdk.XunitException("nothing printed on " + Queue);
        }

        private static string Printed(HashSet<string> before) => Encoding.Latin1.GetString(NextJob(before));

        private static T Poll<T>(Func<T> read, Func<T, bool> done)
        {
            T value = read();
            for (int i = 0; i < 100 && !done(value); i++) { Thread.Sleep(50); value = read(); }
            return value;
        }

        private static string Unique(string prefix) => prefix + DateTime.Now.Ticks % 100000000;

        /// <summary>An order of this station with one item and, if paid, a cash payment; returns its id.</summary>
        private uint Order(string ticket, decimal total, bool paid)
        {
            Batch("Order.OrderLists", new { TicketNum = ticket, OrderType = 1, StationId = station, Subtotal = total, Total = total, OrderDate = DateTime.Now });
            uint id = MySqlORM.DB.Select<OrderLists>().Where(o => o.TicketNum == ticket).First().Id;
            Batch("Order.OrderItems", new { OrderId = id, ItemName = "Tcust Burger", Quantity = 1, Price = total, UnitPrice = total, Total = total, Status = 1 });
            if (paid) Batch("Order.OrderPayments", new { OrderId = id, Type = 1, Status = 1, PaymentMethod = 2, Total = total, Paid = total, Station = (int)station });
            return id;
        }

        [Fact] // J65
        public void ClockInAndOutByBadge()
        {
            string badge = Unique("B");
            Batch("User.UserList", new { Name = "Tcust Clerk", Barcode = badge, Status = 1 });
            uint user = MySqlORM.DB.Select<UserList>().Where(u => u.Barcode == badge).First().Id;

            // The punch needs no token.
            var clockIn = Json(HttpMethod.Post, "/v1/common/clockinout", new { Barcode = badge, OperatorId = user, OperatorName = "Tcust Clerk" }, token: "");
            uint punch = (uint)clockIn["ClockList"]["Id"];
            Assert.Equal(punch, MySqlORM.DB.Select<UserList>().Where(u => u.Id == user).First().Punch);
            Assert.Null(MySqlORM.DB.Select<ClockInOutList>().Where(c => c.Id == punch).First().ClockOut);

            Json(HttpMethod.Post, "/v1/common/clockinout", new { Barcode = badge }, token: "");
            Assert.Equal(0u, MySqlORM.DB.Select<UserList>().Where(u => u.Id == user).First().Punch);
            Assert.NotNull(MySqlORM.DB.Select<ClockInOutList>().Where(c => c.Id == punch).First().ClockOut);

            var list = Json(HttpMethod.Get, $"/v1/common/clockinout/1/10/filter?operatorId={user}");
            Assert.Equal(punch, (uint)list["List"].Single()["Id"]);
            var before = Jobs();
            Json(HttpMethod.Get, $"/v1/print/printclockinoutreport/filter?operatorId={user}");
            Assert.Contains("Tcust Clerk", Printed(before));

            // An unknown badge punches nobody.
            Assert.Equal(HttpStatusCode.BadRequest, Send(HttpMethod.Post, "/v1/common/clockinout", new { Barcode = badge + "x" }, token: "").StatusCode);
        }

        [Fact] // J66
        public void CloseAShift()
        {
            string ticket = Unique("S");
            uint order = Order(ticket, 12.34m, paid: true);
            var before = Jobs();
            Json(HttpMethod.Post, "/v1/print/printusershiftsummaryreport", new { ShiftId = 0, OperatorId = 0 });

            var shift = Poll(() => MySqlORM.DB.Select<ShiftLists>().Where(s => s.StationId == station).First(), s => s != null);
            Assert.NotNull(shift);
            Assert.True(shift.Cash >= 12.34m);
            Assert.Equal(shift.Id, Poll(() => MySqlORM.DB.Select<OrderPayments>().Where(p => p.OrderId == order).First().ShiftId, id => id != 0));
            Assert.Equal(shift.Id, MySqlORM.DB.Select<OrderLists>().Where(o => o.Id == order).First().ShiftId);
            Assert.Contains("#" + ticket, Printed(before));
            Assert.Equal(shift.Id, (uint)Json(HttpMethod.Get, $"/v1/common/shiftlist/1/10/filter?stationId={station}")["List"].Single()["Id"]);
        }

        [Fact] // J67
        public void PrintCashDrawerSlips()
        {
            ulong group = (ulong)DateTime.Now.Ticks;
            Batch("Setting.SettingCashHistory", new { Type = 1, Amount = 40.5m, PayTo = "Tcust Vendor", Notes = "float", OperatorId = 1, StationId = station, TransactionGroupId = group });
            uint id = MySqlORM.DB.Select<SettingCashHistory>().Where(c => c.TransactionGroupId == group).First().Id;

            foreach (var path in new[] { "/v1/print/printcashpayout", "/v1/print/printsafedropreport" })
            {
                var before = Jobs();
                Json(HttpMethod.Post, path, new { Id = id, OperatorId = "1" });
                Assert.Contains("40.50", Printed(before));
            }
            var jobs = Jobs();
            Json(HttpMethod.Post, "/v1/print/printshiftsummaryreport", new { TransactionGroupId = group, StationId = station });
            Assert.Contains("40.50", Printed(jobs));

            // A drawer session needs its group id.
            Assert.Equal(HttpStatusCode.BadRequest, Send(HttpMethod.Post, "/v1/print/printshiftsummaryreport", new { TransactionGroupId = 0 }).StatusCode);
        }

        [Fact] // J68
        public void PrintAGuestCheck()
        {
            string ticket = Unique("T");
            uint order = Order(ticket, 9.5m, paid: false);
            var before = Jobs();
            Json(HttpMethod.Post, "/v1/print/printreceipt", new { PaymentMethod = 0, PaymentType = 0, SplitId = 0, OrderId = order, PaymentId = 0 });

            string check = Printed(before);
            Assert.Contains("Ticket " + ticket, check);
            Assert.Contains("Tcust Burger", check);
            Assert.Contains("9.50", check);
            Assert.Equal(1, MySqlORM.DB.Select<OrderLists>().Where(o => o.Id == order).First().Print);
        }

        [Fact] // J69
        public void OpenTheCashDrawer()
        {
            var before = Jobs();
            Json(HttpMethod.Get, "/v1/print/opencashdrawer");
            Assert.Equal(new byte[] { 0x1B, 0x70, 0, 25, 250 }, NextJob(before));
        }

        [Fact] // J70
        public void FindAndTestPrinters()
        {
            Assert.Contains(Queue, Json(HttpMethod.Get, "/v1/print/printerlist").Select(p => (string)p));
            Assert.Equal(SerialPort.GetPortNames(), Json(HttpMethod.Get, "/v1/common/comlist").Select(p => (string)p));
            var before = Jobs();
            Json(HttpMethod.Get, "/v1/print/printertest/" + Queue);
            Assert.Contains(Queue, Printed(before));
        }
    }
}
