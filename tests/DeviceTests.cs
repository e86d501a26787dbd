using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Net.Http;
using System.Net.WebSockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using ralnoTia;
using ralnoTia.Common;
using ralnoTia.Service;
using Xunit;
using static Tests.ServerFixture;

namespace Tests
{
    [Collection("server")]
    public class DeviceTests
    {
        private readonly ServerFixture f;
        public DeviceTests(ServerFixture fixture) => f = fixture;

        /// <summary>The first notice with the given code that the station receives within 5 s.</summary>
        private static JObject Notice(ClientWebSocket ws, int code) => JObject.Parse(Receive(ws, m => JObject.Parse(m).Value<int?>("Code") == code));

        private int Connected() => f.Json(HttpMethod.Get, "/v1/common/stationconnectedlist").Value<int>();

        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc")] private static extern int grantpt(int fd);
        [DllImport("libc")] private static extern int unlockpt(int fd);
        [DllImport("libc")] private static extern IntPtr ptsname(int fd);
        [DllImport("libc")] private static extern nint write(int fd, byte[] buffer, nint count);
        [DllImport("libc")] private static extern int close(int fd);

        /// <summary>A pseudo-terminal pair: the master's descriptor, written as a device writes, and the path of the slave side, opened by the server as a COM port.</summary>
        private static (int, string) PseudoTerminal()
        {
            int master = posix_openpt(0x102); // O_RDWR | O_NOCTTY
            Assert.True(master >= 0 && grantpt(master) == 0 && unlockpt(master) == 0, "no pseudo-terminal");
            return (master, Marshal.PtrToStringAnsi(ptsname(master)));
        }

        [Fact] // J73
        public void ItemIsWeighedOnTheSerialScale()
        {
            // As shipped, appSettings weight_scale names a port that this machine lacks: the port's own error.
            var missing = f.Send(HttpMethod.Get, "/v1/common/itemweightscale");
            Assert.Contains(ConfigurationManager.AppSettings["weight_scale"], missing.Content.ReadAsStringAsync().Result);

            // The scale is a pseudo-terminal: the server opens its slave side as the COM port named by
            // weight_scale, the test writes readings into the master side as a scale does.
            var (scale, port) = PseudoTerminal();
            var settings = ConfigurationManager.AppSettings;
            var readOnly = typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.NonPublic | BindingFlags.Instance);
            string shipped = settings["weight_scale"];
            readOnly.SetValue(settings, false);
            settings["weight_scale"] = port;
            bool weighing = true;
            var feed = new Thread(() =>
            {
                var reading = Encoding.ASCII.GetBytes("ST,GS,  1.250kg\r\n");
                while (Volatile.Read(ref weighing)) { write(scale, reading, reading.Length); Thread.Sleep(50); }
            });
            try
            {
                feed.Start();
                Assert.Equal("ST,GS,  1.250kg", f.Json(HttpMethod.Get, "/v1/common/itemweightscale").Value<string>("Weight"));
            }
            finally
            {
                Volatile.Write(ref weighing, false);
                feed.Join();
                settings["weight_scale"] = shipped;
                readOnly.SetValue(settings, true);
                close(scale);
            }
        }

        [Fact] // B8
        public void CallerIdModemCallIsPushedAndSaved()
        {
            // The modem is a pseudo-terminal: the service opens its slave side as InitCallerID does for each
            // listed port, and the test writes a call into the master side as the modem does. The service
            // holds the port for the life of the process, so the modem stays connected.
            var (modem, port) = PseudoTerminal();
            string number = UniqueDigits("55");
            using var ws = ConnectWebSocket();
            new CallerIDService(port);
            var call = Encoding.ASCII.GetBytes($"RING\r\nDATE=1214\r\nTIME=0930\r\nNMBR={number}\r\nNAME=Jane Caller\r\n");
            write(modem, call, call.Length);

            var pushed = JObject.Parse(Receive(ws, m => JObject.Parse(m).Value<int?>("Code") == 0 && m.Contains(number)))["Data"];
            Assert.Equal(("Jane Caller", port), ((string)pushed["Name"], (string)pushed["Line"]));
            Assert.True(Until(() => Count("SELECT COUNT(*) FROM call_history WHERE number = @p0 AND name = 'Jane Caller' AND line = @p1", number, port) == 1), "the call was not saved");
        }

