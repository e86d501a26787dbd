/*
 * Maps a gift card row to its cloud model, but takes the balance from the sync record's JSON
 * payload rather than from the entity. Deletes use the base helper CreateDeleteCloudModel.
 * Merchant and store ids are read from settings on each call. LoadEntity is overridden so only
 * cards whose SyncStatus is not Completed are loaded.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;
using ralnoTia.Common;
using ralnoTia.Entity.Sync;
using ralnoTia.Entity.Common;
using ralnoTia.Sync.Interfaces;
using ralnoTia.Sync.Models;
using ralnoTia.Sync.Repositories;
using uServe.Utils;
using ralnoTia.Entity.SystemSetting;

namespace ralnoTia.Sync.Services
{
    public class GiftCardSyncService : BaseSyncService<GiftCards, GiftCardCloudModel>
    {
        public GiftCardSyncService(
            ISyncRepository syncRepository,
            ICloudSyncClient<GiftCards, GiftCardCloudModel> cloudClient)
            : base(syncRepository, cloudClient)
        {
        }

        protected override async Task<GiftCardCloudModel> TransformToCloudModel(GiftCards giftCard, SyncRecord sync)
        {
            // For DELETE operations, create minimal model
            if (sync.Operation == SyncOperation.Delete)
            {
                return CreateDeleteCloudModel(sync);
            }

            // Get current cloud settings
            var cloudSettings = MySqlORM.DB.Select<SystemCloudSettings>().First();

            // Parse payload (might contain transaction-specific info)
            var payloadObj = JsonConvert.DeserializeObject<dynamic>(sync.Payload);

            // Create cloud model
            var cloudModel = new GiftCardCloudModel
            {
                Id = giftCard.Id.ToString(),
                CardNumber = giftCard.Card, // Card number
                Balance = payloadObj.Amount,
                IsReloadable = true, // Default value
                Name = giftCard.Name,
                PhoneNumber = giftCard.Phone,
                Pin = giftCard.Pin,
                Status = giftCard.Status ?? 1,
                Type = giftCard.Type ?? 1, // Default type
                ExpiryDate = giftCard.Expired, // Expired date
                UpdatedAt = giftCard.UpdatedAt,
                MerchantId = cloudSettings.MerchantId, // From cloud settings
                StoreId = cloudSettings.StoreId, // From cloud settings
                IsIssued = true, // Default value
                IssueDate = giftCard.CreatedAt, // Created date
                CloudId = sync.CloudId
            };
            return cloudModel;
        }

        /// <summary>
        /// The entity id must parse as uint, or uint.Parse throws. A card already marked Completed
        /// is filtered out and not returned.
        /// </summary>
        protected override async Task<GiftCards> LoadEntity(string entityId)
        {
            // Load with all navigation properties for complete sync
            return await Task.FromResult(MySqlORM.DB.Select<GiftCards>().Where(g => g.Id == uint.Parse(entityId)&&g.SyncStatus!=SyncStatus.Completed).First());
        }
    }
}
