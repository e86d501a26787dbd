/*
 * Sets up the shared system-entity sync for custom button operations under the type label
 * "SystemButtonCustomOperation". The slug comes from the row's own SlugKey or is built from its
 * id. The metadata is a fixed set of display, link, permission and order fields, and the cloud
 * status is the row's Status.
 */
using System.Threading.Tasks;
using ralnoTia.Common;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Sync.Interfaces;
using ralnoTia.Sync.Models;
using ralnoTia.Sync.Repositories;

namespace ralnoTia.Sync.Services
{
    public class SystemButtonCustomOperationSyncService : BaseSystemEntitySyncService<SystemButtonCustomOperationLists>
    {
        public SystemButtonCustomOperationSyncService(
            ISyncRepository syncRepository,
            ICloudSyncClient<SystemButtonCustomOperationLists, SystemEntityCloudModel> cloudClient)
            : base(syncRepository, cloudClient, "SystemButtonCustomOperation")
        {
        }

        protected override Task<string> GenerateSlugKey(SystemButtonCustomOperationLists entity)
        {
            // Example: Id 7 with an empty SlugKey gives "button-action-7".
            return Task.FromResult(!string.IsNullOrEmpty(entity.SlugKey) ? entity.SlugKey : $"button-action-{entity.Id}");
        }

        protected override Task<object> CreateEntityMetadata(SystemButtonCustomOperationLists entity)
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

        protected override int GetEntityStatus(SystemButtonCustomOperationLists entity)
        {
            // Status is passed through unchanged instead of the base default of 1.
            return entity.Status;
        }
    }
}
