using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ralnoTia.Entity.Sync;
using ralnoTia.Sync.Interfaces;
using ralnoTia.Sync.Configuration;
using ralnoTia.Common;
using uServe.Utils;

namespace ralnoTia.Sync.Services
{
    /// <summary>
    /// Service that provides on-demand sync capabilities for entities
    /// </summary>
    public class OnDemandSyncService
    {
        private readonly SyncServiceRegistry _syncRegistry;
        
        public OnDemandSyncService(SyncServiceRegistry syncRegistry)
        {
            _syncRegistry = syncRegistry;
        }
        
        /// <summary>
        /// Sync a single entity with the cloud
        /// </summary>
        /// <typeparam name="TEntity">The entity type</typeparam>
        /// <typeparam name="TCloud">The cloud model type</typeparam>
        /// <param name="entity">The entity to sync</param>
        /// <param name="forceSync">If true, will sync even if already synced</param>
        /// <returns>Sync result containing status and message</returns>
        public async Task<SyncResult> SyncEntityAsync<TEntity, TCloud>(TEntity entity, bool forceSync = false)
            where TEntity : BaseEntity
            where TCloud : class
        {
            // entity must not be null; entity.Id is read before the try block.
            var result = new SyncResult
            {
                EntityType = typeof(TEntity).Name,
                EntityId = entity.Id.ToString()
            };
            
            try
            {
                // Skip if already synced and not forcing sync
                if (!forceSync && !string.IsNullOrEmpty(entity.CloudId) && 
                    entity.SyncStatus == SyncStatus.Completed)
                {
                    result.Status = SyncResultStatus.Skipped;
                    result.Message = "Entity already synced";
                    return result;
                }
                
                // Get the sync service for this entity type
                var syncService = _syncRegistry.GetService<TEntity, TCloud>();
                if (syncService == null)
                {
                    throw new InvalidOperationException($"No sync service registered for {typeof(TEntity).Name}");
                }
                
                // Determine operation type
                var operation = string.IsNullOrEmpty(entity.CloudId) 
                    ? SyncOperation.Create 
                    : SyncOperation.Update;
                
                // Use the BaseSyncService's QueueForSync method through the interface
                await syncService.QueueForSync((ISyncEntity)entity, operation);
                
                // This will find the created record
                var syncRecord = await GetLatestSyncRecord(entity.Id.ToString(), typeof(TEntity).Name);
                if (syncRecord == null)
                {
                    throw new Exception("Failed to create sync record");
                }
                
                // Process the sync
                await syncService.ProcessSingleSync(syncRecord);
                
                // Refresh sync record to get updated status
                syncRecord = await GetSyncRecordById(syncRecord.Id);
                
                // Set result based on sync outcome
                result.Status = syncRecord.Status == SyncStatus.Completed 
                    ? SyncResultStatus.Success 
                    : SyncResultStatus.Failed;
                // Null on success, or on failure the text stored by ProcessSingleSync, capped at
                // 500 characters.
                result.Message = syncRecord.ErrorMessage;
                result.CloudId = syncRecord.CloudId;
                
                // Update entity's sync status if successful
                if (result.Status == SyncResultStatus.Success)
                {
                    // Only success writes Completed and the CloudId back to the entity, so later
                    // batch runs skip it.
                    await UpdateEntitySyncStatus(entity, syncRecord.CloudId);
                }
                
                return result;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                result.Status = SyncResultStatus.Failed;
                result.Message = ex.Message;
                return result;
            }
        }
        