        [Fact] // J74
        public void NoticesArePushedToConnectedStations()
        {
            int before = Connected();
            using (var ws = ConnectWebSocket())
            {
                Assert.True(Until(() => Connected() == before + 1), "the station is not counted");
                f.Json(HttpMethod.Get, "/v1/notification/calleridnotification/5550123");
                Assert.Equal("5550123", Notice(ws, 14).Value<string>("Data"));
                f.Json(HttpMethod.Get, "/v1/notification/initdata");
                Assert.Equal("Initial All", Notice(ws, 2).Value<string>("Message"));
                ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait();
            }
            Assert.True(Until(() => Connected() == before), "the closed station is still counted");
        }

        [Fact] // J75
        public void CachesReloadAndWorkersRestart()
        {
            // A language added behind the server's back is served from the cache only after the reload.
            Exec("INSERT INTO languages (id, sort, title, `default`, status) VALUES (9602, 99, 'Reload test', 0, 0)");
            try
            {
                Assert.Equal(JTokenType.Null, f.Json(HttpMethod.Get, "/v1/common/language/9602").Type);
                f.Json(HttpMethod.Post, "/v1/common/initcache");
                Assert.Equal("Reload test", f.Json(HttpMethod.Get, "/v1/common/language/9602").Value<string>("Title"));
            }
            finally
            {
                Exec("DELETE FROM languages WHERE id = 9602");
                f.Json(HttpMethod.Post, "/v1/common/initcache");
            }

            // A stopped KDS cleanup worker is started again and clears a finished ticket older than a day.
            Exec("INSERT INTO order_kds (id, order_type, status, created_at) VALUES (9603, 1, 1, NOW() - INTERVAL 2 DAY)");
            MainWindow.kdsThread = null;
            f.Json(HttpMethod.Post, "/v1/common/activethread");
            Assert.NotNull(MainWindow.kdsThread);
            Assert.True(Until(() => Count("SELECT COUNT(*) FROM order_kds WHERE id = 9603") == 0), "the old KDS ticket was not cleared");
        }

        [Fact] // J76
        public void DemoModeSwitchesTheServerToACopyOfTheDatabase()
        {
            long Count(string db, string notes) => Convert.ToInt64(Scalar($"SELECT COUNT(*) FROM `{db}`.order_lists WHERE notes = @p0", notes));
            void Place(string notes) => f.Json(HttpMethod.Post, "/v1/orders/orderlist", new { Order = new { OrderType = 1, OperatorId = 1, Notes = notes }, Items = new object[0] });
            using var ws = ConnectWebSocket();
            try
            {
                var on = f.Json(HttpMethod.Post, "/v1/demo/demomode");
                Assert.Equal("1", on.Value<string>("DemoMode"));
                Assert.Equal("1", CSRedisORM.DB.Get("demomoderestaurant"));
                Assert.Equal("Reboot", Notice(ws, -1).Value<string>("Message"));
                Place("demo order");
                Assert.Equal(1, Count("melravia_demo", "demo order"));
                Assert.Equal(0, Count("melravia", "demo order"));

                var off = f.Json(HttpMethod.Post, "/v1/demo/demomode");
                Assert.Equal("0", off.Value<string>("DemoMode"));
                Assert.Equal("0", CSRedisORM.DB.Get("demomoderestaurant"));
                Assert.Null(Scalar("SELECT schema_name FROM information_schema.schemata WHERE schema_name = 'melravia_demo'"));
                Place("live order");
                Assert.Equal(1, Count("melravia", "live order"));
            }
            finally
            {
                CSRedisORM.DB.Set("demomoderestaurant", "0");
                Exec("DROP DATABASE IF EXISTS melravia_demo");
            }
        }
    }
}
