/*
 * Maps a local order row to the cloud order model. A delete sends only the sync record's cloud id
 * with status -1. Otherwise the order's fields are copied one to one, with the merchant and store
 * ids taken from settings read once when the service is created.
 */
using System.Linq;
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
    /// <summary>
    /// Order同步服务
    /// </summary>
    public class OrderSyncService : BaseSyncService<OrderLists, OrderCloudModel>
    {
        /// <summary>
        /// Settings are held for the life of the instance and supply MerchantId and StoreId on
        /// every non-delete transform.
        /// </summary>
        private readonly SystemCloudSettings _cloudSettings;
        public OrderSyncService(
            ISyncRepository syncRepository, 
            ICloudSyncClient<OrderLists, OrderCloudModel> cloudClient) 
            : base(syncRepository, cloudClient)
        {
            _cloudSettings = MySqlORM.DB.Select<SystemCloudSettings>().First();
        }

        protected override async Task<OrderCloudModel> TransformToCloudModel(OrderLists order, SyncRecord sync)
        {
            // A delete does not read the order row, which may already be gone.
            if (sync.Operation == SyncOperation.Delete)
            {
                // Status -1 is the only signal of deletion; the other fields stay at their
                // defaults.
                return new OrderCloudModel
                {
                    Id = sync.CloudId,
                    CloudId = sync.CloudId,
                    Status = -1  // -1表示要删除
                };
            }

            // Id is the local id as text. Unlike the clock-in service, this model always sends an
            // empty IdempotencyKey instead of the sync record's key.
            return new OrderCloudModel
            {
                Id = order.Id.ToString(),
                CloudId = order.CloudId,
                OrderDate = order.OrderDate,
                CheckIn = order.CheckIn,
                CheckOut = order.CheckOut,
                TicketNum = order.TicketNum,
                Subtotal = order.Subtotal,
                Tax = order.Tax,
                Total = order.Total,
                Tips = order.Tips,
                Gratuity = order.Gratuity,
                OrderDiscount = order.OrderDiscount,
                ItemDiscount = order.ItemDiscount,
                ServiceFee = order.ServiceFee,
                DeliveryFee = order.DeliveryFee,
                Notes = order.Notes,
                PrivateNotes = order.PrivateNotes,
                OrderType = order.OrderType,
                Status = order.Status,
                PaymentStatus = order.PaymentStatus,
                TableTag = order.TableTag,
                CustomerTag = order.CustomerTag,
                CustomerAddress = order.CustomerAddress,
                ServerTag = order.ServerTag,
                Station = order.Station,
                StationId = order.StationId,
                ShiftId = order.ShiftId,
                MerchantId = _cloudSettings.MerchantId,
                StoreId = _cloudSettings.StoreId,
                IdempotencyKey = ""
            };
        }
    }
} 
