/*
 * Moves one entity type's records from a local sync queue to the cloud. QueueForSync snapshots an
 * entity into a sync record unless one is already pending for it. ProcessPendingSyncs then takes
 * pending and in-progress records, oldest first, and runs ProcessSingleSync on each in turn.
 * ProcessSingleSync reloads the entity, has the subclass build the cloud model, sends it with the
 * record's idempotency key, writes back any new cloud id and sets the record's status. A failure
 * raises the attempt count until the record is marked Failed, and ResurrectFailedSyncs later
 * returns Failed records to Pending.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json;
using ralnoTia.Entity.Sync;
using ralnoTia.Sync.Interfaces;
using ralnoTia.Sync.Repositories;
using ralnoTia.Sync.Configuration;
using ralnoTia.Common;
using uServe.Utils;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Linq;

namespace ralnoTia.Sync.Services
{
    /// <summary>
    /// Subclasses must supply only TransformToCloudModel; loading, cloud-id write-back, failure
    /// handling and delete models have overridable defaults.
    /// </summary>
    public abstract class BaseSyncService<TEntity, TCloudModel> : IBaseSyncService 
        where TEntity : BaseEntity
        where TCloudModel : class
    {
        protected readonly ISyncRepository _syncRepository;
        protected readonly ICloudSyncClient<TEntity, TCloudModel> _cloudClient;
        /// <summary>
        /// Attempt limit for a record: the failure that takes AttemptCount from 2 to 3 marks it
        /// Failed, and it is no longer retried.
        /// </summary>
        private readonly int _maxRetries = 3;
        
        protected BaseSyncService(
            ISyncRepository syncRepository, 
            ICloudSyncClient<TEntity, TCloudModel> cloudClient)
        {
            _syncRepository = syncRepository;
            _cloudClient = cloudClient;
        }
        
        /// <summary>
        /// Entry point for callers that hold only an ISyncEntity; a null or an entity of another
        /// type raises ArgumentException before anything is queued.
        /// </summary>
        public async Task QueueForSync(ISyncEntity entity, SyncOperation operation)
        {
            var typedEntity = entity as TEntity;
            if (typedEntity == null)
                throw new ArgumentException($"Entity must be of type {typeof(TEntity).Name}");
            
            await QueueForSync(typedEntity, operation);
        }
        
        protected async Task QueueForSync(TEntity entity, SyncOperation operation)
        {
            // Id is found by reflection on the runtime type, and entityId becomes null when its
            // value is null.
            var idProperty = entity.GetType().GetProperty("Id");
            if (idProperty == null)
                throw new InvalidOperationException($"Entity type {typeof(TEntity).Name} must have an Id property");
            
            var entityId = idProperty.GetValue(entity)?.ToString();
            var entityType = typeof(TEntity).Name;
            // ProcessSingleSync reloads the entity for non-delete records rather than
            // deserializing this payload.
            var payload = JsonConvert.SerializeObject(entity);
            
            // Extract cloudId if available
            var cloudIdProperty = entity.GetType().GetProperty("CloudId");
            // CloudId is optional; types without that property queue a null cloudId.
            var cloudId = cloudIdProperty?.GetValue(entity)?.ToString();
            
            // Check if a pending sync record already exists
            bool hasPendingSync = await _syncRepository.HasPendingSync(entityId, entityType);
            
            // Only create a new sync record if there isn't already one pending
            if (!hasPendingSync)
            {
                // Only one pending record per entity id and type comes from here: a second change
                // while one is pending adds nothing, and the record keeps its first operation and
                // payload.
                await _syncRepository.CreateSync(
                    entityId: entityId,
                    entityType: entityType,
                    operation: operation,
                    cloudId: cloudId,
                    payload: payload,
                    idempotencyKey: null // Will be generated in CreateSync
                );
            }
            else
            {
                Logger.Info($"Skipped creating sync record for {entityType} {entityId} as there is already a pending sync");
            }
        }
        
        /// <summary>
        /// Sends without a sync record or idempotency key. On Create a returned cloud id is written
        /// back, and any failure is logged and rethrown to the caller.
        /// </summary>
        protected async Task SyncToCloud(string entityId, TCloudModel model, SyncOperation operation)
        {
            try
            {
                var (success, cloudId) = await _cloudClient.SyncAsync(entityId, model, operation, null);
                if (!success)
                {
                    throw new Exception("Sync failed - API client returned false");
                }
                
                if (operation == SyncOperation.Create && !string.IsNullOrEmpty(cloudId))
                {
                    await UpdateCloudId(entityId, cloudId);
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                throw;
            }
        }
        
        /// <summary>
        /// Every outcome except a missing entity ends in a status write: Completed on success or on
        /// a 409, otherwise Pending or Failed with a higher attempt count.
        /// </summary>
        public async Task ProcessSingleSync(SyncRecord sync)
        {
            try
            {
                // Load entity
                TEntity entity = null;
                // Delete records skip loading, so TransformToCloudModel receives a null entity and
                // must build the model from the record alone.
                if (sync.Operation != SyncOperation.Delete)
                {
                    entity = await LoadEntity(sync.EntityId);
                    if (entity == null)
                    {
                        Logger.Info($"Entity {sync.EntityId} not found");
                        // Returns without updating the record, so its status and attempt count
                        // stay unchanged.
                        return;
                    }
                }
                
                // Transform to cloud model (handles both Create and Update)
                var cloudModel = await TransformToCloudModel(entity, sync);
                
                Logger.Info($"Processing sync record {sync.Id} with idempotency key {sync.IdempotencyKey}");
                
                // Try to sync. If we get a 409 Conflict, consider it a success since the record already exists
                try
                {
                    // The record's stored idempotency key is reused on every attempt for this
                    // record.
                    var (success, cloudId) = await _cloudClient.SyncAsync(sync.EntityId, cloudModel, sync.Operation, sync.IdempotencyKey);
                    if (!success)
                    {
                        throw new Exception($"Sync failed - API client returned false");
                    }

                    // Store cloudId with the sync record for later use
                    if (sync.Operation == SyncOperation.Create && !string.IsNullOrEmpty(cloudId))
                    {
                        // The entity receives the new cloud id first, and the sync record is
                        // updated with it afterwards.
                        await UpdateCloudId(sync.EntityId, cloudId);
                        
                        // Also update the sync record with the cloudId
                        var updatedSync = new SyncRecord
                        {
                            Id = sync.Id,
                            CloudId = cloudId,
                            Status = sync.Status,
                            ErrorMessage = sync.ErrorMessage,
                            ProcessedAt = sync.ProcessedAt,
                            AttemptCount = sync.AttemptCount,
                            IdempotencyKey = sync.IdempotencyKey
                        };
                        
                        // Only the fields set above reach UpdateSync. Status is still the record's
                        // current value, and the next statement is what writes Completed.
                        await _syncRepository.UpdateSync(updatedSync);
                    }
                    // fallback, try to fetch cloudid from response
                    else if (cloudId!=null && entity != null)
                    {
                        var idProperty = entity.GetType().GetProperty("Id");
                        var entityId = idProperty.GetValue(entity)?.ToString();
                        if (sync.Operation == SyncOperation.Create && !string.IsNullOrEmpty(cloudId))
                        {
                            await UpdateCloudId(entityId, cloudId);
                        }
                    }
                    // Runs after every successful send, including Update and Delete.
                    await _syncRepository.UpdateSyncStatus(sync.Id, SyncStatus.Completed);
                }
                catch (HttpRequestException ex) when (ex.Message.Contains("409") || ex.Message.Contains("Conflict"))
                {
                    // 409 Conflict - duplicate request, consider it a success
                    Logger.Info($"Duplicate request detected for {sync.EntityType} {sync.EntityId}. Marking as completed.");
                    
                    // No need to update cloud ID or anything else - the record already exists in the cloud
                    await _syncRepository.UpdateSyncStatus(sync.Id, SyncStatus.Completed, "Duplicate request - already processed");
                }
            }
            catch (Exception ex)
            {
                // The count rises in memory on the passed record and is saved below. For example,
                // a record at 0 that fails goes back to Pending with 1.
                sync.AttemptCount++;
                // mark as failed after max retries
                var status = sync.AttemptCount >= _maxRetries ? SyncStatus.Failed : SyncStatus.Pending;

                 // Truncate the error message to prevent SQL errors if it's too long
                // MySQL/FreeSql may have limits on string length depending on column configuration
                string truncatedError = ex.Message.Length > 500 ? ex.Message.Substring(0, 497) + "..." : ex.Message;
                
                // The message stored here is at most 500 characters: a 600-character message keeps
                // its first 497 characters plus "...".
                await _syncRepository.UpdateSyncStatus(
                    sync.Id, 
                    status, 
                    truncatedError,
                    sync.AttemptCount);
                
                if (status == SyncStatus.Failed)
                {
                    // Fires only on the attempt that reaches the limit, not on earlier retries.
                    await OnSyncFailed(sync, ex);
                }
            }
        }
        
        public async Task ProcessPendingSyncs(int batchSize)
        {
            // Matched by simple class name, the same string QueueForSync stores as the entity
            // type.
            string entityType=typeof(TEntity).Name;
            // Takes up to batchSize Pending and InProgress records, oldest created first.
            var pendingSyncs = await _syncRepository.GetPendingSyncs(
                new[] { SyncStatus.Pending, SyncStatus.InProgress }, 
                batchSize, 
                "created_at ASC",
                entityType
            );
            foreach (var sync in pendingSyncs)
            {
                // Awaited one at a time, so the batch is sent in creation order and a slow call
                // delays the records behind it.
                await ProcessSingleSync(sync);
            }
        }

         public async Task ResurrectFailedSyncs(int maxAgeHours, int batchSize)
        {
            string entityType=typeof(TEntity).Name;
            // This query is not filtered by type, so of the batchSize records returned only those
            // for TEntity are reset; the batch may hold fewer of them, or none.
            var failedSyncs = await _syncRepository.GetFailedSyncs(maxAgeHours, batchSize);
            
            // Filter failed syncs to only those for this entity type
            foreach (var sync in failedSyncs.Where(s => s.EntityType == entityType))
            {
                Logger.Info($"Resurrecting failed sync record {sync.Id} for {sync.EntityType} {sync.EntityId}");
                
                // Reset to pending status
                await _syncRepository.UpdateSyncStatus(
                    sync.Id, 
                    SyncStatus.Pending, 
                    null, 
                    0);
            }
        }
        
        protected virtual async Task<TEntity> LoadEntity(string entityId)
        {
            // entityId must parse as a uint: a null or non-numeric id throws, which
            // ProcessSingleSync counts as a failed attempt. The caller treats a null result as
            // "not found".
            return await Task.FromResult(MySqlORM.DB.Select<TEntity>().Where(e => e.Id == uint.Parse(entityId)).First());
        }
        
        protected abstract Task<TCloudModel> TransformToCloudModel(TEntity entity, SyncRecord sync);
        
        protected virtual async Task UpdateCloudId(string entityId, string cloudId)
        {
            // Runs synchronously, with Task.FromResult only wrapping the affected-row count. The
            // same uint parse rule as in LoadEntity applies.
            await Task.FromResult(MySqlORM.DB.Update<TEntity>().Set(e => e.CloudId == cloudId).Where(e => e.Id == uint.Parse(entityId)).ExecuteAffrows());
        }
        
        protected virtual async Task OnSyncFailed(SyncRecord sync, Exception ex)
        {
            // The default only logs; overrides can react to a record that will not be retried.
            Logger.Exception(ex);

        }


        /// <summary>
        /// Needs a public parameterless constructor on TCloudModel. Id and CloudId are filled only
        /// when the model declares them, and they must be string properties because string values
        /// are assigned.
        /// </summary>
        protected virtual TCloudModel CreateDeleteCloudModel(SyncRecord sync)
        {
            // Default implementation - attempt to create a minimal cloud model with just the ID
            var cloudModel = Activator.CreateInstance<TCloudModel>();
            var idProperty = cloudModel.GetType().GetProperty("Id");
            if (idProperty != null)
            {
                idProperty.SetValue(cloudModel, sync.EntityId);
            }
            
            var cloudIdProperty = cloudModel.GetType().GetProperty("CloudId");
            if (cloudIdProperty != null)
            {
                cloudIdProperty.SetValue(cloudModel, sync.CloudId);
            }
            
            return cloudModel;
        }
    }
}
