/*
 * Sets up the shared system-entity sync for dashboard entries under the type label
 * "SystemDashboardLists". The slug comes from the row's SlugKey or is built from its id. The
 * metadata carries the same display, link, permission and order fields, and the cloud status is
 * the row's own Status.
 */
using System.Threading.Tasks;
using ralnoTia.Common;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Sync.Interfaces;
using ralnoTia.Sync.Models;
using ralnoTia.Sync.Repositories;

namespace ralnoTia.Sync.Services
{
    public class SystemDashboardListsSyncService : BaseSystemEntitySyncService<SystemDashboardLists>
    {
        public SystemDashboardListsSyncService(
            ISyncRepository syncRepository,
            ICloudSyncClient<SystemDashboardLists, SystemEntityCloudModel> cloudClient)
            : base(syncRepository, cloudClient, "SystemDashboardLists")
        {
        }

        protected override Task<string> GenerateSlugKey(SystemDashboardLists entity)
        {
            // Example: Id 3 with an empty SlugKey gives "dashboard-3".
            return Task.FromResult(!string.IsNullOrEmpty(entity.SlugKey) ? entity.SlugKey : $"dashboard-{entity.Id}");
        }

        protected override Task<object> CreateEntityMetadata(SystemDashboardLists entity)
        {
            // These property names become the keys of the CloudMetadata JSON.
            var metadata = new
            {
                entity.Background,
                entity.FontColor,
                entity.FontSize,
                entity.Icon,
                entity.Permission,
                entity.SlugKey,
                entity.Sort,
                entity.Url,
                entity.Status
            };

            return Task.FromResult<object>(metadata);
        }

        protected override int GetEntityStatus(SystemDashboardLists entity)
        {
            // The row's Status replaces the base default of 1.
            return entity.Status;
        }
    }
}
