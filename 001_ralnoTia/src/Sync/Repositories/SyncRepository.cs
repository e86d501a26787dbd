using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using ralnoTia.Common;
using ralnoTia.Entity.Sync;

namespace ralnoTia.Sync.Repositories
{
    /// <summary>
    /// The sync_record queue kept in MySQL through FreeSql: one pending record per entity, drained
    /// by the sync services by status, age and entity type.
    /// </summary>
    public class SyncRepository : ISyncRepository
    {
        public Task<IEnumerable<SyncRecord>> GetPendingSyncs(SyncStatus[] status, int batchSize,
            string orderBy = "created_at ASC", string entityType = null)
        {
            var query = MySqlORM.DB.Select<SyncRecord>();
            if (status != null && status.Length > 0)
            {
                // A List, not the array: C# 14 binds array.Contains to a span overload that
                // expression trees cannot evaluate.
                var statuses = status.ToList();
                query.Where(s => statuses.Contains(s.Status));
            }
            if (!string.IsNullOrEmpty(entityType))
                query.Where(s => s.EntityType == entityType);
            // Only created_at is ever asked for; the direction follows the orderBy text.
            if (orderBy != null && orderBy.TrimEnd().EndsWith("DESC", StringComparison.OrdinalIgnoreCase))
                query.OrderByDescending(s => s.CreatedAt);
            else
                query.OrderBy(s => s.CreatedAt);
            return Task.FromResult<IEnumerable<SyncRecord>>(query.Take(batchSize).ToList());
        }

        /// <summary>
        /// Queues a Pending record. With no key given, the deterministic key of type, id and
        /// operation is stored.
        /// </summary>
        public Task<SyncRecord> CreateSync(string entityId, string entityType, SyncOperation operation,
            string cloudId = null, string payload = null, string idempotencyKey = null)
        {
            var record = new SyncRecord
            {
                EntityId = entityId,
                EntityType = entityType,
                Operation = operation,
                Status = SyncStatus.Pending,
                AttemptCount = 0,
                CloudId = cloudId,
                Payload = payload,
                IdempotencyKey = idempotencyKey ?? GenerateIdempotencyKey(entityType, entityId, operation),
                CreatedAt = DateTime.UtcNow
            };
            MySqlORM.DB.Insert(record).ExecuteAffrows();
            return Task.FromResult(record);
        }

        /// <summary>
        /// The error text is replaced (null clears it). Completed and Failed also stamp
        /// processed_at.
        /// </summary>
        public Task UpdateSyncStatus(string syncId, SyncStatus status, string error = null, int? attemptCount = null)
        {
            var update = MySqlORM.DB.Update<SyncRecord>()
                .Set(s => s.Status, status)
                .Set(s => s.ErrorMessage, error);
            if (attemptCount.HasValue)
                update.Set(s => s.AttemptCount, attemptCount.Value);
            if (status == SyncStatus.Completed || status == SyncStatus.Failed)
                update.Set(s => s.ProcessedAt, (DateTime?)DateTime.UtcNow);
            update.Where(s => s.Id == syncId).ExecuteAffrows();
            return Task.CompletedTask;
        }

        public Task<bool> HasPendingSync(string entityId, string entityType)
        {
            return Task.FromResult(PendingQuery(entityId, entityType).Any());
        }

        public Task<SyncRecord> GetPendingSync(string entityId, string entityType)
        {
            return Task.FromResult(PendingQuery(entityId, entityType).OrderBy(s => s.CreatedAt).First());
        }

        /// <summary>
        /// Writes only what the partial record carries: Status and AttemptCount always, the other
        /// columns when they are not null. Operation and CreatedAt are never changed.
        /// </summary>
        public Task UpdateSync(SyncRecord syncRecord)
        {
            var update = MySqlORM.DB.Update<SyncRecord>()
                .Set(s => s.Status, syncRecord.Status)
                .Set(s => s.AttemptCount, syncRecord.AttemptCount);
            if (syncRecord.CloudId != null) update.Set(s => s.CloudId, syncRecord.CloudId);
            if (syncRecord.ErrorMessage != null) update.Set(s => s.ErrorMessage, syncRecord.ErrorMessage);
            if (syncRecord.ProcessedAt != null) update.Set(s => s.ProcessedAt, syncRecord.ProcessedAt);
            if (syncRecord.IdempotencyKey != null) update.Set(s => s.IdempotencyKey, syncRecord.IdempotencyKey);
            if (syncRecord.EntityId != null) update.Set(s => s.EntityId, syncRecord.EntityId);
            if (syncRecord.EntityType != null) update.Set(s => s.EntityType, syncRecord.EntityType);
            if (syncRecord.Payload != null) update.Set(s => s.Payload, syncRecord.Payload);
            update.Where(s => s.Id == syncRecord.Id).ExecuteAffrows();
            return Task.CompletedTask;
        }

        public Task<IEnumerable<SyncRecord>> GetFailedSyncs(int maxAgeHours, int batchSize)
        {
            var since = DateTime.UtcNow.AddHours(-maxAgeHours);
            var list = MySqlORM.DB.Select<SyncRecord>()
                .Where(s => s.Status == SyncStatus.Failed && s.CreatedAt >= since)
                .OrderBy(s => s.CreatedAt)
                .Take(batchSize)
                .ToList();
            return Task.FromResult<IEnumerable<SyncRecord>>(list);
        }

        public Task<bool> ExistsByIdempotencyKey(string idempotencyKey)
        {
            return Task.FromResult(MySqlORM.DB.Select<SyncRecord>().Where(s => s.IdempotencyKey == idempotencyKey).Any());
        }

        /// <summary>
        /// SHA-256 of "type|id|operation" as 64 lower-case hex digits, so it fits the column and
        /// a header whatever the id holds.
        /// </summary>
        public string GenerateIdempotencyKey(string entityType, string entityId, SyncOperation operation)
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes($"{entityType}|{entityId}|{operation}"));
                return string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }

        private static FreeSql.ISelect<SyncRecord> PendingQuery(string entityId, string entityType)
        {
            return MySqlORM.DB.Select<SyncRecord>()
                .Where(s => s.EntityId == entityId && s.EntityType == entityType && s.Status == SyncStatus.Pending);
        }
    }
}
