/*
 * Runs the server's start-up and background jobs in-process, inside the shared "server"
 * collection, and checks what they leave behind in the database, on disk and over WebSocket, TCP
 * and UDP. The helpers Count, Scalar, Exec, Until, Receive, ConnectWebSocket and Connection come
 * from ServerFixture through the static import. Tests mark their rows, files and tables with
 * Stamp, and most undo their changes in finally blocks, because every test shares one database.
 * Some tests call private members by reflection or replace the static schedulers on MainWindow.
 * They rely on the collection running its tests one after another.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using ralnoTia;
using ralnoTia.Common;
using ralnoTia.GlobalCache;
using ralnoTia.Service;
using FreeScheduler;
using SocketLibrary;
using Xunit;
using static Tests.ServerFixture;

namespace Tests
{
    /// <summary>Start-up and local background jobs (B2–B24), run as the program runs them.</summary>
    [Collection("server")]
    public class BackgroundTests
    {
        /// <summary>
        /// The fixture is shared across the collection; B6 invokes the private ticket set-up on its
        /// Setup instance.
        /// </summary>
        private readonly ServerFixture f;
        public BackgroundTests(ServerFixture fixture) => f = fixture;

        /// <summary>
        /// Reads the test host's own appSettings, so the tests see the same keys the server reads.
        /// </summary>
        internal static string Setting(string key) => ConfigurationManager.AppSettings[key];

        /// <summary>
        /// For example, 14:03:07.123 gives "140307123" plus a suffix from 100 to 998 (the upper
        /// bound is exclusive), such as "140307123457". The suffix makes a clash between two stamps
        /// taken in the same millisecond unlikely, but it does not rule one out.
        /// </summary>
        internal static string Stamp() => DateTime.Now.ToString("HHmmssfff") + new Random().Next(100, 999);

        [Fact] // B2: a dated script in <base>/Migrations is applied once and recorded in migration_updates
        public void DatedMigrationScriptIsAppliedOnceAndRecorded()
        {
            // The stamp keeps the table and the script name unique on each run, so a
            // migration_updates record from an earlier run cannot count this script as already
            // executed.
            string stamp = Stamp(), table = "bt_migration_" + stamp, name = $"20990101_bt{stamp}.sql";
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Migrations", name);
            File.WriteAllText(file, $"CREATE TABLE {table} (id INT);\nINSERT INTO {table} VALUES (1);\n");
            try
            {
                new DatabaseService().InitializeDatabaseIfNeeded();
                // The second call must skip the recorded script. Running it again would fail on
                // CREATE TABLE or add a second row, so a count of 1 proves it ran once.
                new DatabaseService().InitializeDatabaseIfNeeded();
                Assert.Equal(1L, Count($"SELECT COUNT(*) FROM {table}"));
                // GROUP_CONCAT joins the status of every record for the name, so a duplicate
                // record would read "Executed,Executed" and fail.
                Assert.Equal("Executed", Scalar("SELECT GROUP_CONCAT(Status) FROM migration_updates WHERE ScriptName = @p0", name));
            }
            finally
            {
                // Removing the script keeps later initialisations from meeting it; its record in
                // migration_updates stays behind.
                File.Delete(file);
                Exec($"DROP TABLE IF EXISTS {table}");
            }
        }

        [Fact] // B4: the licence check refuses, so the built program ends with exit code 0 before any listener
        public void LicenceRefusalEndsTheStartWithExitCodeZero()
        {
            // The net10.0 build beside this test build (tests/bin/<cfg>/net10.0), copied so that its
            // HTTP port can be one nobody else holds.
            var bin = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            // Four parents up from tests/bin/<cfg>/net10.0 is the repository root. bin.Parent.Name
            // is the configuration folder, so the copied build matches this build's configuration.
            string build = Path.Combine(bin.Parent.Parent.Parent.Parent.FullName, "001_ralnoTia", "src", "bin", bin.Parent.Name, "net10.0");
            // The build is run from a temporary copy so that the port edit never touches the real
            // build's config.
            string copy = Path.Combine(Path.GetTempPath(), "licence-" + Guid.NewGuid().ToString("N"));
            // Binding port 0 lets the OS choose a free port. The listener is stopped so the
            // program could bind it, and the port can be taken by someone else in between.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            try
            {
                // Directories are created first so that every File.Copy target exists. Replace
                // maps each path from the build prefix onto the copy.
                foreach (string dir in Directory.GetDirectories(build, "*", SearchOption.AllDirectories))
                    Directory.CreateDirectory(dir.Replace(build, copy));
                foreach (string file in Directory.GetFiles(build, "*", SearchOption.AllDirectories))
                    File.Copy(file, file.Replace(build, copy));
                string config = Path.Combine(copy, "ralnoTia.dll.config");
                // "${1}" rather than "$1" keeps the port digits from being read as part of the
                // group number.
                File.WriteAllText(config, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(config),
                    "(key=\"client_port\" value=\")[^\"]*", "${1}" + port));

                var psi = new ProcessStartInfo("dotnet", "ralnoTia.dll") { WorkingDirectory = copy, RedirectStandardOutput = true, RedirectStandardError = true };
                using var p = Process.Start(psi);
                // Both streams are read asynchronously and discarded, so the child never blocks on
                // a full pipe.
                p.OutputDataReceived += (s, e) => { };
                p.ErrorDataReceived += (s, e) => { };
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                bool opened = false;
                bool Listening()
                {
                    try { using var probe = new TcpClient(); probe.Connect(IPAddress.Loopback, port); return true; }
                    catch (SocketException) { return false; }
                }
                // Each poll also probes the port. "opened" stays true once any probe has
                // connected, and polling stops on exit or after 60 s.
                bool exited = Until(() => { opened |= Listening(); return p.HasExited; }, 60000);
                // The whole process tree is killed before the assertions, so no leftover process
                // holds the port or the copied files.
                if (!exited) p.Kill(true);
                Assert.True(exited, "the start did not end at the licence check");
                // ExitCode is only readable after the process has exited, which the previous
                // assertion guarantees.
                Assert.Equal(0, p.ExitCode);
                Assert.False(opened, "the HTTP port was opened");
            }
            finally
            {
                if (Directory.Exists(copy)) Directory.Delete(copy, true);
            }
        }

        [Fact] // B5: the caches hold what the settings and the database hold
        public void CachesHoldStoreInfoSettingsAndOnlineOrderKeys()
        {
            // The decrypted setting is split on '|'. Empty fields are dropped, so an empty field
            // shifts the indices 0, 1, 3 and 6 compared below.
            string[] store = Encrypt.StringDecrypt(Setting("store")).Split('|', StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(store[0], StoreCache.name);
            Assert.Equal(store[1], StoreCache.address);
            Assert.Equal(store[3], StoreCache.telphone);
            Assert.Equal(int.Parse(store[6]), StoreCache.station_num);
            // Single throws unless exactly one station is marked as master.
            Assert.Equal(Scalar("SELECT name FROM setting_station_lists WHERE is_master = 1"), SettingListCache.SettingStationLists.Single(s => s.IsMaster == 1).Name);
            Assert.Equal(Setting("api_url"), OnlineOrderSettingCache.API);
            Assert.Equal(Setting("chowly_api_url"), ChowlyOrderSettingCache.API);
        }

        [Fact] // B6: the start empties the queue board; the ticket counter resets only once ResetTime has passed
        public void StartClearsQueueBoardAndResetsTicketCounterPastResetTime()
        {
            // The original values are kept for the finally block. The cast fails if reset_time is
            // NULL.
            var resetTime = (DateTime)Scalar("SELECT reset_time FROM setting_tickets WHERE id = 1");
            var current = Scalar("SELECT current_number FROM setting_tickets WHERE id = 1");
            // InitTickets is a private instance method of ServiceSetup, so it is reached by
            // reflection.
            var initTickets = typeof(ServiceSetup).GetMethod("InitTickets", BindingFlags.NonPublic | BindingFlags.Instance);
            try
            {
                // ResetTime ahead: the board is emptied, the counter stays.
                Exec("INSERT INTO order_queues (order_id, ticket_num, status) VALUES (1, 'BQ1', 0)");
                Exec("UPDATE setting_tickets SET reset_time = @p0, current_number = 57 WHERE id = 1", DateTime.Now.AddHours(1));
                initTickets.Invoke(f.Setup, null);
                // The board is cleared asynchronously. The following sleep gives a late counter
                // write time to show up before the counter is checked as unchanged.
                Assert.True(Until(() => Count("SELECT COUNT(*) FROM order_queues") == 0, 10000));
                Thread.Sleep(300);
                Assert.Equal(57L, Count("SELECT current_number FROM setting_tickets WHERE id = 1"));

                // ResetTime passed two days ago at 03:00: the counter restarts and ResetTime moves past now.
                Exec("UPDATE setting_tickets SET reset_time = @p0 WHERE id = 1", DateTime.Today.AddDays(-2).AddHours(3));
                initTickets.Invoke(f.Setup, null);
                // A restart leaves current_number one below init_number, so the next ticket issued
                // is init_number. The comparison yields 1 when that holds.
                Assert.True(Until(() => Count("SELECT current_number + 1 = init_number FROM setting_tickets WHERE id = 1") == 1, 10000));
                var next = (DateTime)Scalar("SELECT reset_time FROM setting_tickets WHERE id = 1");
                // The new reset time must be the next 03:00. At 10:00 that is tomorrow at 03:00;
                // at 02:00 it is today at 03:00.
                Assert.True(next > DateTime.Now && next <= DateTime.Now.AddDays(1) && next.TimeOfDay == TimeSpan.FromHours(3), next.ToString());
            }
            finally
            {
                // Both ticket values are restored so that later tests see the original counter.
                Exec("UPDATE setting_tickets SET reset_time = @p0, current_number = @p1 WHERE id = 1", resetTime, current);
            }
        }

        [Fact] // B7: a connected WebSocket client receives a broadcast
        public void WebSocketClientReceivesBroadcast()
        {
            using var ws = ConnectWebSocket();
            string marker = "ws-" + Stamp();
            WSCache.WS.SendMessage(JsonConvert.SerializeObject(new { Code = 1, Message = marker }));
            // Receive returns the first message that matches within 10 s.
            Assert.Contains(marker, Receive(ws, m => m.Contains(marker), 10000));
        }

        [Fact] // B10: the socket relay re-broadcasts codes 1/2/3/9/11/13/14 to WebSocket clients, others not
        public void SocketRelayForwardsNotifyCodesToWebSocket()
        {
            using var ws = ConnectWebSocket();
            // Code 5 is not in the relayed set and code 9 is; each gets its own marker.
            string skipped = "relay5-" + Stamp(), forwarded = "relay9-" + Stamp();
            using (var socket = new ConnectedSocket(Setting("server_address"), int.Parse(Setting("socket_port"))))
            {
                string port = ":" + ((IPEndPoint)socket.UnderlyingSocket.LocalEndPoint).Port;
                // The server keys its connections by endpoint text ending in ":port". Waiting for
                // this test's key ensures the server has registered the socket before anything is
                // sent.
                Assert.True(Until(() => SocketCache.socketClientConnectionList.Keys.ToList().Any(k => k.EndsWith(port)), 5000));
                socket.Send(JsonConvert.SerializeObject(new { Code = 5, Message = skipped }));
                // Each message is acknowledged with "ok" before the next is sent, so the server
                // has handled both by the end of the block.
                Assert.Equal("ok", socket.Receive(1024));
                socket.Send(JsonConvert.SerializeObject(new { Code = 9, Message = forwarded }));
                Assert.Equal("ok", socket.Receive(1024));
            }
            var got = new List<string>();
            // Collection stops at the code 9 marker. Code 5 was sent and acknowledged first, so a
            // relayed copy of it should arrive before that marker.
            Receive(ws, m => { got.Add(m); return m.Contains(forwarded); }, 10000);
            // LastOrDefault is null when nothing arrived before the timeout; the "?? ''" turns
            // that into a plain assertion failure.
            Assert.Contains(forwarded, got.LastOrDefault() ?? "");
            Assert.DoesNotContain(got, m => m.Contains(skipped));
        }

        [Fact] // B12: finished KDS tickets, items and additionals older than a day are deleted
        public void KdsCleanupDeletesFinishedRowsOlderThanADay()
        {
            var ids = new Dictionary<string, long[]>();
            foreach (string table in new[] { "order_kds", "order_kds_items", "order_kds_items_additionals" })
            {
                string sql = $"INSERT INTO {table} (order_id, status, created_at) VALUES (0, @p0, NOW() - INTERVAL @p1 HOUR)";
                // Each table gets three rows: finished and 30 h old (to be deleted), finished and
                // 2 h old, and unfinished and 30 h old. Exec returns the inserted id.
                ids[table] = new[] { Exec(sql, 1, 30), Exec(sql, 1, 2), Exec(sql, 0, 30) };
            }
            new RemoveKdsOrderService().Run();
            foreach (var (table, rows) in ids)
            {
                bool Has(long id) => Scalar($"SELECT id FROM {table} WHERE id = @p0", id) != null;
                Assert.False(Has(rows[0]), table + ": old finished row kept");
                Assert.True(Has(rows[1]) && Has(rows[2]), table + ": a recent or unfinished row was deleted");
                // The two surviving rows are deleted so the tables are left as they were.
                Exec($"DELETE FROM {table} WHERE id IN (@p0, @p1)", rows[1], rows[2]);
            }
        }

        [Fact] // B19: the start-up backup dumps the database to <base>/mysql/<weekday>, and the dump restores
        public void StartupBackupWritesADumpThatRestores()
        {
            string marker = "backup-" + Stamp(), restored = "bt_restore_" + Stamp();
            // The file is named by weekday number (Sunday is 0, Saturday is 6) and has no
            // extension.
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mysql", ((int)DateTime.Today.DayOfWeek).ToString());
            long noteId = Exec("INSERT INTO system_void_notes (note) VALUES (@p0)", marker);
            // The old dump is removed so that the file's existence proves a fresh write.
            if (File.Exists(file)) File.Delete(file);
            try
            {
                new AutoBackup();
                // The constructor starts the backup. The closing SET FOREIGN_KEY_CHECKS=1 marks a
                // dump that has been written to the end.
                Assert.True(Until(() => File.Exists(file) && File.ReadAllText(file).TrimEnd().EndsWith("SET FOREIGN_KEY_CHECKS=1;"), 30000));
                Exec($"CREATE DATABASE {restored}");
                // The database name is swapped by text replacement, so the fixture's Connection
                // must contain "Database=melravia" literally.
                using (var c = new MySqlConnection(Connection.Replace("Database=melravia", "Database=" + restored)))
                {
                    c.Open();
                    // The whole dump runs as one multi-statement command with a 120 s timeout.
                    new MySqlCommand(File.ReadAllText(file), c) { CommandTimeout = 120 }.ExecuteNonQuery();
                }
                Assert.Equal(1L, Count($"SELECT COUNT(*) FROM {restored}.system_void_notes WHERE note = @p0", marker));
            }
            finally
            {
                Exec($"DROP DATABASE IF EXISTS {restored}");
                Exec("DELETE FROM system_void_notes WHERE id = @p0", noteId);
            }
        }

        /// <summary>Sends DISCOVER_SERVER to 127.0.0.1 on udp_port; the answer, or null.</summary>
        private static string Discover(int tries)
        {
            // Port 9002 is used when udp_port is missing or not a number.
            int port = int.TryParse(Setting("udp_port"), out int p) ? p : 9002;
            // The client binds a free loopback port so that the reply can come back to it.
            using var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            byte[] ask = Encoding.ASCII.GetBytes("DISCOVER_SERVER");
            // A single receive is started before anything is sent, so an early reply is not lost.
            // Each try resends and waits 300 ms, so 20 tries wait about 6 s.
            var reply = udp.ReceiveAsync();
            for (int i = 0; i < tries && !reply.IsCompleted; i++)
            {
                udp.Send(ask, ask.Length, new IPEndPoint(IPAddress.Loopback, port));
                reply.Wait(300);
            }
            // Null on timeout; the pending receive ends when the client is disposed.
            return reply.IsCompletedSuccessfully ? Encoding.ASCII.GetString(reply.Result.Buffer) : null;
        }

        private static void StartDiscovery()
        {
            ServerDiscoveryService.Initialize();
            // Wait blocks until start-up has finished, so the first DISCOVER_SERVER can already be
            // answered.
            ServerDiscoveryService.Instance.StartAsync().Wait();
        }

        [Fact] // B22: server discovery answers DISCOVER_SERVER with ip:client_port (no mDNS advertiser here)
        public void ServerDiscoveryAnswersWithAddressAndClientPort()
        {
            StartDiscovery();
            string answer = Discover(20);
            Assert.NotNull(answer);
            Assert.EndsWith(":" + Setting("client_port"), answer);
            // The answer has the form ip:port; the part before the colon must parse as an address.
            Assert.True(IPAddress.TryParse(answer.Split(':')[0], out _), answer);
        }

        [Fact] // B24: Clearscheduler stops the order schedulers and server discovery
        public void ClearschedulerStopsSchedulersAndDiscovery()
        {
            int runs = 0;
            Scheduler Counting()
            {
                // The task body runs on scheduler threads, hence Interlocked for the shared count.
                var s = new FreeSchedulerBuilder().OnExecuting(t => { Interlocked.Increment(ref runs); return Task.CompletedTask; }).Build();
                s.AddTask("count", "count", -1, 1);
                return s;
            }
            // Both static schedulers are replaced so that Clearscheduler acts on the counting
            // ones.
            MainWindow.SyncOrderscheduler = Counting();
            MainWindow.OrderschedulerToKitchen = Counting();
            StartDiscovery();
            try
            {
                Assert.NotNull(Discover(20));
                // At least two runs show the schedulers were firing before the stop.
                Assert.True(Until(() => runs >= 2, 5000));
                ServiceSetup.Clearscheduler();
                int after = runs;
                Thread.Sleep(1500);
                // No increments over 1.5 s after the snapshot means both schedulers stopped.
                Assert.Equal(after, runs);
                // Two tries (about 0.6 s) are enough here, since silence is the expected result.
                Assert.Null(Discover(2));
                // Started again, as InitServerDiscovery does, it answers again.
                StartDiscovery();
                Assert.NotNull(Discover(20));
            }
            finally
            {
                // The schedulers are disposed and cleared so later tests do not inherit them.
                MainWindow.SyncOrderscheduler?.Dispose();
                MainWindow.OrderschedulerToKitchen?.Dispose();
                MainWindow.SyncOrderscheduler = MainWindow.OrderschedulerToKitchen = null;
            }
        }
    }
}
