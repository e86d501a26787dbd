using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;
using static Tests.OrderTests;

namespace Tests
{
    [Collection("server")]
    public class TableTests
    {
        private readonly ServerFixture f;
        public TableTests(ServerFixture fixture) => f = fixture;

        private static readonly HttpMethod Get = HttpMethod.Get, Post = HttpMethod.Post, Put = HttpMethod.Put, Delete = HttpMethod.Delete;
        private JToken Call(HttpMethod method, string path, object body = null) => OrderTests.Call(f, method, path, body);

        private uint Zone(string name) => (uint)Call(Post, "/v1/table/zone", new JObject { ["Name"] = name, ["Status"] = 1 })["Id"];
        private uint Table(uint zone, string name) => (uint)Call(Put, "/v1/table/zonetable/0", new JObject { ["Name"] = name, ["ZoneId"] = zone, ["Status"] = 1 })["Id"];

        [Fact] // J32
        public void ManageZonesAndTables()
        {
            uint zone = Zone("torders zone");
            uint table = Table(zone, "T1");
            Call(Put, "/v1/table/zone/" + zone, new JObject { ["Id"] = zone, ["Name"] = "torders zone 2", ["Status"] = 1 });
            Assert.Equal(1, (int)Call(Post, "/v1/table/zonetable", new JObject { ["Id"] = table, ["Name"] = "T2", ["ZoneId"] = zone, ["Seats"] = 4, ["Status"] = 1 }));
            Assert.Equal("torders zone 2", Db("SELECT name FROM zones WHERE id=@p0", zone));
            Assert.Equal(4, Convert.ToInt32(Db("SELECT seats FROM zone_tables WHERE id=@p0 AND name='T2'", table)));
            Assert.Equal("T2", (string)Call(Get, "/v1/table/zone").Single(z => (uint)z["Id"] == zone)["ZoneTableLists"].Single()["Name"]);
            Assert.Equal("torders zone 2", (string)Call(Get, "/v1/table/zone/" + zone).Single()["Name"]);
            Assert.Equal("T2", (string)Call(Get, "/v1/table/zonetable/" + table)["Name"]);
            Assert.Contains(Call(Get, "/v1/table/zonetable"), t => (uint)t["Id"] == table);
            Assert.Equal(1, (int)Call(Delete, "/v1/table/zonetable/" + table));
            Assert.Equal(1, (int)Call(Delete, "/v1/table/zone/" + zone));
            Assert.Null(Db("SELECT id FROM zone_tables WHERE id=@p0", table));
            Assert.Null(Db("SELECT id FROM zones WHERE id=@p0", zone));

            // The floor-plan route writes zones too.
            uint other = (uint)Call(Post, "/v1/table/zonetableorderlist", new JObject { ["Name"] = "torders plan zone" })["Id"];
            Call(Put, "/v1/table/zonetableorderlist/" + other, new JObject { ["Id"] = other, ["Name"] = "torders plan zone 2" });
            Assert.Equal("torders plan zone 2", Db("SELECT name FROM zones WHERE id=@p0", other));
            Assert.Equal(1, (int)Call(Delete, "/v1/table/zonetableorderlist/" + other));
            Assert.Null(Db("SELECT id FROM zones WHERE id=@p0", other));
        }

        [Fact] // J33
        public void ShowTheFloorPlanWithOpenOrders()
        {
            uint zone = Zone("torders floor");
            uint table = Table(zone, "F1");
            uint open = (uint)Place(f, new JObject { ["OrderType"] = 1, ["TableId"] = table, ["Zone"] = zone })["Order"]["Id"];
            uint closed = (uint)Place(f, new JObject { ["OrderType"] = 1, ["TableId"] = table, ["Zone"] = zone })["Order"]["Id"];
            Db("UPDATE order_lists SET status=1 WHERE id=@p0", closed);

            var plan = Call(Get, "/v1/table/zonetableorderlist").Single(z => (uint)z["Id"] == zone);
            Assert.Equal(new[] { open }, plan["ZoneTableLists"].Single()["OrderList"].Select(o => (uint)o["Id"]));
            Assert.Equal(new[] { open }, Call(Get, "/v1/table/zonetableorderlist/" + table).Single()["OrderList"].Select(o => (uint)o["Id"]));
        }

