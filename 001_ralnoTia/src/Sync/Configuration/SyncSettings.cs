/*
 * Holds the sync tuning values, with defaults of 30-second polling, 3 retries, 50-record batches
 * and 30 retention days.
 */
namespace ralnoTia.Sync.Configuration
{
    public class SyncSettings
    {
        public int PollingInterval { get; set; } = 30;
        public int MaxRetries { get; set; } = 3;
        public int BatchSize { get; set; } = 50;
        public int RetentionDays { get; set; } = 30;
    }
}
