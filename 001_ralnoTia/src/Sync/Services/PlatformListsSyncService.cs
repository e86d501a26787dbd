/*
 * Maps a PlatformLists row to its cloud model field by field, with merchant and store ids read
 * from settings on each call. Deletes go through the base CreateDeleteCloudModel.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ralnoTia.Common;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Sync;
using ralnoTia.Sync.Interfaces;
using ralnoTia.Sync.Models;
using ralnoTia.Sync.Repositories;

namespace ralnoTia.Sync.Services
{
    public class PlatformListsSyncService : BaseSyncService<PlatformLists, PlatformListsCloudModel>
    {
        public PlatformListsSyncService(
            ISyncRepository syncRepository,
            ICloudSyncClient<PlatformLists, PlatformListsCloudModel> cloudClient)
            : base(syncRepository, cloudClient)
        {
        }

        protected override async Task<PlatformListsCloudModel> TransformToCloudModel(PlatformLists platform, SyncRecord sync)
        {
            // For DELETE operations, create minimal model
            if (sync.Operation == SyncOperation.Delete)
            {
                return CreateDeleteCloudModel(sync);
            }

            // Get current cloud settings
            var cloudSettings = MySqlORM.DB.Select<SystemCloudSettings>().First();

            // Map entity to cloud model
            var cloudModel = new PlatformListsCloudModel
            {
                Id = platform.Id.ToString(),
                Name = string.IsNullOrEmpty(platform.Name) ? "Unnamed Platform" : platform.Name, // Required field
                DutyFree = platform.DutyFree == 1, // Boolean conversion
                Notes = platform.Notes ?? string.Empty, // Handle null
                CreatedAt = platform.CreatedAt,
                UpdatedAt = platform.UpdatedAt,
                MerchantId = cloudSettings.MerchantId, // From cloud settings
                StoreId = cloudSettings.StoreId, // From cloud settings
                CloudId = platform.CloudId
            };

            return cloudModel;
        }
    }
}
