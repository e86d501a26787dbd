/*
 * Storage contract for sync records: create records, look up pending or failed ones, update status
 * and attempt counts, and check idempotency keys. Pending lookups default to oldest-first order by
 * the created_at column and can be narrowed to one entity type.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ralnoTia.Entity.Sync;

namespace ralnoTia.Sync.Repositories
{
    public interface ISyncRepository
    {
        Task<IEnumerable<SyncRecord>> GetPendingSyncs(SyncStatus[] status, int batchSize,
            string orderBy = "created_at ASC", string entityType = null);

        Task<SyncRecord> CreateSync(string entityId, string entityType,
            SyncOperation operation, string cloudId = null, string payload = null, string idempotencyKey = null);

        Task UpdateSyncStatus(string syncId, SyncStatus status, string error = null, int? attemptCount = null);

        Task<bool> HasPendingSync(string entityId, string entityType);

        Task<SyncRecord> GetPendingSync(string entityId, string entityType);

        Task UpdateSync(SyncRecord syncRecord);

        Task<IEnumerable<SyncRecord>> GetFailedSyncs(int maxAgeHours, int batchSize);

        // New idempotency methods
        Task<bool> ExistsByIdempotencyKey(string idempotencyKey);
        /// <summary>
        /// The only member that returns a plain value rather than a Task.
        /// </summary>
        string GenerateIdempotencyKey(string entityType, string entityId, SyncOperation operation);
    }
}
