/*
 * Each public call builds one event and posts it through Send, which waits for the reply and wraps
 * the event with machine, merchant, store and UTC time. The cloud settings are read once at
 * construction and supply both the ids in the body and the headers. Dispose sends the final stop
 * event and then shuts Send off.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Net.Http;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using ralnoTia.Common;
using ralnoTia.Entity.Sync;
using ralnoTia.Entity.SystemSetting;
using uServe.Utils;

namespace ralnoTia.Service
{
    /// <summary>
    /// Health metrics of the master station, posted as JSON events to
    /// {cloud_base_url}/System/Metrics with the cloud sync headers. A failed post is only logged.
    /// </summary>
    public class MetricsCollector : IDisposable
    {
        /// <summary>
        /// Send waits on the response, so a slow endpoint can hold the calling thread for up to
        /// these 15 seconds.
        /// </summary>
        private readonly HttpClient _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        private readonly SystemCloudSettings _cloudSettings;
        private readonly string _url;
        private bool _disposed;

        public MetricsCollector()
        {
            _cloudSettings = MySqlORM.DB.Select<SystemCloudSettings>().First();
            // TrimEnd keeps the slash from doubling: a base ending in "/" still gives
            // ".../System/Metrics".
            _url = ConfigurationManager.AppSettings["cloud_base_url"]?.TrimEnd('/') + "/System/Metrics";
        }

        public void ReportApplicationStart()
        {
            var process = Process.GetCurrentProcess();
            Send("application_start", new
            {
                version = Assembly.GetEntryAssembly()?.GetName().Version?.ToString(),
                os = Environment.OSVersion.ToString(),
                runtime = Environment.Version.ToString(),
                processId = process.Id,
                startedAt = process.StartTime
            });
        }

        public void CheckSystemStatus()
        {
            var process = Process.GetCurrentProcess();
            Send("system_status", new
            {
                uptimeSeconds = (long)(DateTime.Now - process.StartTime).TotalSeconds,
                workingSetBytes = process.WorkingSet64,
                managedMemoryBytes = GC.GetTotalMemory(false),
                cpuSeconds = process.TotalProcessorTime.TotalSeconds,
                threads = process.Threads.Count,
                processorCount = Environment.ProcessorCount
            });
        }

        /// <summary>
        /// Times a query against the database and reports it with the sync queue depth; a failing
        /// database is reported as status "down" with the error.
        /// </summary>
        public void CheckDatabaseStatus()
        {
            var watch = Stopwatch.StartNew();
            try
            {
                // The count itself is discarded; it only proves that the database answers.
                MySqlORM.DB.Select<SystemCloudSettings>().Count();
                // Latency is taken before the two sync counts, so it measures this one query; if a
                // count throws, the catch reports "down".
                var latency = watch.ElapsedMilliseconds;
                Send("database_status", new
                {
                    status = "up",
                    latencyMs = latency,
                    pendingSyncs = MySqlORM.DB.Select<SyncRecord>().Where(s => s.Status == SyncStatus.Pending).Count(),
                    failedSyncs = MySqlORM.DB.Select<SyncRecord>().Where(s => s.Status == SyncStatus.Failed).Count()
                });
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                Send("database_status", new { status = "down", latencyMs = watch.ElapsedMilliseconds, error = ex.Message });
            }
        }

        /// <summary>
        /// Reports the stop once; later calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            // Send runs before _disposed is set because it returns at once on a disposed
            // collector.
            Send("application_stop", null);
            _disposed = true;
            _httpClient.Dispose();
        }

        private void Send(string eventName, object data)
        {
            if (_disposed) return;
            try
            {
                // @event escapes the keyword so the JSON field is named event; for the stop event
                // data is serialised as null.
                var body = JsonConvert.SerializeObject(new
                {
                    @event = eventName,
                    machine = Environment.MachineName,
                    merchantId = _cloudSettings?.MerchantId,
                    storeId = _cloudSettings?.StoreId,
                    timestamp = DateTime.UtcNow,
                    data
                });
                var request = new HttpRequestMessage(HttpMethod.Post, _url)
                {
                    Content = new StringContent(body, Encoding.UTF8, "application/json")
                };
                // Headers go on each request, not on the shared client.
                request.Headers.Add("Authorization", "Bearer " + _cloudSettings?.AccessToken);
                request.Headers.Add("merchant-id", _cloudSettings?.MerchantId);
                request.Headers.Add("store-id", _cloudSettings?.StoreId);
                using (var response = _httpClient.SendAsync(request).GetAwaiter().GetResult())
                {
                    // A rejected post is logged with its status code and not retried.
                    if (!response.IsSuccessStatusCode)
                        Logger.Info($"[METRICS] {eventName} rejected: {(int)response.StatusCode}");
                }
            }
            catch (Exception ex)
            {
                // Timeouts and network errors end here too; nothing is rethrown to the caller.
                Logger.Info($"[METRICS] {eventName} not sent: {ex.Message}");
            }
        }
    }
}
