/*
 * Checks the report routes against a day of orders and payments whose sums can be worked out by
 * hand. The constructor writes one item, a receipt printer, a station, a platform and a driver
 * under fixed ids through the batch route, then reloads the cache; it does this for every test.
 * Order and Pay place orders and payments through the normal routes. Redate then moves each order
 * and its rows to noon of a chosen day, and Range turns that day into the query filter. The first
 * test compares the summary, payment, top-item and void reports, with old and new calculations.
 * The second test reads the printed summary, detail, platform and driver reports from the folder
 * that acts as the printer's queue.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using ralnoTia.GlobalCache;
using Xunit;
using static Tests.ServerFixture;

namespace Tests
{
    [Collection("server")]
    public class ReportTests
    {
        private readonly ServerFixture f;
        // Own records, upserted by id through the back-office batch route: a menu item, a receipt
        // printer whose print queue is a folder, a station printing on it, a platform and a driver.
        private const int Item = 9601, Printer = 9601, Station = 9601, Platform = 9601, Driver = 9601;
        /// <summary>
        /// Folder the ReportPrinter jobs are written to; Printed compares its listing before and
        /// after each call.
        /// </summary>
        private static readonly string Queue = PrintQueue("ReportPrinter");

        public ReportTests(ServerFixture fixture)
        {
            f = fixture;
            // Builds one row for the batch route: the entity type name, the command ADD and the
            // row's fields.
            static JObject Row(string model, object data) => new JObject { ["model"] = "ralnoTia.Entity." + model, ["command"] = "ADD", ["data"] = JObject.FromObject(data) };
            f.Json(HttpMethod.Patch, "/v1/batch/bbuffet", new JArray(
                Row("Menus.MenuItems", new { Id = Item, Name = "Report Noodles", Price = 10, Status = 1 }),
                Row("Setting.SettingPrinterLists", new { Id = Printer, Title = "Reports", PrinterName = "ReportPrinter", Type = 1, PaperSize = 80 }),
                Row("Setting.SettingStationLists", new { Id = Station, Name = "Report station", ReceiptPrinter = Printer }),
                Row("Common.PlatformLists", new { Id = Platform, Name = "Report Eats" }),
                Row("User.DriverList", new { Id = Driver, Name = "Report Driver", Status = 1 })));
            // Reloads the server's cache once the rows are written, so the routes below see the
            // new item, printer and station.
            f.Json(HttpMethod.Post, "/v1/common/initcache");
            // Makes sure the queue folder exists before the first listing, even if nothing has
            // printed yet.
            Directory.CreateDirectory(Queue);
        }

        /// <summary>Places an order of Report Noodles lines (quantity, total, tax, status) through the order route, dated at noon of day.</summary>
        private ulong Order(DateTime day, object order, params (int qty, decimal total, decimal tax, sbyte status)[] lines)
        {
            var o = JObject.FromObject(order);
            // Lines with status -1 are left out of the sums; for example, two lines of 10 + 1 tax,
            // one of them -1, give Subtotal 10, Tax 1 and Total 11.
            o["Subtotal"] = lines.Where(l => l.status != -1).Sum(l => l.total);
            o["Tax"] = lines.Where(l => l.status != -1).Sum(l => l.tax);
            // The delivery fee, when given, is added to the total: 20 + 2 + 5 = 27 for the
            // delivery order of the print test.
            o["Total"] = o.Value<decimal>("Subtotal") + o.Value<decimal>("Tax") + (o.Value<decimal?>("DeliveryFee") ?? 0);
            // Operator 1 is the operator the summary report is later narrowed to.
            o["OperatorId"] = 1;
            var items = lines.Select(l => new { ItemId = Item, ItemName = "Report Noodles", Price = 10, Quantity = l.qty, Total = l.total, Tax = l.tax, Status = l.status });
            ulong id = f.Json(HttpMethod.Post, "/v1/orders/orderlist", new { Order = o, Items = items })["Order"].Value<ulong>("Id");
            // Redated after it is saved, because the database sets created_at when the row is
            // inserted.
            Redate(day, id);
            return id;
        }

        /// <summary>A payment recorded without a terminal (amount includes the tip), dated with its order.</summary>
        private void Pay(DateTime day, ulong order, short method, decimal amount, decimal tips = 0)
        {
            f.Json(HttpMethod.Post, "/v1/payments/orderpayment", new { OrderId = order, PaymentMethod = method, Paid = amount, Tips = tips, Total = amount, Type = 1, Status = 1 });
            // Redate runs again because the new payment row was just created with the current
            // time.
            Redate(day, order);
        }

        // Orders, items and payments take their creation time from the database; moving them to a day
        // of their own keeps the sums apart from every other test's orders.
        private static void Redate(DateTime day, ulong order)
        {
            var at = day.AddHours(12);
            Exec("UPDATE order_lists SET created_at = @p0 WHERE id = @p1", at, order);
            Exec("UPDATE order_items SET created_at = @p0 WHERE order_id = @p1", at, order);
            Exec("UPDATE order_payments SET created_at = @p0 WHERE order_id = @p1", at, order);
        }

        /// <summary>
        /// Start and end are the same day, so each report covers only that day's orders.
        /// </summary>
        private static string Range(DateTime day) => $"startDate={day:yyyy-MM-dd}&endDate={day:yyyy-MM-dd}";

        [Fact] // J71
        public void SalesReportsSumTheDaysOrdersAndPayments()
        {
            var day = new DateTime(2001, 3, 5);
            // Order a: 20 + 2 tax, OrderType 1 and paid in cash (method 2) below, so it counts 22
            // toward dine_in.
            ulong a = Order(day, new { OrderType = 1 }, (2, 20m, 2m, (sbyte)1));
            // Order b: the voided second line is dropped, leaving 11 with OrderType 2, which is
            // counted as to_go.
            ulong b = Order(day, new { OrderType = 2 }, (1, 10m, 1m, (sbyte)1), (1, 10m, 1m, (sbyte)-1));
            Order(day, new { OrderType = 1 }, (1, 5m, 0.5m, (sbyte)0)); // left unpaid
            Pay(day, a, 2, 22m);
            // The 14 paid by card (method 1) includes a 3 tip, so creditCardTotal is 14 - 3 = 11.
            Pay(day, b, 1, 14m, tips: 3m);

            var summary = f.Json(HttpMethod.Get, "/v1/reports/reportsummary/filter?" + Range(day));
            // Only the two paid orders are counted, and their subtotals make 20 + 10 = 30; the
            // unpaid 5 + 0.5 is reported as unpaid.
            Assert.Equal(2, summary.Value<int>("orderCount"));
            Assert.Equal(1, summary.Value<int>("unpaidOrderCount"));
            Assert.Equal(30m, summary.Value<decimal>("subTotal"));
            Assert.Equal(3m, summary.Value<decimal>("taxTotal"));
            Assert.Equal(22m, summary.Value<decimal>("cashTotal"));
            Assert.Equal(11m, summary.Value<decimal>("creditCardTotal"));
            Assert.Equal(3m, summary.Value<decimal>("tipsCreditCollected"));
            Assert.Equal(22m, summary.Value<decimal>("dine_in"));
            Assert.Equal(11m, summary.Value<decimal>("to_go"));
            Assert.Equal(5.5m, summary.Value<decimal>("unpaid"));
            // The tip of 3 taken on the card is subtracted from the 22 of cash: 22 - 3 = 19.
            Assert.Equal(19m, summary.Value<decimal>("cashonhand")); // cash taken less the card tip paid out in cash

            var payments = (JArray)f.Json(HttpMethod.Get, "/v1/reports/reportpayment/filter?" + Range(day));
            // Payments come newest first, so b comes before a.
            Assert.Equal(new[] { b, a }, payments.Select(p => p["Order"].Value<ulong>("Id")));
            // The Paid values sum to 22 + 11 = 33, and the ApprovedAmount values, which keep the
            // tip, sum to 22 + 14 = 36.
            Assert.Equal(33m, payments.Sum(p => p.Value<decimal>("Paid")));
            Assert.Equal(36m, payments.Sum(p => p.Value<decimal>("ApprovedAmount")));
            Assert.Single((JArray)f.Json(HttpMethod.Get, $"/v1/reports/reportpayment/filter?{Range(day)}&paymentMethod=1"));

            var top = Assert.Single((JArray)f.Json(HttpMethod.Get, "/v1/reports/reportitemtopsell/filter?" + Range(day)));
            Assert.Equal("Report Noodles", top.Value<string>("Name"));
            Assert.Equal(4, top.Value<int>("Quantity"));
            // Quantities 2 + 1 + 1 and amounts 20 + 10 + 5 include the unpaid order's line but not
            // the voided line.
            Assert.Equal(35m, top.Value<decimal>("Amount"));

            var voided = Assert.Single((JArray)f.Json(HttpMethod.Get, "/v1/reports/reportvoiditem/filter?" + Range(day)));
            Assert.Equal(b, voided.Value<ulong>("OrderId"));

            // SystemCache is static and shared with other tests, so the flag is put back in
            // finally.
            SystemCache.UseOldReport = true; // the tray's switch to the old calculation gives the same sums
            try
            {
                var old = f.Json(HttpMethod.Get, "/v1/reports/reportsummary/filter?" + Range(day));
                // Every field of the new summary must equal the same field of the old one exactly,
                // and the message names the first field that differs.
                foreach (var p in ((JObject)summary).Properties())
                    Assert.True(JToken.DeepEquals(p.Value, old[p.Name]), $"{p.Name}: new {p.Value}, old {old[p.Name]}");
            }
            finally { SystemCache.UseOldReport = false; }
        }

        /// <summary>Calls the route and returns the text of the one print job it queues on the station's receipt printer.</summary>
        private string Printed(HttpMethod method, string path, object body = null)
        {
            var before = PrintJobs(Queue);
            f.Json(method, path, body, station: Station);
            // Exactly one new file must appear in the queue; it is decoded as Latin1 so each byte
            // of the printer commands stays one character.
            return Encoding.Latin1.GetString(File.ReadAllBytes(Assert.Single(NewPrintJobs(Queue, before))));
        }

        [Fact] // J72
        public void ReportsPrintOnTheStationsReceiptPrinter()
        {
            var day = new DateTime(2001, 3, 6);
            // Platform order p: 40 + 4 = 44, paid 50 in cash with a 6 tip.
            ulong p = Order(day, new { OrderType = 2, Platform }, (2, 40m, 4m, (sbyte)1));
            Pay(day, p, 2, 50m, tips: 6m);
            // Delivery order d: 20 + 2 + 5 fee = 27, left unpaid, so it shows as Unpaid: $27.00.
            ulong d = Order(day, new { OrderType = 4, Driver, DeliveryFee = 5m }, (1, 20m, 2m, (sbyte)1));
            var range = new { startDate = $"{day:yyyy-MM-dd}", endDate = $"{day:yyyy-MM-dd}" };

            // Rows are ESC/POS: a label and its amount sit on one line with printer commands between them.
            static void Line(string printed, params string[] parts) => Assert.Matches(string.Join("[^\n]*", parts.Select(Regex.Escape)), printed);
            // The print route and the PDF route must produce the same summary figures.
            foreach (string summary in new[] { Printed(HttpMethod.Post, "/v1/print/printsummaryreport", range), Printed(HttpMethod.Post, "/v1/print/pdfsummaryreport", range) })
            {
                Assert.Contains("Summary Report", summary);
                Line(summary, "Net Sales", "$40.00");
                Line(summary, "Tax Total", "$4.00");
                Line(summary, "Tips Total", "$6.00");
                Line(summary, "Unpaid:", "$27.00");
                Line(summary, "Grand Total", "$44.00");
            }

            string detail = Printed(HttpMethod.Get, "/v1/print/printdetailreport/filter?" + Range(day));
            Assert.Contains("Detail Report", detail);
            Line(detail, "03/06 12:00", "$44.00", "$6.00", "$50.00");
            // Narrowed to the server, the same rows and totals print.
            string server = Convert.ToString(Scalar("SELECT operator_id FROM order_payments WHERE order_id = @p0", p));
            Line(Printed(HttpMethod.Get, "/v1/print/printdetailreport/filter?" + Range(day) + "&operatorIds=" + server), "03/06 12:00", "$44.00", "$6.00", "$50.00");
            Line(Printed(HttpMethod.Post, "/v1/print/printsummaryreport", new { range.startDate, range.endDate, operatorIds = "1" }), "Net Sales", "$40.00");

            string platform = Printed(HttpMethod.Get, "/v1/print/printplatformreport/filter?" + Range(day));
            Assert.Contains("Report Eats", platform);
            // The platform row has p's net, tax, a zero deduction, zero, tip and paid amount.
            Line(platform, "$40.00", "$4.00", "-$0.00", "$0.00", "$6.00", "$50.00");

            string driver = Printed(HttpMethod.Post, "/v1/print/printdriverreport", new { StartDate = range.startDate, EndDate = range.endDate, OperatorId = Driver.ToString() });
            Assert.Contains("Operator:Report Driver", driver);
            // The driver row shows the delivery order's number and its 5 fee.
            Line(driver, "03/06 12:00", d.ToString(), "$5.00");
            Line(driver, "DLVY", "$5.00");
            // Narrowed to card payments, the unpaid delivery is left out.
            Assert.DoesNotContain("03/06 12:00", Printed(HttpMethod.Post, "/v1/print/printdriverreport", new { StartDate = range.startDate, EndDate = range.endDate, OperatorId = Driver.ToString(), PaymentMethod = "1" }));
        }
    }
}