        /// <summary>
        /// Sync multiple entities in batch
        /// </summary>
        /// <typeparam name="TEntity">The entity type</typeparam>
        /// <typeparam name="TCloud">The cloud model type</typeparam>
        /// <param name="filter">Optional filter function to select which entities to sync</param>
        /// <param name="forceSync">If true, will sync even if already synced</param>
        /// <returns>Batch sync result</returns>
        public async Task<BatchSyncResult> SyncEntitiesAsync<TEntity, TCloud>(
            Func<TEntity, bool> filter = null, bool forceSync = false)
            where TEntity : BaseEntity
            where TCloud : class
        {
            var result = new BatchSyncResult
            {
                EntityType = typeof(TEntity).Name,
                StartTime = DateTime.Now
            };
            
            try
            {
                // Get all entities
                var allEntities = MySqlORM.DB.Select<TEntity>().ToList();
                
                // Apply filter if provided
                var entities = allEntities;
                if (filter != null)
                {
                    entities = entities.Where(filter).ToList();
                }
                
                // Skip already synced if not forcing
                if (!forceSync)
                {
                    var originalCount = entities.Count;
                    // Uses the same rule as the single-entity skip, so SyncEntityAsync will not
                    // skip these again.
                    entities = entities.Where(e => 
                        string.IsNullOrEmpty(e.CloudId) || 
                        e.SyncStatus != SyncStatus.Completed).ToList();
                    // Counts entities left out as already synced; entities skipped inside
                    // SyncEntityAsync are added in the loop.
                    result.SkippedCount = originalCount - entities.Count;
                }
                
                result.TotalCount = entities.Count;
                
                // Process each entity
                int current = 0;
                foreach (var entity in entities)
                {
                    // Counts processed entities; the value is not otherwise used.
                    current++;
                    
                    // Sync individual entity
                    var syncResult = await SyncEntityAsync<TEntity, TCloud>(entity, forceSync);
                    
                    // Update counters
                    if (syncResult.Status == SyncResultStatus.Success)
                        result.SuccessCount++;
                    else if (syncResult.Status == SyncResultStatus.Failed)
                    {
                        result.FailedCount++;
                        result.Errors.Add(new SyncError
                        {
                            EntityId = entity.Id.ToString(),
                            ErrorMessage = syncResult.Message
                        });
                    }
                    else
                        result.SkippedCount++;
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                // A failure partway keeps the counts so far and sets OverallError; FailedCount
                // covers only per-entity failures.
                result.OverallError = ex.Message;
            }
            
            // Calculate duration
            result.EndTime = DateTime.Now;
            // Both times come from DateTime.Now, so a clock change during the run can make the
            // duration wrong or negative.
            result.DurationMs = (result.EndTime - result.StartTime).TotalMilliseconds;
            return result;
        }
        
        // Helper methods
        private async Task<SyncRecord> GetLatestSyncRecord(string entityId, string entityType)
        {
            return await Task.Run(() => {
                // First returns null when no record matches, which the caller turns into an
                // exception.
                return MySqlORM.DB.Select<SyncRecord>()
                    .Where(s => s.EntityId == entityId)
                    .Where(s => s.EntityType == entityType)
                    .OrderByDescending(s => s.CreatedAt)
                    .First();
            });
        }
        
        private async Task<SyncRecord> GetSyncRecordById(string syncId)
        {
            return await Task.Run(() => {
                // A null here would throw when the caller reads Status, which is caught and
                // reported as a failed sync.
                return MySqlORM.DB.Select<SyncRecord>()
                    .Where(s => s.Id == syncId)
                    .First();
            });
        }
        
        private async Task UpdateEntitySyncStatus<TEntity>(TEntity entity, string cloudId) where TEntity : BaseEntity
        {
            // Matches on the in-memory entity's Id and does not reload the row.
            await Task.Run(() => {
                // Update entity's cloud ID and sync status
                MySqlORM.DB.Update<TEntity>()
                    .Where(e => e.Id == entity.Id)
                    .Set(e => e.SyncStatus == SyncStatus.Completed)
                    .Set(e => e.CloudId == cloudId)
                    .ExecuteAffrows();
            });
        }
    }
    
    /// <summary>
    /// Result of a single entity sync operation
    /// </summary>
    public class SyncResult
    {
        /// <summary>
        /// Type of entity that was synced
        /// </summary>
        public string EntityType { get; set; }
        
        /// <summary>
        /// ID of the synced entity
        /// </summary>
        public string EntityId { get; set; }
        
        /// <summary>
        /// Result status of the sync operation
        /// </summary>
        public SyncResultStatus Status { get; set; }
        
        /// <summary>
        /// Message describing the result (success or error message)
        /// </summary>
        public string Message { get; set; }
        
        /// <summary>
        /// Cloud ID assigned to the entity after successful sync
        /// </summary>
        public string CloudId { get; set; }
    }
    
    /// <summary>
    /// Result of a batch sync operation
    /// </summary>
    public class BatchSyncResult
    {
        /// <summary>
        /// Type of entity that was synced
        /// </summary>
        public string EntityType { get; set; }
        
        /// <summary>
        /// Total number of entities processed
        /// </summary>
        public int TotalCount { get; set; }
        
        /// <summary>
        /// Number of entities successfully synced
        /// </summary>
        public int SuccessCount { get; set; }
        
        /// <summary>
        /// Number of entities that failed to sync
        /// </summary>
        public int FailedCount { get; set; }
        
        /// <summary>
        /// Number of entities that were skipped
        /// </summary>
        public int SkippedCount { get; set; }
        
        /// <summary>
        /// Errors encountered during sync
        /// </summary>
        public List<SyncError> Errors { get; set; } = new List<SyncError>();
        
        /// <summary>
        /// Start time of the sync operation
        /// </summary>
        public DateTime StartTime { get; set; }
        
        /// <summary>
        /// End time of the sync operation
        /// </summary>
        public DateTime EndTime { get; set; }
        
        /// <summary>
        /// Duration of the sync operation in milliseconds
        /// </summary>
        public double DurationMs { get; set; }
        
        /// <summary>
        /// Overall error message if the batch operation failed
        /// </summary>
        public string OverallError { get; set; }

        /// <summary>
        /// Message describing the result (success or error message)
        /// </summary>
        public string Message { get; set; }
    }
    
    /// <summary>
    /// Represents an error that occurred during sync
    /// </summary>
    public class SyncError
    {
        /// <summary>
        /// ID of the entity that failed to sync
        /// </summary>
        public string EntityId { get; set; }
        
        /// <summary>
        /// Error message describing the failure
        /// </summary>
        public string ErrorMessage { get; set; }
    }
}
