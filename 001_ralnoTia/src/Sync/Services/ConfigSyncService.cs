using System;
using System.Threading.Tasks;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Entity.Sync;
using ralnoTia.Sync.Models;
using ralnoTia.Common;
using uServe.Utils;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace ralnoTia.Sync.Services
{
    /// <summary>
    /// Service specifically designed for syncing configuration entity types when revenue center starts
    /// </summary>
    public class ConfigSyncService
    {
        private readonly OnDemandSyncService _onDemandSyncService;
        private readonly SystemCloudSettings _cloudSettings;
        /// <summary>
        /// Static, so the "already synced" state is shared by all instances and lasts for the
        /// process lifetime.
        /// </summary>
        private static readonly Dictionary<Type, bool> _syncedEntityTypes = new Dictionary<Type, bool>();
        
        public ConfigSyncService(OnDemandSyncService onDemandSyncService, SystemCloudSettings cloudSettings)
        {
            _onDemandSyncService = onDemandSyncService;
            _cloudSettings = cloudSettings;
        }
        
        /// <summary>
        /// Sync any configuration entity type when revenue center starts
        /// </summary>
        /// <typeparam name="TEntity">The entity type that must inherit from BaseEntity</typeparam>
        /// <typeparam name="TCloud">The cloud model type</typeparam>
        /// <returns>Batch sync result</returns>
        public async Task<BatchSyncResult> SyncConfigEntityType<TEntity, TCloud>()
            where TEntity : BaseEntity
            where TCloud : class
        {
            var entityType = typeof(TEntity);
            try
            {
                // Check if this entity type has already been synced
                if (_syncedEntityTypes.ContainsKey(entityType))
                {
                    return new BatchSyncResult
                    {
                        EntityType = entityType.Name,
                        SkippedCount = 1,
                        Message = "Already synced"
                    };
                }
                
                // Check if cloud sync is disabled
                if (_cloudSettings == null || !_cloudSettings.CloudSyncEnabled)
                {
                    return new BatchSyncResult
                    {
                        EntityType = entityType.Name,
                        SkippedCount = 1,
                        Message = "Cloud sync disabled"
                    };
                }
                
                // Get count of entities
                var totalEntities = MySqlORM.DB.Select<TEntity>().Count();
                
                var result = await _onDemandSyncService.SyncEntitiesAsync<TEntity, TCloud>();
                
                // Only mark as synced if all entities were processed successfully
                if (result.FailedCount == 0)
                {
                    _syncedEntityTypes[entityType] = true;
                }
                else
                {
                    Logger.Info($"[ConfigSync] Not marking {entityType.Name} as synced due to {result.FailedCount} failures");
                }
                
                return result;
            }
            catch (Exception ex)
            {
                // Log error but don't rethrow to prevent blocking application startup
                Logger.Exception(ex);
                
                return new BatchSyncResult
                {
                    EntityType = entityType.Name,
                    OverallError = ex.Message,
                    FailedCount = 1
                };
            }
        }
        
        /// <summary>
        /// Resets the sync status for a specific entity type, forcing a new sync on next startup
        /// </summary>
        /// <typeparam name="TEntity">The entity type to reset</typeparam>
        public static void ResetSyncStatus<TEntity>()
        {
            _syncedEntityTypes.Remove(typeof(TEntity));
        }
        
        /// <summary>
        /// Resets the sync status for all entity types
        /// </summary>
        public static void ResetAllSyncStatus()
        {
            _syncedEntityTypes.Clear();
        }
    }
    
}
