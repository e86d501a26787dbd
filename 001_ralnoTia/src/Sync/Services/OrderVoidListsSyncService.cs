/*
 * Converts a local void record into its cloud model. Deletes use the base helper. Other records
 * send their ids as text and add merchant and store ids read from cloud settings during that call.
 */
using System;
using System.Threading.Tasks;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Sync;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Sync.Interfaces;
using ralnoTia.Sync.Models;
using ralnoTia.Sync.Repositories;

namespace ralnoTia.Sync.Services
{
    public class OrderVoidListsSyncService : BaseSyncService<OrderVoidLists, OrderVoidCloudModel>
    {
        public OrderVoidListsSyncService(
            ISyncRepository syncRepository,
            ICloudSyncClient<OrderVoidLists, OrderVoidCloudModel> cloudClient)
            : base(syncRepository, cloudClient)
        {
        }

        protected override async Task<OrderVoidCloudModel> TransformToCloudModel(OrderVoidLists orderVoid, SyncRecord sync)
        {
            if (sync.Operation == SyncOperation.Delete)
            {
                return CreateDeleteCloudModel(sync);
            }
            
            // Unlike the other services, settings are read on every non-delete transform, so
            // changes made after the service was built are picked up.
            var cloudSettings = MySqlORM.DB.Select<SystemCloudSettings>().First();
            
            // The numeric ids are sent as text. A null OperatorId stays null through ?. and a null
            // Notes becomes an empty string.
            return new OrderVoidCloudModel
            {
                Id = orderVoid.Id.ToString(),
                Type = orderVoid.Type,
                OrderId = orderVoid.OrderId.ToString(),
                OrderItemId = orderVoid.OrderItemId.ToString(),
                ItemId = orderVoid.ItemId.ToString(),
                Quantity = orderVoid.Quantity,
                OperatorId = orderVoid.OperatorId?.ToString(),
                Notes = orderVoid.Notes ?? string.Empty,
                CreatedAt = orderVoid.CreatedAt,
                UpdatedAt = orderVoid.UpdatedAt,
                MerchantId = cloudSettings.MerchantId,
                StoreId = cloudSettings.StoreId,
                CloudId = orderVoid.CloudId
            };
        }
    }
}
