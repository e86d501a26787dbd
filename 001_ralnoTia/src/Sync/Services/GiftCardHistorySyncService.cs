/*
 * Maps a gift card history row to a cloud transaction that points at its parent card by that
 * card's cloud id. For deletes, the card id is resolved from the reloaded entity or the passed
 * history, and the method does not fail. For other operations, it needs a CardId and a parent card
 * that already has a cloud id. Otherwise it logs and throws InvalidOperationException, so no
 * transaction goes up before its card. Merchant and store ids are read from settings on every
 * non-delete call.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;
using uServe.Utils;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Entity.Sync;
using ralnoTia.Sync.Interfaces;
using ralnoTia.Sync.Models;
using ralnoTia.Sync.Repositories;

namespace ralnoTia.Sync.Services
{
    public class GiftCardHistorySyncService : BaseSyncService<GiftCardHistories, GiftCardTransactionCloudModel>
    {
        public GiftCardHistorySyncService(
            ISyncRepository syncRepository,
            ICloudSyncClient<GiftCardHistories, GiftCardTransactionCloudModel> cloudClient)
            : base(syncRepository, cloudClient)
        {
        }

        protected override async Task<GiftCardTransactionCloudModel> TransformToCloudModel(GiftCardHistories history, SyncRecord sync)
        {
            // For DELETE operations
            if (sync.Operation == SyncOperation.Delete)
            {
                // Get the cloud ID from the sync record's CloudId field
                var entity = await LoadEntity(sync.EntityId);
                // The row may already be gone, so entity can be null; the card lookup runs only
                // when a CardId is present.
                var cardEntity = entity?.CardId != null ? MySqlORM.DB.Select<GiftCards>().Where(g => g.Id == entity.CardId.Value).First() : null;
                // Fallback order is card cloud id, then the reloaded row's local card id, then the
                // passed history's card id. Example: card 42 with no cloud id gives "42".
                string giftCardId = cardEntity?.CloudId ?? entity?.CardId?.ToString() ?? history.CardId?.ToString();
                return new GiftCardTransactionCloudModel
                {
                    Id = sync.CloudId,
                    GiftCardId = giftCardId,
                    CloudId = sync.CloudId
                };
            }
            // Without a card there is no parent to reference, so the sync of this record stops
            // with an exception.
            if (history.CardId == null)
            {
                Logger.Error("CardId is required for Gift Card Transaction sync");
                throw new InvalidOperationException("CardId is required for Gift Card Transaction sync");
            }
            // Look up the gift card to get its cloud ID
            var giftCard = MySqlORM.DB.Select<GiftCards>().Where(g => g.Id == history.CardId).First();
            // Both a missing card row and an empty cloud id abort, because GiftCardId must be the
            // cloud-side id.
            if (giftCard == null || string.IsNullOrEmpty(giftCard.CloudId))
            {
                Logger.Error($"Gift Card {history.CardId} not synced to cloud");
                throw new InvalidOperationException($"Gift Card {history.CardId} not synced to cloud");
            }

            // Get current cloud settings
            var cloudSettings = MySqlORM.DB.Select<SystemCloudSettings>().First();

            // Id carries the local history id as text, while CloudId carries the row's stored
            // cloud id.
            var cloudModel = new GiftCardTransactionCloudModel
            {
                Id = history.Id.ToString(),
                GiftCardId = giftCard.CloudId, // Use the resolved cloud ID
                TransactionDate = history.CreatedAt,
                Type = history.Type == 1 ? 1 : (history.Type == 2 ? 4 : 1),
                Amount = history.Amount,
                PurchasePrice = history.Price,
                OrderId = history.OrderId?.ToString(),
                PaymentId = history.PaymentId?.ToString(),
                Description = $"Transaction for card {history.Card}",
                MerchantId = cloudSettings.MerchantId, // From cloud settings
                StoreId = cloudSettings.StoreId, // From cloud settings
                CloudId = history.CloudId
            };

            return cloudModel;
        }
    }
}
