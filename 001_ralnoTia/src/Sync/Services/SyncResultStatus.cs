namespace ralnoTia.Sync.Services
{
    /// <summary>
    /// Outcome of a sync attempt
    /// </summary>
    public enum SyncResultStatus
    {
        /// <summary>
        /// Skipped means nothing was sent, which is distinct from Failed.
        /// </summary>
        Success,
        Failed,
        Skipped
    }
}
