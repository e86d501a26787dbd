/*
 * Sets up the shared system-entity sync for order types under the type label "SystemOrderType". It
 * derives the slug from the title, sends 0/1 flags as booleans inside the metadata, and also
 * copies the merchant and store ids into that metadata.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ralnoTia.Common;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Sync.Interfaces;
using ralnoTia.Sync.Models;
using ralnoTia.Sync.Repositories;

namespace ralnoTia.Sync.Services
{
    public class SystemOrderTypeSyncService : BaseSystemEntitySyncService<SystemOrderType>
    {
        public SystemOrderTypeSyncService(
            ISyncRepository syncRepository,
            ICloudSyncClient<SystemOrderType, SystemEntityCloudModel> cloudClient)
            : base(syncRepository, cloudClient, "SystemOrderType")
        {
        }

        protected override Task<string> GenerateSlugKey(SystemOrderType entity)
        {
            // Lowercases and hyphenates the title, so "Dine In" gives "dine-in". The id fallback
            // applies only when Title is null; an empty title gives an empty slug.
            return Task.FromResult(entity.Title?.ToLower().Replace(" ", "-") ?? $"order-type-{entity.Id}");
        }

        protected override Task<object> CreateEntityMetadata(SystemOrderType entity)
        {
            // A null Status appears as 0 in the metadata, while GetEntityStatus below sends 1 for
            // the same row.
            var metadata = new
            {
                entity.Title,
                entity.Type,
                DutyFree = entity.DutyFree == 1,
                Notes = entity.Notes ?? "",
                entity.Scope,
                IsPrint = entity.IsPrint == 1,
                IsIgnore = entity.IsIgnore == 1,
                entity.Slug,
                entity.Sort,
                Status = entity.Status.GetValueOrDefault(),
                CloudSettings.MerchantId,
                CloudSettings.StoreId
            };

            return Task.FromResult<object>(metadata);
        }

        protected override int GetEntityStatus(SystemOrderType entity)
        {
            return entity.Status ?? 1;
        }
    }
}
