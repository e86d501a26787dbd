using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using ralnoTia;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Sync;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Sync.Services;
using Xunit;

namespace Tests
{
    /// <summary>The cloud sync switch and the sync queue it feeds (job J30).</summary>
    [Collection("server")]
    public class CloudSyncTests
    {
        private const string Mode = "/v1/systemsetting/cloudsyncmode";
        private readonly ServerFixture f;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
        public CloudSyncTests(ServerFixture fixture) => f = fixture;

        private static SyncRecord Record(string type, uint id) =>
            MySqlORM.DB.Select<SyncRecord>().Where(r => r.EntityType == type && r.EntityId == id.ToString()).OrderByDescending(r => r.CreatedAt).First();

        [Fact] // J30
        public void CloudSyncPushesApiChangesAndRetriesAFailedOne()
        {
            var saved = MySqlORM.DB.Select<SystemCloudSettings>().First();
            bool hadLocalOrderSync = MainWindow.SyncLocalOrderscheduler != null;
            try
            {
                // GET reports the machine code of the licence file, which a run behind the licence check has not got.
                Assert.Equal(HttpStatusCode.BadRequest, f.Send(HttpMethod.Get, Mode).StatusCode);

                // A platform saved while sync is off goes up with the initial push at switch-on; that push fails.
                uint platform = (uint)f.Json(HttpMethod.Post, "/v1/common/platform", new { Name = "Cloud " + tag })["Id"];
                Assert.Null(Record("PlatformLists", platform));
                ConfigSyncService.ResetAllSyncStatus(); // the initial push runs once per type and process
                int unsynced = MySqlORM.DB.Select<PlatformLists>().ToList().Count(p => string.IsNullOrEmpty(p.CloudId) || p.SyncStatus != SyncStatus.Completed);
                f.Outside.FailNext(unsynced, "/System/PlatformList");

                var on = f.Json(HttpMethod.Post, Mode, new { cloudSyncEnabled = true, merchantId = "m" + tag, storeId = "s" + tag, jwtToken = "a" + tag, token = "j" + tag, connectedComponents = new[] { "giftcard" } });
                Assert.True((bool)on["cloudSyncEnabled"]);
                Assert.True((bool)f.Json(HttpMethod.Get, Mode + "/component/giftcard")["isEnabled"]);
                Assert.False((bool)f.Json(HttpMethod.Get, Mode + "/component/loyalty")["isEnabled"]);
                var failed = Record("PlatformLists", platform);
                Assert.Equal((SyncStatus.Pending, 1), (failed.Status, failed.AttemptCount));
                Assert.NotNull(failed.ErrorMessage);

                // A change made through the API while sync is on is queued, then pushed by the sync scheduler.
                uint note = (uint)f.Json(HttpMethod.Post, "/v1/systemsetting/voidnotes", new { Note = "Cloud " + tag })["Id"];
                Assert.Equal(SyncStatus.Pending, Record("SystemVoidNotes", note).Status);

                ServerFixture.Until(() => Record("SystemVoidNotes", note).Status == SyncStatus.Completed && Record("PlatformLists", platform).Status == SyncStatus.Completed, 75000);

                Assert.Equal(SyncStatus.Completed, Record("SystemVoidNotes", note).Status);
                var sent = f.Outside.Requests.Single(r => r.Method == "POST" && r.Path == "/cloud/System/SystemEntity"
                    && JObject.Parse(r.Body)["entityType"]?.ToString() == "SystemVoidNotes" && (uint)JObject.Parse(r.Body)["localEntityId"] == note);
                Assert.Equal(("Bearer a" + tag, "m" + tag), (sent.Headers["Authorization"], sent.Headers["Merchant-Id"]));
                string cloudId = MySqlORM.DB.Select<SystemVoidNotes>().Where(v => v.Id == note).First().CloudId;
                Assert.Contains(f.Outside.Kept("system/systementity"), k => k["id"].ToString() == cloudId && (uint)k["localEntityId"] == note);

                // The failed push was retried: the record is done and the platform has its cloud id.
                var retried = Record("PlatformLists", platform);
                Assert.Equal((SyncStatus.Completed, 1), (retried.Status, retried.AttemptCount));
                Assert.Equal(2, f.Outside.Requests.Count(r => r.Method == "POST" && r.Path == "/cloud/System/PlatformList" && r.Body.Contains("Cloud " + tag)));
                string platformCloudId = MySqlORM.DB.Select<PlatformLists>().Where(p => p.Id == platform).First().CloudId;
                Assert.Contains(f.Outside.Kept("system/platformlist"), k => k["id"].ToString() == platformCloudId && (string)k["name"] == "Cloud " + tag);
            }
            finally
            {
                f.Send(HttpMethod.Post, Mode, new { cloudSyncEnabled = false });
                MySqlORM.DB.Update<SystemCloudSettings>().SetSource(saved).ExecuteAffrows();
                if (!hadLocalOrderSync)
                {
                    MainWindow.SyncLocalOrderscheduler?.Dispose();
                    MainWindow.SyncLocalOrderscheduler = null;
                }
            }
            Assert.False((bool)f.Json(HttpMethod.Get, Mode + "/component/giftcard")["isEnabled"]);
        }
    }
}
