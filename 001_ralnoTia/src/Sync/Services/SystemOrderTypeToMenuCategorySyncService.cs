/*
 * Sets up the shared system-entity sync for links between order types and menu categories under
 * the type label "SystemOrderTypeToMenuCategory". Both the slug and the metadata come only from
 * the two ids.
 */
using System.Threading.Tasks;
using ralnoTia.Common;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Sync.Interfaces;
using ralnoTia.Sync.Models;
using ralnoTia.Sync.Repositories;

namespace ralnoTia.Sync.Services
{
    public class SystemOrderTypeToMenuCategorySyncService : BaseSystemEntitySyncService<SystemOrderTypeToMenuCategory>
    {
        public SystemOrderTypeToMenuCategorySyncService(
            ISyncRepository syncRepository,
            ICloudSyncClient<SystemOrderTypeToMenuCategory, SystemEntityCloudModel> cloudClient)
            : base(syncRepository, cloudClient, "SystemOrderTypeToMenuCategory")
        {
        }

        protected override Task<string> GenerateSlugKey(SystemOrderTypeToMenuCategory entity)
        {
            // The same pair always gives the same slug; for example, OrderTypeId 2 and CategoryId
            // 5 give "order-type-2-category-5".
            return Task.FromResult($"order-type-{entity.OrderTypeId}-category-{entity.CategoryId}");
        }

        protected override Task<object> CreateEntityMetadata(SystemOrderTypeToMenuCategory entity)
        {
            // Only the two ids are sent; no other column of the link row reaches the cloud.
            var metadata = new
            {
                entity.OrderTypeId,
                entity.CategoryId
            };

            return Task.FromResult<object>(metadata);
        }

        protected override int GetEntityStatus(SystemOrderTypeToMenuCategory entity)
        {
            return 1; // This is a relationship entity, always active
        }
    }
}
