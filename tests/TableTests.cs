/*
 * Tests the table routes: creating, renaming and deleting zones and tables, listing the floor plan
 * with open orders, merging and unmerging tables with a WebSocket notice, clearing a table, and
 * writing table QR code images. Zone and Table create rows through the routes and return their
 * ids, and orders are placed through OrderTests.Place. Results are checked both through route
 * responses and directly in the database with Scalar and Exec.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;
using static Tests.OrderTests;
using static Tests.ServerFixture;

namespace Tests
{
    [Collection("server")]
    public class TableTests
    {
        private readonly ServerFixture f;
        public TableTests(ServerFixture fixture) => f = fixture;

        /// <summary>
        /// Short aliases so the route calls read compactly.
        /// </summary>
        private static readonly HttpMethod Get = HttpMethod.Get, Post = HttpMethod.Post, Put = HttpMethod.Put, Delete = HttpMethod.Delete;

        /// <summary>
        /// Creating a zone returns an object whose Id the tests use.
        /// </summary>
        private uint Zone(string name) => (uint)f.Json(Post, "/v1/table/zone", new JObject { ["Name"] = name, ["Status"] = 1 })["Id"];
        /// <summary>
        /// A PUT with id 0 in the path creates a table and returns its Id.
        /// </summary>
        private uint Table(uint zone, string name) => (uint)f.Json(Put, "/v1/table/zonetable/0", new JObject { ["Name"] = name, ["ZoneId"] = zone, ["Status"] = 1 })["Id"];

        [Fact] // J32
        public void ManageZonesAndTables()
        {
            uint zone = Zone("torders zone");
            uint table = Table(zone, "T1");
            f.Json(Put, "/v1/table/zone/" + zone, new JObject { ["Id"] = zone, ["Name"] = "torders zone 2", ["Status"] = 1 });
            // Updating a table posts its Id in the body, and the route returns 1 for the updated
            // row.
            Assert.Equal(1, (int)f.Json(Post, "/v1/table/zonetable", new JObject { ["Id"] = table, ["Name"] = "T2", ["ZoneId"] = zone, ["Seats"] = 4, ["Status"] = 1 }));
            Assert.Equal("torders zone 2", Scalar("SELECT name FROM zones WHERE id=@p0", zone));
            Assert.Equal(4, Convert.ToInt32(Scalar("SELECT seats FROM zone_tables WHERE id=@p0 AND name='T2'", table)));
            // The zone list nests each zone's tables under ZoneTableLists, and the renamed table
            // must be the only one.
            Assert.Equal("T2", (string)f.Json(Get, "/v1/table/zone").Single(z => (uint)z["Id"] == zone)["ZoneTableLists"].Single()["Name"]);
            // Fetching one zone by id returns an array, hence Single.
            Assert.Equal("torders zone 2", (string)f.Json(Get, "/v1/table/zone/" + zone).Single()["Name"]);
            Assert.Equal("T2", (string)f.Json(Get, "/v1/table/zonetable/" + table)["Name"]);
            Assert.Contains(f.Json(Get, "/v1/table/zonetable"), t => (uint)t["Id"] == table);
            Assert.Equal(1, (int)f.Json(Delete, "/v1/table/zonetable/" + table));
            Assert.Equal(1, (int)f.Json(Delete, "/v1/table/zone/" + zone));
            // Both deletes must really remove the rows, not just return 1.
            Assert.Null(Scalar("SELECT id FROM zone_tables WHERE id=@p0", table));
            Assert.Null(Scalar("SELECT id FROM zones WHERE id=@p0", zone));

            // The floor-plan route writes zones too.
            uint other = (uint)f.Json(Post, "/v1/table/zonetableorderlist", new JObject { ["Name"] = "torders plan zone" })["Id"];
            f.Json(Put, "/v1/table/zonetableorderlist/" + other, new JObject { ["Id"] = other, ["Name"] = "torders plan zone 2" });
            Assert.Equal("torders plan zone 2", Scalar("SELECT name FROM zones WHERE id=@p0", other));
            Assert.Equal(1, (int)f.Json(Delete, "/v1/table/zonetableorderlist/" + other));
            Assert.Null(Scalar("SELECT id FROM zones WHERE id=@p0", other));
        }

        [Fact] // J33
        public void ShowTheFloorPlanWithOpenOrders()
        {
            uint zone = Zone("torders floor");
            uint table = Table(zone, "F1");
            uint open = (uint)Place(f, new JObject { ["OrderType"] = 1, ["TableId"] = table, ["Zone"] = zone })["Order"]["Id"];
            uint closed = (uint)Place(f, new JObject { ["OrderType"] = 1, ["TableId"] = table, ["Zone"] = zone })["Order"]["Id"];
            // Setting status to 1 directly closes the second order, so the plan must leave it out.
            Exec("UPDATE order_lists SET status=1 WHERE id=@p0", closed);

            var plan = f.Json(Get, "/v1/table/zonetableorderlist").Single(z => (uint)z["Id"] == zone);
            // Per zone and per table, the plan lists only the open order.
            Assert.Equal(new[] { open }, plan["ZoneTableLists"].Single()["OrderList"].Select(o => (uint)o["Id"]));
            Assert.Equal(new[] { open }, f.Json(Get, "/v1/table/zonetableorderlist/" + table).Single()["OrderList"].Select(o => (uint)o["Id"]));
        }

        [Fact] // J34, and the notice relayed to a WebSocket client
        public void MergeAndUnmergeTablesNotifiesClients()
        {
            uint zone = Zone("torders merge");
            uint t1 = Table(zone, "M1"), t2 = Table(zone, "M2");
            string key = Unique("torders");
            // Connects before merging so the notice cannot be missed.
            using var ws = ConnectWebSocket();

            // The merge returns the number of tables tagged with the key, here 2.
            Assert.Equal(2, (int)f.Json(Put, "/v1/table/zonetablemerge", new JObject { ["MergeKey"] = key, ["TableIds"] = new JArray(t1, t2) }));
            Assert.Equal(2L, Scalar("SELECT COUNT(*) FROM zone_tables WHERE merge_key=@p0", key));
            // Waits for a message containing the unique key, skipping other traffic on the socket.
            var notice = JObject.Parse(Receive(ws, m => m.Contains(key)));
            Assert.Equal(1, (int)notice["Code"]);
            // The notice lists the merged table ids in the order they were sent.
            Assert.Equal(new[] { t1, t2 }, notice["Data"]["Extra"]["TableIds"].Select(t => (uint)t));

            Assert.Equal(2, (int)f.Json(Delete, "/v1/table/zonetablemerge/" + key));
            // Unmerging clears the key to an empty string rather than NULL.
            Assert.Equal("", Scalar("SELECT merge_key FROM zone_tables WHERE id=@p0", t1));
            // The unmerge notice carries only the key as its Extra.
            Assert.Equal(key, (string)JObject.Parse(Receive(ws, m => m.Contains(key)))["Data"]["Extra"]);
        }

        [Fact] // J35
        public void ClearATable()
        {
            uint zone = Zone("torders clear");
            uint table = Table(zone, "C1");
            uint order = (uint)Place(f, new JObject { ["OrderType"] = 1, ["TableId"] = table, ["Zone"] = zone })["Order"]["Id"];
            // The body lists the order ids to detach, and the route answers with the string "1".
            Assert.Equal("1", (string)f.Json(Put, "/v1/table/cleartable/" + table, new JArray(order)));
            Assert.Null(Scalar("SELECT table_id FROM order_lists WHERE id=@p0", order));
            Assert.Null(Scalar("SELECT zone FROM order_lists WHERE id=@p0", order));
            // After clearing, the table status is 0.
            Assert.Equal(0, Convert.ToInt32(Scalar("SELECT status FROM zone_tables WHERE id=@p0", table)));
        }

        [Fact] // J36
        public void MakeTableQrCodes()
        {
            uint zone = Zone("torders qr");
            uint table = Table(zone, "Q1");
            // The image is named after the table id followed by its name, inside a QRCODE folder
            // under the test base directory.
            string file = Path.Combine(AppContext.BaseDirectory, "QRCODE", table + "Q1.jpg");
            // Deleting first ensures the file read below was written by this call.
            if (File.Exists(file)) File.Delete(file);
            Assert.Contains(f.Json(Get, "/v1/table/tableqrcode"), t => (uint)t["Id"] == table);
            byte[] jpg = File.ReadAllBytes(file);
            // A JPEG starts with the bytes 0xFF 0xD8, and the length check rejects an empty or
            // stub file.
            Assert.True(jpg.Length > 1000 && jpg[0] == 0xFF && jpg[1] == 0xD8, "not a JPEG");
        }
    }
}