        [Fact] // J34, and the notice relayed to a WebSocket client
        public void MergeAndUnmergeTablesNotifiesClients()
        {
            uint zone = Zone("torders merge");
            uint t1 = Table(zone, "M1"), t2 = Table(zone, "M2");
            string key = "torders-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            int clients = ralnoTia.GlobalCache.WSCache.WS.allSockets.Count;
            using var ws = new ClientWebSocket();
            ws.ConnectAsync(new Uri($"ws://{ConfigurationManager.AppSettings["client_address"]}:{ConfigurationManager.AppSettings["ws_port"]}/"), CancellationToken.None).Wait(5000);
            Assert.True(Poll(() => ralnoTia.GlobalCache.WSCache.WS.allSockets.Count > clients));

            Assert.Equal(2, (int)Call(Put, "/v1/table/zonetablemerge", new JObject { ["MergeKey"] = key, ["TableIds"] = new JArray(t1, t2) }));
            Assert.Equal(2L, Db("SELECT COUNT(*) FROM zone_tables WHERE merge_key=@p0", key));
            var notice = Receive(ws, key);
            Assert.Equal(1, (int)notice["Code"]);
            Assert.Equal(new[] { t1, t2 }, notice["Data"]["Extra"]["TableIds"].Select(t => (uint)t));

            Assert.Equal(2, (int)Call(Delete, "/v1/table/zonetablemerge/" + key));
            Assert.Equal("", Db("SELECT merge_key FROM zone_tables WHERE id=@p0", t1));
            Assert.Equal(key, (string)Receive(ws, key)["Data"]["Extra"]);
        }

        /// <summary>The first WebSocket message (within 5 s) that mentions the text.</summary>
        private static JObject Receive(ClientWebSocket ws, string text)
        {
            using var cts = new CancellationTokenSource(5000);
            var buffer = new byte[65536];
            while (true)
            {
                var ms = new MemoryStream();
                WebSocketReceiveResult r;
                do { r = ws.ReceiveAsync(new ArraySegment<byte>(buffer), cts.Token).Result; ms.Write(buffer, 0, r.Count); } while (!r.EndOfMessage);
                string msg = Encoding.UTF8.GetString(ms.ToArray());
                if (msg.Contains(text)) return JObject.Parse(msg);
            }
        }

        [Fact] // J35
        public void ClearATable()
        {
            uint zone = Zone("torders clear");
            uint table = Table(zone, "C1");
            uint order = (uint)Place(f, new JObject { ["OrderType"] = 1, ["TableId"] = table, ["Zone"] = zone })["Order"]["Id"];
            Assert.Equal("1", (string)Call(Put, "/v1/table/cleartable/" + table, new JArray(order)));
            Assert.Null(Db("SELECT table_id FROM order_lists WHERE id=@p0", order));
            Assert.Null(Db("SELECT zone FROM order_lists WHERE id=@p0", order));
            Assert.Equal(0, Convert.ToInt32(Db("SELECT status FROM zone_tables WHERE id=@p0", table)));
        }

        [Fact] // J36
        public void MakeTableQrCodes()
        {
            uint zone = Zone("torders qr");
            uint table = Table(zone, "Q1");
            string file = Path.Combine(AppContext.BaseDirectory, "QRCODE", table + "Q1.jpg");
            if (File.Exists(file)) File.Delete(file);
            Assert.Contains(Call(Get, "/v1/table/tableqrcode"), t => (uint)t["Id"] == table);
            byte[] jpg = File.ReadAllBytes(file);
            Assert.True(jpg.Length > 1000 && jpg[0] == 0xFF && jpg[1] == 0xD8, "not a JPEG");
        }
    }
}
