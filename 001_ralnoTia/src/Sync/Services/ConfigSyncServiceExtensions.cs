using System.Threading.Tasks;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Sync.Services;
using ralnoTia.Sync.Models;
using ralnoTia.Common;
using uServe.Utils;

namespace ralnoTia.Sync.Services
{
    /// <summary>
    /// Extension methods for ConfigSyncService to sync specific entity types
    /// </summary>
    public static class ConfigSyncServiceExtensions
    {
        /// <summary>
        /// Sync SystemEntity type when revenue center starts
        /// </summary>
        /// <typeparam name="TEntity">The entity type that inherits from BaseEntity</typeparam>
        /// <param name="configSyncService">ConfigSyncService instance</param>
        /// <param name="onDemandSyncService">OnDemandSyncService instance</param>
        /// <returns>Batch sync result</returns>
        public static async Task<BatchSyncResult> SyncSystemEntityType<TEntity>(
            this ConfigSyncService configSyncService,
            OnDemandSyncService onDemandSyncService) where TEntity : ralnoTia.Entity.Sync.BaseEntity
        {
            // Goes straight to OnDemandSyncService, bypassing the once-only and enabled checks in
            // ConfigSyncService.
            return await onDemandSyncService.SyncEntitiesAsync<TEntity, SystemEntityCloudModel>();
        }
    }
}
