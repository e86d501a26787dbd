/*
 * Sets up the shared system-entity sync for permissions under the type label "SystemPermissions".
 * It sends name, group, HTTP method and path, slug and sort as metadata, with a fixed cloud status
 * of 1.
 */
using System;
using System.Threading.Tasks;
using ralnoTia.Common;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Sync.Interfaces;
using ralnoTia.Sync.Models;
using ralnoTia.Sync.Repositories;

namespace ralnoTia.Sync.Services
{
    public class SystemPermissionsSyncService : BaseSystemEntitySyncService<SystemPermissions>
    {
        public SystemPermissionsSyncService(
            ISyncRepository syncRepository,
            ICloudSyncClient<SystemPermissions, SystemEntityCloudModel> cloudClient)
            : base(syncRepository, cloudClient, "SystemPermissions")
        {
        }

        protected override Task<string> GenerateSlugKey(SystemPermissions entity)
        {
            // Tries Slug, then the lowercased, hyphenated Name, then the id. Example: an empty
            // Slug with Name "Edit Orders" gives "edit-orders"; the id form is used only when Name
            // is null.
            return Task.FromResult(!string.IsNullOrEmpty(entity.Slug) ? entity.Slug : entity.Name?.ToLower().Replace(" ", "-") ?? $"permission-{entity.Id}");
        }

        protected override Task<object> CreateEntityMetadata(SystemPermissions entity)
        {
            var metadata = new
            {
                entity.Name,
                entity.Group,
                entity.CId,
                entity.HttpMethod,
                entity.HttpPath,
                entity.Slug,
                entity.Sort
            };

            return Task.FromResult<object>(metadata);
        }

        protected override int GetEntityStatus(SystemPermissions entity)
        {
            // Always 1, since no status is read from the permission row.
            return 1;
        }
    }
}
