/*
 * Runs each background job once against the shared server fixture and checks what it leaves in the
 * database, in the fake outside services reached through f.Outside, and in printed files. Each
 * test seeds rows with Exec, or feed orders with the f.Outside.Add methods, and suffixes names
 * with Stamp(). It then calls the job's entry point directly and reads results back through Scalar
 * and Long. Effects that can land after the call returns are polled with Until, whose second
 * argument is a limit in milliseconds. Switches, settings and Redis sets that a test changes are
 * put back in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Service;
using ralnoTia.Sync.Clients;
using ralnoTia.Sync.Configuration;
using ralnoTia.Sync.Models;
using ralnoTia.Sync.Services;
using Xunit;
using static Tests.BackgroundTests;
using static Tests.ServerFixture;

namespace Tests
{
    /// <summary>
    /// Background jobs that take orders in from outside feeds, print on a schedule, batch and push
    /// to the cloud. Jobs whose switch is off in App.config are run by calling what their scheduler calls.
    /// </summary>
    [Collection("server")]
    public class BackgroundFeedTests
    {
        private readonly ServerFixture f;
        public BackgroundFeedTests(ServerFixture fixture) => f = fixture;

        /// <summary>
        /// A null scalar, such as a lookup that finds no row, becomes -1. That is why the "was not
        /// saved" checks compare the id with 0 instead of testing for null.
        /// </summary>
        private static long Long(string sql, params object[] args) => Convert.ToInt64(Scalar(sql, args) ?? -1L);

        /// <summary>An order of the online-order feeds (OnlineOrder.Value) with one item.</summary>
        private static JObject FeedOrder(string number, string item) => JObject.FromObject(new
        {
            subtotal = 10m, tax = 1m, tips = 2m, cdp = 0m, total = 13m, deliveryFees = 0m,
            customFees = new { total = 0m },
            orderParams = new { name = "Back Test", scheduleTime = "" },
            order = new
            {
                order_number = number, ticket_number = number, order_type = 1, phone = 5550100, notes = "no onion",
                is_paid = 1, discount = 0m, created_at = DateTime.Now,
                item = new[] { new { item_name = item, item_type = 1, price = 10m, quantity = 1, total = 10m, ref_id = 0, options = new object[0] } },
            },
        });

        [Fact] // B11: past BatchTime the auto batch moves BatchTime on and closes the batch of every terminal
        public void AutoBatchClosesTerminalBatchesPastBatchTime()
        {
            // The current batch time is kept so that the finally block can restore it; the job
            // moves it forward.
            var batchTime = Scalar("SELECT batch_time FROM setting_tickets WHERE id = 1");
            long terminal = Exec("INSERT INTO setting_terminal_lists (name, manufacturer, model, ip, port, communication_type, time_out) VALUES ('Back batch', 'PAX', 'A920', '127.0.0.1', '10009', 'TCP', '60000')");
            // The payment starts unbatched (batch_id 0) and tied to the new terminal. This lets
            // the test find the batch that the job creates for that terminal.
            long payment = Exec("INSERT INTO order_payments (order_id, payment_method, status, batch_id, terminal, paid, approved_amount, tips, operator_id) VALUES (0, 1, 1, 0, @p0, 7.5, 7.5, 1, 1)", terminal);
            // Setting the batch time five minutes in the past makes a batch due as soon as the
            // loop looks.
            Exec("UPDATE setting_tickets SET batch_time = @p0 WHERE id = 1", DateTime.Now.AddMinutes(-5));
            // auto_batch is off in App.config, so the constructor returns early: run its loop directly.
            var autoBatch = (AutoBatch)RuntimeHelpers.GetUninitializedObject(typeof(AutoBatch));
            var cts = new CancellationTokenSource();
            // The constructor never ran, so the loop's cancellation source is set by reflection.
            // Cancelling it in the finally block is what stops the loop afterwards.
            typeof(AutoBatch).GetField("cts", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(autoBatch, cts);
            try
            {
                // The private loop method returns its running Task. Its Exception is appended to
                // the failure message below, so a crash inside the loop shows up instead of a bare
                // timeout.
                var loop = (Task)typeof(AutoBatch).GetMethod("StartBatchThread", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(autoBatch, null);
                Assert.True(Until(() => Long("SELECT batch_id FROM order_payments WHERE id = @p0", payment) > 0, 10000), "the payment was not batched" + loop.Exception);
                long batch = Long("SELECT batch_id FROM order_payments WHERE id = @p0", payment);
                Assert.Equal(terminal, Long("SELECT terminal_id FROM batch_histories WHERE id = @p0", batch));
                // The batch amount is 7.5, the payment's paid and approved amount; the 1 of tips
                // is not added, which would give 8.5.
                Assert.Equal(7.5m, (decimal)Scalar("SELECT amount FROM batch_histories WHERE id = @p0", batch));
                // After batching, the stored batch time must lie in the future, so the next run
                // waits for the next period.
                Assert.True((DateTime)Scalar("SELECT batch_time FROM setting_tickets WHERE id = 1") > DateTime.Now);
            }
            finally
            {
                cts.Cancel();
                Exec("UPDATE setting_tickets SET batch_time = @p0 WHERE id = 1", batchTime);
                Exec("DELETE FROM setting_terminal_lists WHERE id = @p0", terminal);
            }
        }

        [Fact] // B13: due scheduled items are printed to the kitchen and marked sent; items not yet due wait
        public async Task ScheduledItemsThatAreDueGoToTheKitchen()
        {
            // The Stamp suffix keeps the queue, the item names and the printed-text checks
            // distinct from rows and files left by other runs.
            string queue = "BackKitchen" + Stamp(), due = "Due soup " + Stamp(), later = "Later cake " + Stamp();
            // The printer row below names this queue. Jobs sent to it are read back as files from
            // this folder through PrintJobs.
            string folder = PrintQueue(queue);
            Directory.CreateDirectory(folder);
            long layout = Exec("INSERT INTO setting_printer_templates (title, separate, copies, language) VALUES ('Back kitchen', 0, 1, '1')");
            Exec("INSERT INTO setting_printer_formats (parent_id, type, width, sort, status) VALUES (@p0, 'Items', 1, 1, 1)", layout);
            // Printer type 2 uses the layout above, which has a single Items section, so each
            // printed job lists item names.
            long printer = Exec("INSERT INTO setting_printer_lists (title, printer_name, type, com_type, paper_size, format_id) VALUES ('Back kitchen', @p0, 2, 0, 80, @p1)", queue, layout);
            // The settings cache is reloaded so that the job sees the new printer. It is reloaded
            // again in the finally block once the printer rows are gone.
            InitCacheList.InitSetting();
            try
            {
                long order = Exec("INSERT INTO order_lists (ticket_num, order_type, station_id, operator_id, packer, checklist) VALUES (@p0, 1, 1, 1, 1, 1)", "S" + Stamp());
                string item = "INSERT INTO order_items (order_id, item_name, price, quantity, total, printer, scheduled_send, scheduled_time, status) VALUES (@p0, @p1, 4.5, 1, 4.5, @p2, 1, @p3, 0)";
                // One item fell due a minute ago and one is due in an hour. Both are unsent
                // (status 0) and flagged for scheduled sending, with the printer id stored as
                // text.
                long dueItem = Exec(item, order, due, printer.ToString(), DateTime.Now.AddMinutes(-1));
                long laterItem = Exec(item, order, later, printer.ToString(), DateTime.Now.AddHours(1));
                // The order is also queued in order_scheduled with status 0 for the scheduler to
                // pick up.
                Exec("INSERT INTO order_scheduled (order_id, status) VALUES (@p0, 0)", order);

                // schedule_send is off in App.config: call what the scheduler's RunAsync calls.
                await new ItemScheduleService().ItemScheduleAsync();

                Assert.Equal(1L, Long("SELECT status FROM order_items WHERE id = @p0", dueItem));
                Assert.Equal(0L, Long("SELECT status FROM order_items WHERE id = @p0", laterItem));
                // The order's send status must become 3 once only part of its items has gone out.
                Assert.Equal(3L, Long("SELECT send_status FROM order_lists WHERE id = @p0", order));
                // Every job in the folder is joined into one string, so the checks do not depend
                // on how the items were split into jobs.
                string printed = string.Concat(PrintJobs(folder).Select(File.ReadAllText));
                Assert.Contains(due, printed);
                Assert.DoesNotContain(later, printed);
            }
            finally
            {
                Exec("DELETE FROM setting_printer_lists WHERE id = @p0", printer);
                Exec("DELETE FROM setting_printer_formats WHERE parent_id = @p0", layout);
                Exec("DELETE FROM setting_printer_templates WHERE id = @p0", layout);
                InitCacheList.InitSetting();
                Directory.Delete(folder, true);
            }
        }

        [Fact] // B15: an online order is fetched by the poller, saved with its items, and deleted from the feed
        public async Task OnlineOrderIsFetchedSavedAndDeleted()
        {
            string number = "N" + Stamp(), item = "Online noodles " + Stamp();
            string id = f.Outside.AddOnlineOrder(FeedOrder(number, item));
            using (var service = new SyncOrderService()) await service.RunAsync();

            // The match is on the end of the ticket number because the saved ticket may carry a
            // prefix in front of the feed's order number.
            long order = Long("SELECT id FROM order_lists WHERE ticket_num LIKE @p0", "%" + number);
            Assert.True(order > 0, "the order was not saved");
            // 13 total less 2 tips and 0 cdp gives the 11 checked here.
            Assert.Equal(11m, (decimal)Scalar("SELECT total FROM order_lists WHERE id = @p0", order)); // total - tips - cdp
            Assert.Equal(item, Scalar("SELECT item_name FROM order_items WHERE order_id = @p0", order));
            // Deletion from the feed is polled because it can complete after RunAsync returns.
            Assert.True(Until(() => f.Outside.OnlineOrders.Deleted.Contains(id), 10000), "the order was not deleted from the feed");
            Assert.DoesNotContain(f.Outside.OnlineOrders.Pending, o => o["orderId"]?.ToString() == id);
        }

        /// <summary>
        /// A pickup order with total 15 (12 subtotal, 1 tax, 2 tip) and one item at 12 with a
        /// modifier at 1. The tests expect 13 for both the saved order and the item line.
        /// </summary>
        private static JObject ChowlyOrder(string ticket, string item, DateTime? cancelled = null)
        {
            var order = JObject.FromObject(new
            {
                platform_name = "Back platform",
                payload = new
                {
                    info = new { id = ticket, service_type = "pickup", payment_is_cash = "false", subtotal = 12m, sales_tax = 1m, tip = 2m, total = 15m },
                    customer = new { name = "Ann", phone = "5550101" },
                },
                mapping = new[] { new { item = new { external_title = item, pos_id = "0" }, price = 12m, quantity = 1, mods = new[] { new { external_title = "Extra egg", pos_id = "0", price = 1m } } } },
            });
            // Only a cancelled order carries ticket_cancelled_at; the others leave the field out
            // entirely.
            if (cancelled != null) order["ticket_cancelled_at"] = cancelled;
            return order;
        }

        [Fact] // B16: a Chowly order is saved with its items, acknowledged and sent to the kitchen
        public async Task ChowlyOrderIsSavedAcknowledgedAndSent()
        {
            string ticket = "C" + Stamp(), item = "Chowly bowl " + Stamp();
            string uuid = f.Outside.AddChowlyOrder(ChowlyOrder(ticket, item));
            await new SyncChowlyService().RunAsync();

            long order = Long("SELECT id FROM order_lists WHERE ticket_num = @p0", ticket);
            Assert.True(order > 0, "the order was not saved");
            Assert.Equal(13m, (decimal)Scalar("SELECT total FROM order_lists WHERE id = @p0", order)); // total - tip
            Assert.Equal(0m, (decimal)Scalar("SELECT tips FROM order_lists WHERE id = @p0", order)); // pickup tip not taken
            Assert.Equal(13m, (decimal)Scalar("SELECT total FROM order_items WHERE order_id = @p0 AND item_name = @p1", order, item)); // item + modifier
            Assert.Contains(uuid, f.Outside.ChowlyOrders.Deleted);
            // The kitchen send is polled until the order's send status turns 1.
            Assert.True(Until(() => Long("SELECT send_status FROM order_lists WHERE id = @p0", order) == 1, 10000), "the order was not marked sent");
        }

        [Fact] // B16: a cancelled Chowly ticket and a ticket fetched twice are acknowledged but not saved (again)
        public async Task ChowlyCancelledOrRepeatedTicketIsOnlyAcknowledged()
        {
            string cancelled = "CX" + Stamp(), repeated = "CR" + Stamp();
            string first = f.Outside.AddChowlyOrder(ChowlyOrder(repeated, "Bowl"));
            // The first run saves the repeated ticket once, so the second run meets it as a ticket
            // that is already known.
            await new SyncChowlyService().RunAsync();
            string cancelledId = f.Outside.AddChowlyOrder(ChowlyOrder(cancelled, "Bowl", DateTime.UtcNow));
            string again = f.Outside.AddChowlyOrder(ChowlyOrder(repeated, "Bowl"));
            await new SyncChowlyService().RunAsync();

            Assert.Equal(0L, Long("SELECT COUNT(*) FROM order_lists WHERE ticket_num = @p0", cancelled));
            Assert.Equal(1L, Long("SELECT COUNT(*) FROM order_lists WHERE ticket_num = @p0", repeated));
            // Assert.Subset checks that all three feed ids, including the cancelled and the
            // repeated one, are among the acknowledged deletions.
            Assert.Subset(f.Outside.ChowlyOrders.Deleted.ToHashSet(), new[] { first, cancelledId, again }.ToHashSet());
        }

        [Fact] // B17: a table-order feed order is saved with its items and its online payment
        public async Task DaldetroOrderIsSavedWithPayment()
        {
            string number = "D" + Stamp(), item = "Table dumplings " + Stamp();
            f.Outside.AddDaldetroOrder(FeedOrder(number, item));
            await new SyncuMentalveVex().RunAsync();

            // Unlike the online feed, this feed's order keeps the order number exactly as its
            // ticket number.
            long order = Long("SELECT id FROM order_lists WHERE ticket_num = @p0", number);
            Assert.True(order > 0, "the order was not saved");
            Assert.Equal(1L, Long("SELECT is_daldetro_syncronized FROM order_lists WHERE id = @p0", order));
            Assert.Equal(item, Scalar("SELECT item_name FROM order_items WHERE order_id = @p0", order));
            // The online payment (method 6) is recorded as 11, the feed's total of 13 less its 2
            // of tips.
            Assert.Equal(11m, (decimal)Scalar("SELECT paid FROM order_payments WHERE order_id = @p0 AND payment_method = 6", order));
        }

        [Fact] // B18: order ids in the Redis set are pushed to /SyncOrder and removed once the cloud answers 1
        public async Task LocalOrdersArePushedAndRemovedFromTheRedisSet()
        {
            string ticket = "L" + Stamp();
            var order = MySqlORM.DB.GetRepository<OrderLists>().InsertOrUpdate(new OrderLists { TicketNum = ticket, OrderType = 1, StationId = 1, OperatorId = 1 });
            string id = order.Id.ToString();
            // Inserting through the repository must itself add the new order id to the OrderLists
            // Redis set that the push reads.
            Assert.True(CSRedisORM.DB.SIsMember("OrderLists", id));
            // Payment pushes wait a minute after each batch, and a run holds the service's lock all that
            // time (the cloud sync scheduler may have started one): wait for it, and keep the payment
            // set aside for this test's runs.
            var running = (SemaphoreSlim)typeof(SyncLocalOrdersService).GetField("semaphore", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.True(Until(() => running.CurrentCount == 1, 70000), "another run still holds the lock");
            string[] payments = CSRedisORM.DB.SMembers("OrderPayments");
            // While the payment set is removed, the push below sends order ids only. The set is
            // restored in the finally block, and only when it had members.
            CSRedisORM.DB.Del("OrderPayments");
            try
            {
                // Every batch of 100 ids of this first run is refused.
                f.Outside.FailNext((int)((CSRedisORM.DB.SCard("OrderLists") + 99) / 100), "/SyncOrder");
                await new SyncLocalOrdersService().StartAutoSync();
                Assert.True(CSRedisORM.DB.SIsMember("OrderLists", id), "an unconfirmed push removed the id");

                await new SyncLocalOrdersService().StartAutoSync();
                Assert.False(CSRedisORM.DB.SIsMember("OrderLists", id));
                // The cloud side must have kept this order with its id as RefId and its ticket
                // number.
                Assert.Contains(f.Outside.Kept("syncorder"), o => (string)o["RefId"] == id && (string)o["Ticket"] == ticket);
            }
            finally
            {
                if (payments.Length > 0) CSRedisORM.DB.SAdd("OrderPayments", payments);
            }
        }

        [Fact] // B20: with cloud sync on, a queued entity change is pushed and marked synced; a failed one is retried
        public async Task CloudEntitySyncPushesChangesAndRetriesFailures()
        {
            // The current switch value is kept so that the finally block can put it back.
            bool enabled = Long("SELECT cloud_sync_enabled FROM system_cloud_settings LIMIT 1") == 1;
            Exec("UPDATE system_cloud_settings SET cloud_sync_enabled = 1");
            var settings = MySqlORM.DB.Select<SystemCloudSettings>().First();
            var registry = new SyncServiceRegistry(settings);
            registry.RegisterSync<SystemVoidNotes, SystemEntityCloudModel, SystemEntityCloudClient<SystemVoidNotes>, SystemVoidNotesSyncService>();
            // The manager polls every second with batches of up to 50 changes, so the first push
            // is awaited for at most 10 seconds below.
            var manager = new SyncSchedulerManager(registry, new SyncSettings { PollingInterval = 1, BatchSize = 50 }, settings);
            string note = "Back sync " + Stamp();
            // Status is -1 while no sync record exists for the note. The operation is passed as
            // the text stored in sync_record: "0" for the creation and "1" for the update.
            long Status(string op) => Long("SELECT status FROM sync_record WHERE entity_type = 'SystemVoidNotes' AND entity_id = @p0 AND operation = @p1", Id(), op);
            // The note is found by prefix, so the same id is still found after the update renames
            // it with " v2".
            string Id() => Scalar("SELECT id FROM system_void_notes WHERE note LIKE @p0", note + "%")?.ToString();
            try
            {
                // The change as a front end makes it; the route queues it while the switch is on.
                Assert.True(f.Send(HttpMethod.Post, "/v1/systemsetting/voidnotes", new { Note = note }).IsSuccessStatusCode);
                Assert.Equal(0L, Status("0"));
                manager.StartSync<SystemVoidNotes, SystemEntityCloudModel>("BackVoidNotes", 1);
                // Status 2 is what a pushed change reaches, and the cloud id written back is
                // checked next.
                Assert.True(Until(() => Status("0") == 2, 10000), "the change was not marked synced");
                Assert.NotNull(Scalar("SELECT cloud_id FROM system_void_notes WHERE id = @p0", Id()));
                // The scheduler is stopped so that only the direct calls below process the update,
                // which keeps the failure count exact.
                manager.StopAll();

                // An update the cloud refuses three times is marked failed; the retry service revives it.
                f.Outside.FailNext(3, "/System/SystemEntity");
                Assert.True(f.Send(HttpMethod.Put, "/v1/systemsetting/voidnotes/" + Id(), new { Id = long.Parse(Id()), Note = note + " v2" }).IsSuccessStatusCode);
                var service = registry.GetService<SystemVoidNotes, SystemEntityCloudModel>();
                for (int i = 0; i < 3; i++) await service.ProcessPendingSyncs(50);
                // Each of the three direct runs meets one refusal, and after the third the record
                // holds status 3.
                Assert.Equal(3L, Status("1"));
                await new FailedSyncRetryService(registry).ResurrectFailedSyncs();
                // The retry service puts the failed record back to 0, so the next run picks it up
                // again.
                Assert.Equal(0L, Status("1"));
                await service.ProcessPendingSyncs(50);
                Assert.Equal(2L, Status("1"));
                // The update went out as a PUT carrying the renamed note.
                Assert.Contains(f.Outside.Requests, r => r.Method == "PUT" && r.Body.Contains(note + " v2"));
            }
            finally
            {
                // Stopping again here also covers a failure before the first StopAll; the switch
                // is then restored.
                manager.StopAll();
                Exec("UPDATE system_cloud_settings SET cloud_sync_enabled = @p0", enabled);
            }
        }

        [Fact] // B21: the metrics collector's reports reach the cloud
        public void MetricsReportsReachTheCloud()
        {
            // Reports kept from earlier tests are counted first and skipped below.
            int before = f.Outside.Kept("system/metrics").Count;
            // Leaving the using block disposes the collector, which sends the fourth report,
            // application_stop.
            using (var metrics = new MetricsCollector())
            {
                metrics.ReportApplicationStart();
                metrics.CheckSystemStatus();
                metrics.CheckDatabaseStatus();
            }
            var sent = f.Outside.Kept("system/metrics").Skip(before).ToList();
            Assert.Equal(new[] { "application_start", "system_status", "database_status", "application_stop" }, sent.Select(m => (string)m["event"]));
            // The third report, database_status, must say the database is up.
            Assert.Equal("up", (string)sent[2]["data"]["status"]);
        }
    }
}
