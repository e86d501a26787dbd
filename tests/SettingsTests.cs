/*
 * Settings routes are checked from up to three sides: the HTTP answer, the table read through
 * MySqlORM.DB, and the in-memory lists of SettingListCache. A write therefore has to reach the
 * database and the cache before its response returns. Most tests build their own rows, tagged with
 * a per-test string, and delete them at the end. The ticket test is different: it edits an
 * existing row and restores it in a finally block, then reloads the setting cache. The
 * replace-style link routes are checked for which rows they keep, add and drop.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Setting;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.GlobalCache;
using Xunit;

namespace Tests
{
    /// <summary>Store, device and system settings (jobs J16-J29, J31): each writes through its route and reads the row back.</summary>
    [Collection("server")]
    public class SettingsTests
    {
        /// <summary>
        /// The shared collection fixture provides Json, which fails the test on any non-2xx answer.
        /// </summary>
        private readonly ServerFixture f;
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test gets its own
        /// eight-character tag for names, slugs and MIDs.
        /// </summary>
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
        public SettingsTests(ServerFixture fixture) => f = fixture;

        [Fact] // J16
        public void ManageStationsAndStationOptions()
        {
            var station = f.Json(HttpMethod.Post, "/v1/setting/station", new { Name = "S" + tag, CashDrawer = 2, ReceiptPrinter = 7, IsMaster = 0 });
            uint id = (uint)station["Id"];
            Assert.True(id > 0);
            // The cache is checked right after the answer, so the POST itself must add the station
            // to SettingStationLists.
            Assert.Contains(SettingListCache.SettingStationLists, s => s.Id == id && s.Name == "S" + tag);

            f.Json(HttpMethod.Put, $"/v1/setting/station/{id}", new { Id = id, Name = "S2" + tag, CashDrawer = 2, ReceiptPrinter = 8, IsMaster = 0 });
            // ReceiptPrinter changed from 7 to 8 by the PUT.
            Assert.Equal(8u, (uint)f.Json(HttpMethod.Get, $"/v1/setting/station/{id}")["ReceiptPrinter"]);
            Assert.Contains(f.Json(HttpMethod.Get, "/v1/setting/station"), s => (uint)s["Id"] == id && (string)s["Name"] == "S2" + tag);

            // Two options are posted for the station, with Sort 3 and 4, and the answer must list
            // both.
            var options = f.Json(HttpMethod.Post, "/v1/setting/stationoption", new { Id = id, OptionList = new[] { new { StationId = id, Sort = 3 }, new { StationId = id, Sort = 4 } } });
            Assert.Equal(2, options.Count());
            var listed = f.Json(HttpMethod.Get, $"/v1/setting/stationoption/{id}");
            // Sorting the Sort values makes the check independent of the order of the GET answer.
            Assert.Equal(new[] { 3, 4 }, listed.Select(o => (int)o["Sort"]).OrderBy(s => s));
            // Whichever option comes first in the answer is deleted, which leaves exactly one.
            uint optionId = (uint)listed[0]["Id"];
            f.Json(HttpMethod.Delete, $"/v1/setting/stationoption/{optionId}");
            Assert.Single(f.Json(HttpMethod.Get, $"/v1/setting/stationoption/{id}"));

            // The DELETE answer is a bare number of deleted rows, 1 here.
            Assert.Equal(1, (int)f.Json(HttpMethod.Delete, $"/v1/setting/station/{id}"));
            // First gives null when no row matches, so this proves the row is gone from the table.
            Assert.Null(MySqlORM.DB.Select<SettingStationLists>().Where(s => s.Id == id).First());
            Assert.DoesNotContain(SettingListCache.SettingStationLists, s => s.Id == id);
        }

        [Fact] // J17
        public void RegisterCardTerminals()
        {
            int id = (int)f.Json(HttpMethod.Post, "/v1/setting/terminal", new { Name = "T" + tag, CommunicationType = "TCP", Ip = "127.0.0.5", Port = "10009", TimeOut = "60", Manufacturer = "PAX", Model = "A920", MID = "M" + tag, IsScreenPinpad = 1 })["Id"];
            var row = MySqlORM.DB.Select<SettingTerminalLists>().Where(t => t.Id == id).First();
            // The row is read back through the ORM; IsScreenPinpad is stored as a nullable sbyte
            // with the value 1.
            Assert.Equal(("127.0.0.5", "PAX", "M" + tag, (sbyte?)1), (row.Ip, row.Manufacturer, row.MID, row.IsScreenPinpad));

            // The PUT sends a reduced field set and changes only the IP.
            f.Json(HttpMethod.Put, $"/v1/setting/terminal/{id}", new { Id = id, Name = "T" + tag, CommunicationType = "TCP", Ip = "127.0.0.6", Port = "10009" });
            Assert.Equal("127.0.0.6", (string)f.Json(HttpMethod.Get, $"/v1/setting/terminal/{id}")["Ip"]);
            // The cache must hold the new IP after the PUT.
            Assert.Contains(SettingListCache.SettingTerminalLists, t => t.Id == id && t.Ip == "127.0.0.6");

            f.Json(HttpMethod.Delete, $"/v1/setting/terminal/{id}");
            Assert.False(MySqlORM.DB.Select<SettingTerminalLists>().Where(t => t.Id == id).Any());
        }

        [Fact] // J18
        public void ManagePrintTemplates()
        {
            // The template is created with 2 copies and raised to 3 below.
            uint id = (uint)f.Json(HttpMethod.Post, "/v1/setting/printertemplate", new { Title = "P" + tag, Copies = 2, Separate = 1 })["Id"];
            f.Json(HttpMethod.Put, $"/v1/setting/printertemplate/{id}", new { Id = id, Title = "P" + tag, Copies = 3, Separate = 1 });
            Assert.Equal(3, (int)f.Json(HttpMethod.Get, $"/v1/setting/printertemplate/{id}")["Copies"]);

            var formats = f.Json(HttpMethod.Post, "/v1/setting/printertemplateformat", new
            {
                Id = id,
                FormatList = new[] { new { ParentId = id, Type = "title", Fontsize = 2, Width = 1f }, new { ParentId = id, Type = "items", Fontsize = 1, Width = 1f } },
            });
            // The id of the first format in the answer is kept for the replace below.
            uint keep = (uint)formats[0]["Id"];
            Assert.Equal(2, MySqlORM.DB.Select<SettingPrinterFormats>().Where(p => p.ParentId == id).Count());

            // POST replaces the template's formats: the one left out is deleted.
            f.Json(HttpMethod.Post, "/v1/setting/printertemplateformat", new { Id = id, FormatList = new[] { new { Id = keep, ParentId = id, Type = "title", Fontsize = 3, Width = 1f } } });
            // After the replace only the kept format is left, with Fontsize now 3. Single fails if
            // zero or several rows remain.
            var left = MySqlORM.DB.Select<SettingPrinterFormats>().Where(p => p.ParentId == id).ToList();
            Assert.Equal((keep, 3), (left.Single().Id, left.Single().Fontsize));
            // The cache must hold the updated format as well.
            Assert.Contains(SettingListCache.SettingPrinterFormats, p => p.Id == keep && p.Fontsize == 3);

            // Deleting the template deletes its formats with it.
            Assert.Equal(1, (int)f.Json(HttpMethod.Delete, $"/v1/setting/printertemplate/{id}"));
            Assert.False(MySqlORM.DB.Select<SettingPrinterFormats>().Where(p => p.ParentId == id).Any());
            Assert.False(MySqlORM.DB.Select<SettingPrinterTemplates>().Where(p => p.Id == id).Any());
        }

        [Fact] // J19
        public void ManageFeesAndTipPresets()
        {
            // The four fee and tip routes share one flow. Each pair holds the route's last path
            // segment and a check of whether that route's cache list holds a given id.
            var routes = new (string, Func<uint, bool>)[]
            {
                ("gratuity", id => SettingListCache.SettingGratuityFee.Any(r => r.Id == id)),
                ("servicefee", id => SettingListCache.SettingServiceFee.Any(r => r.Id == id)),
                ("tips", id => SettingListCache.SettingTipsLists.Any(r => r.Id == id)),
                ("tipsextra", id => SettingListCache.SettingTipsExtraLists.Any(r => r.Id == id)),
            };
            foreach (var (route, cached) in routes)
            {
                string path = "/v1/setting/" + route;
                // Only Sort is sent, so every route must accept a row with all other fields
                // defaulted.
                uint id = (uint)f.Json(HttpMethod.Post, path, new { Sort = 5 })["Id"];
                // The route name is the assertion message, which shows which of the four routes
                // failed.
                Assert.True(cached(id), route);
                var one = f.Json(HttpMethod.Get, $"{path}/{id}");
                // GET by id may answer with one object or with an array. Both shapes are accepted,
                // and Single requires the array to hold exactly one row.
                Assert.Equal(id, (uint)(one is JArray a ? a.Single() : one)["Id"]);
                f.Json(HttpMethod.Put, $"{path}/{id}", new { Id = id, Sort = 6 });
                Assert.Contains(f.Json(HttpMethod.Get, path), r => (uint)r["Id"] == id);
                // After the delete, neither the list route nor the cache may hold the id.
                Assert.Equal(1, (int)f.Json(HttpMethod.Delete, $"{path}/{id}"));
                Assert.DoesNotContain(f.Json(HttpMethod.Get, path), r => (uint)r["Id"] == id);
                Assert.False(cached(id), route);
            }
        }

        [Fact] // J20
        public void ManageCustomerDisplayImages()
        {
            uint id = (uint)f.Json(HttpMethod.Post, "/v1/setting/screenimage", new { Sort = 41 })["Id"];
            f.Json(HttpMethod.Put, $"/v1/setting/screenimage/{id}", new { Id = id, Sort = 42 });
            // The Sort changed from 41 to 42 is read back from the table.
            Assert.Equal(42, MySqlORM.DB.Select<SettingScreenImages>().Where(s => s.Id == id).First().Sort);
            Assert.Contains(f.Json(HttpMethod.Get, "/v1/setting/screenimage"), s => (uint)s["Id"] == id);
            f.Json(HttpMethod.Delete, $"/v1/setting/screenimage/{id}");
            Assert.False(MySqlORM.DB.Select<SettingScreenImages>().Where(s => s.Id == id).Any());
        }

        [Fact] // J21
        public void SetTicketNumberingAndBatchTime()
        {
            // The newest ticket row by Id is saved whole, because this test changes an existing
            // row instead of creating its own.
            var before = MySqlORM.DB.Select<SettingTickets>().OrderByDescending(t => t.Id).First();
            try
            {
                // The GET answer must be that same newest row.
                var got = (JObject)f.Json(HttpMethod.Get, "/v1/setting/ticketreset");
                Assert.Equal(before.Id, (uint)got["Id"]);
                var reset = new DateTime(2031, 5, 6, 3, 0, 0);
                // Fields are set on the received object, so the PUT sends every other field back
                // unchanged. CurrentNumber is sent as 777 to show it is ignored.
                got["InitNumber"] = 50; got["RollOver"] = 500; got["CurrentNumber"] = 777;
                got["ResetTime"] = reset; got["BatchTime"] = new DateTime(2031, 5, 6, 2, 30, 0);
                f.Json(HttpMethod.Put, "/v1/setting/ticketreset", got);

                var row = MySqlORM.DB.Select<SettingTickets>().Where(t => t.Id == before.Id).First();
                // The reset moves to the day after the time sent; the running counter is left alone.
                Assert.Equal((50u, 500, reset.AddDays(1), new DateTime(2031, 5, 6, 2, 30, 0), before.CurrentNumber),
                    (row.InitNumber, row.RollOver, row.ResetTime, row.BatchTime, row.CurrentNumber));
                // The cached ticket settings must already show InitNumber 50.
                Assert.Equal(50u, SettingListCache.SettingTickets.Single(t => t.Id == before.Id).InitNumber);
            }
            finally
            {
                // The saved row is written back whether or not an assertion failed, and the cache
                // is reloaded, so later tests see the original numbering.
                MySqlORM.DB.Update<SettingTickets>().SetSource(before).ExecuteAffrows();
                InitCacheList.InitSetting();
            }
        }

        [Fact] // J22
        public void ShowStoreIdentity()
        {
            var store = f.Json(HttpMethod.Get, "/v1/setting/store").Select(s => (string)s).ToArray();
            // The store route answers with a seven-value array, compared in order after each value
            // is converted to a string.
            Assert.Equal(new[] { "Demo", "1 Main St", "-", "5550100", "0", "0", "1" }, store);
        }

        [Fact] // J23
        public void ManageOrderTypesAndTheirMenuCategories()
        {
            uint id = (uint)f.Json(HttpMethod.Post, "/v1/systemsetting/ordertypelist", new { Title = "O" + tag, Slug = "o_" + tag, Type = 1, Status = 1 })["Id"];
            f.Json(HttpMethod.Put, $"/v1/systemsetting/ordertypelist/{id}", new { Id = id, Title = "O2" + tag, Slug = "o_" + tag, Type = 1, Status = 1 });
            Assert.Equal("O2" + tag, (string)f.Json(HttpMethod.Get, $"/v1/systemsetting/ordertypelist/{id}")["Title"]);

            // The links route takes an order type and the full set of its menu categories.
            string links = "/v1/systemsetting/ordertypetomenucategory";
            f.Json(HttpMethod.Post, links, new { OrderTypeId = id, Category = new[] { new { OrderTypeId = id, CategoryId = 901 }, new { OrderTypeId = id, CategoryId = 902 } } });
            var first = f.Json(HttpMethod.Get, $"{links}/{id}");
            // The first post creates links to categories 901 and 902.
            Assert.Equal(new uint[] { 901, 902 }, first.Select(l => (uint)l["CategoryId"]).OrderBy(c => c));

            // POST replaces the type's links: 902 kept (by id), 903 added, 901 dropped.
            uint keep = first.Select(l => (uint)l["Id"]).Single(i => first.Any(l => (uint)l["Id"] == i && (uint)l["CategoryId"] == 902));
            f.Json(HttpMethod.Post, links, new { OrderTypeId = id, Category = new object[] { new { Id = keep, OrderTypeId = id, CategoryId = 902 }, new { OrderTypeId = id, CategoryId = 903 } } });
            // The table must now hold links to 902 and 903 only.
            Assert.Equal(new uint[] { 902, 903 }, MySqlORM.DB.Select<SystemOrderTypeToMenuCategory>().Where(l => l.OrderTypeId == id).ToList().Select(l => l.CategoryId).OrderBy(c => c));

            f.Json(HttpMethod.Delete, $"{links}/{keep}");
            f.Json(HttpMethod.Delete, $"/v1/systemsetting/ordertypelist/{id}");
            Assert.False(MySqlORM.DB.Select<SystemOrderType>().Where(o => o.Id == id).Any());
            // The link to 903 survives the deletion of its order type, so this delete does not
            // cascade to the links.
            Assert.Equal(new uint[] { 903 }, MySqlORM.DB.Select<SystemOrderTypeToMenuCategory>().Where(l => l.OrderTypeId == id).ToList().Select(l => l.CategoryId));
            // With cloud sync off nothing is queued.
            Assert.False(MySqlORM.DB.Select<ralnoTia.Entity.Sync.SyncRecord>().Where(r => r.EntityType == "SystemOrderType" && r.EntityId == id.ToString()).Any());
        }

        [Fact] // J24
        public void ManageDashboardTiles()
        {
            // The dashboard POST takes an array of tiles and answers with an array; the first
            // element's Id is used.
            uint id = (uint)f.Json(HttpMethod.Post, "/v1/systemsetting/dashboard", new[] { new { SlugKey = "d" + tag, Url = "/orders", Status = 1, Sort = 3 } })[0]["Id"];
            f.Json(HttpMethod.Put, $"/v1/systemsetting/dashboard/{id}", new { Id = id, SlugKey = "d" + tag, Url = "/reports", Status = 1 });
            // The Url change is read back through GET by id.
            Assert.Equal("/reports", (string)f.Json(HttpMethod.Get, $"/v1/systemsetting/dashboard/{id}")["Url"]);
            f.Json(HttpMethod.Delete, $"/v1/systemsetting/dashboard/{id}");
            Assert.False(MySqlORM.DB.Select<SystemDashboardLists>().Where(d => d.Id == id).Any());
        }

        [Fact] // J25
        public void ManagePermissionsAndUserGrants()
        {
            uint pid = (uint)f.Json(HttpMethod.Post, "/v1/systemsetting/permissions", new { Name = "P" + tag, Slug = "p." + tag, HttpMethod = "GET", HttpPath = "/v1/reports/*" })["Id"];
            // The PUT sends only Id, Name and Slug.
            f.Json(HttpMethod.Put, $"/v1/systemsetting/permissions/{pid}", new { Id = pid, Name = "P2" + tag, Slug = "p." + tag });
            Assert.Equal("P2" + tag, (string)f.Json(HttpMethod.Get, $"/v1/systemsetting/permissions/{pid}")["Name"]);

            // Random.Next with an exclusive upper bound gives a user id from 100000 to 899999, so
            // the list below is unlikely to hold grants from other tests.
            int user = new Random().Next(100000, 900000);
            f.Json(HttpMethod.Post, "/v1/systemsetting/userpermissions", new { UserId = user, PermissionId = pid });
            // Permission pid + 1 is not created by this test, but the grant is posted and listed
            // anyway.
            f.Json(HttpMethod.Post, "/v1/systemsetting/userpermissions", new { UserId = user, PermissionId = pid + 1 });
            // Every grant of the user is listed.
            Assert.Equal(new[] { (int)pid, (int)pid + 1 }, f.Json(HttpMethod.Get, $"/v1/systemsetting/userpermissions/{user}").Select(g => (int)g["PermissionId"]).OrderBy(p => p));

            // Revoking a grant removes that row only.
            Assert.Equal(1, (int)f.Json(HttpMethod.Delete, $"/v1/systemsetting/userpermissions/{user}/{pid}"));
            // Exactly one grant must remain for the user, the one for pid + 1.
            Assert.Equal((int)pid + 1, MySqlORM.DB.Select<SystemUserPermissions>().Where(g => g.UserId == user).ToList().Single().PermissionId);

            f.Json(HttpMethod.Delete, $"/v1/systemsetting/permissions/{pid}");
            Assert.False(MySqlORM.DB.Select<SystemPermissions>().Where(p => p.Id == pid).Any());
        }

        [Fact] // J26
        public void ManageVoidReasons()
        {
            uint id = (uint)f.Json(HttpMethod.Post, "/v1/systemsetting/voidnotes", new { Note = "Wrong item " + tag })["Id"];
            f.Json(HttpMethod.Put, $"/v1/systemsetting/voidnotes/{id}", new { Id = id, Note = "Cold " + tag });
            Assert.Equal("Cold " + tag, MySqlORM.DB.Select<SystemVoidNotes>().Where(v => v.Id == id).First().Note);
            Assert.Contains(f.Json(HttpMethod.Get, "/v1/systemsetting/voidnotes"), v => (string)v["Note"] == "Cold " + tag);
            f.Json(HttpMethod.Delete, $"/v1/systemsetting/voidnotes/{id}");
            // After the delete, GET by id must answer with the JSON literal null. An empty body
            // would make Json return a C# null, and reading Type would then throw.
            Assert.Equal(JTokenType.Null, f.Json(HttpMethod.Get, $"/v1/systemsetting/voidnotes/{id}").Type);
        }

        [Fact] // J27
        public void ManageCustomActionButtons()
        {
            // The operation POST takes an array and answers with an array of created rows.
            uint id = (uint)f.Json(HttpMethod.Post, "/v1/systemsetting/buttoncustomoperation", new[] { new { SlugKey = "b" + tag, Url = "/open-drawer", Status = 1 } })[0]["Id"];
            // The action route edits the same table, without the sync queue.
            Assert.Equal("/open-drawer", (string)f.Json(HttpMethod.Get, $"/v1/systemsetting/buttoncustomaction/{id}")["Url"]);
            // The row is edited through the action route and read back through the operation
            // route.
            f.Json(HttpMethod.Put, $"/v1/systemsetting/buttoncustomaction/{id}", new { Id = id, SlugKey = "b" + tag, Url = "/no-sale", Status = 1 });
            Assert.Equal("/no-sale", (string)f.Json(HttpMethod.Get, $"/v1/systemsetting/buttoncustomoperation/{id}")["Url"]);
            // A second row is created through the action route, with Status 0.
            uint second = (uint)f.Json(HttpMethod.Post, "/v1/systemsetting/buttoncustomaction", new[] { new { SlugKey = "c" + tag, Url = "/x", Status = 0 } })[0]["Id"];

            f.Json(HttpMethod.Delete, $"/v1/systemsetting/buttoncustomoperation/{id}");
            f.Json(HttpMethod.Delete, $"/v1/systemsetting/buttoncustomaction/{second}");
            // Each row was deleted through a different route, and the table must hold neither.
            Assert.False(MySqlORM.DB.Select<SystemButtonCustomOperationLists>().Where(b => b.Id == id || b.Id == second).Any());
        }

        [Fact] // J28
        public void ConfigureThirdPartyPaymentProviders()
        {
            // Parameters is a JSON object serialized to a string and sent inside the JSON body.
            string parameters = new JObject { ["merchantNo"] = "m" + tag, ["storeNo"] = "s1" }.ToString();
            uint id = (uint)f.Json(HttpMethod.Post, "/v1/systemsetting/thirdpartypayments", new { Title = "QR " + tag, Api = "yuansfer", Key = "k" + tag, Parameters = parameters, Status = 1 })["Id"];
            // GET returns Parameters as a string, which is parsed again to read merchantNo.
            Assert.Equal("m" + tag, (string)JObject.Parse((string)f.Json(HttpMethod.Get, $"/v1/systemsetting/thirdpartypayments/{id}")["Parameters"])["merchantNo"]);
            f.Json(HttpMethod.Put, $"/v1/systemsetting/thirdpartypayments/{id}", new { Id = id, Title = "QR " + tag, Api = "yuansfer", Key = "k" + tag, Parameters = parameters, Status = 0 });
            // Status changed from 1 to 0 is stored as a nullable sbyte.
            Assert.Equal((sbyte?)0, MySqlORM.DB.Select<SystemThirdPartyPayments>().Where(p => p.Id == id).First().Status);
            f.Json(HttpMethod.Delete, $"/v1/systemsetting/thirdpartypayments/{id}");
            Assert.False(MySqlORM.DB.Select<SystemThirdPartyPayments>().Where(p => p.Id == id).Any());
        }

        [Fact] // J29
        public void ManageDeliveryPlatforms()
        {
            uint id = (uint)f.Json(HttpMethod.Post, "/v1/common/platform", new { Name = "Courier " + tag, DutyFree = 1, Notes = "n" })["Id"];
            f.Json(HttpMethod.Put, $"/v1/common/platform/{id}", new { Id = id, Name = "Courier2 " + tag, DutyFree = 0 });
            Assert.Equal("Courier2 " + tag, (string)f.Json(HttpMethod.Get, $"/v1/common/platform/{id}")["Name"]);
            Assert.Contains(f.Json(HttpMethod.Get, "/v1/common/platform"), p => (uint)p["Id"] == id);
            f.Json(HttpMethod.Delete, $"/v1/common/platform/{id}");
            Assert.False(MySqlORM.DB.Select<PlatformLists>().Where(p => p.Id == id).Any());
        }

        [Fact] // J31
        public void UploadImagesAndListIcons()
        {
            // The bytes are a short GIF header text plus the tag, not a full image; the file must
            // be stored exactly as sent.
            byte[] image = Encoding.ASCII.GetBytes("GIF89a-" + tag);
            // The multipart content is passed as HttpContent, so Send posts it as it is rather
            // than serializing it to JSON.
            var form = new MultipartFormDataContent { { new ByteArrayContent(image), "file", "logo.gif" } };
            // FilePath is relative to the www folder under the test's base directory.
            string saved = (string)f.Json(HttpMethod.Post, "/v1/common/uploadfiles", form)["FilePath"];
            string www = Path.Combine(AppContext.BaseDirectory, "www");
            // The saved path sits under an uploads folder named for the current date in yyyyMMdd
            // form and keeps the .gif extension.
            Assert.StartsWith("uploads/" + DateTime.Now.ToString("yyyyMMdd") + "/", saved);
            Assert.EndsWith(".gif", saved);
            Assert.Equal(image, File.ReadAllBytes(Path.Combine(www, saved)));

            string icons = Path.Combine(www, "assets", "images", "icons");
            // The icons folder is created if missing, and a file named after the tag is written
            // into it.
            Directory.CreateDirectory(icons);
            File.WriteAllBytes(Path.Combine(icons, tag + ".png"), image);
            // The icon list must include a path ending in the tag's file name.
            Assert.Contains(f.Json(HttpMethod.Post, "/v1/common/iconlist"), p => ((string)p).EndsWith("/" + tag + ".png"));
        }
    }
}
