/*
 * Builds the cloud model for an order payment. Deletes send only the cloud id and a status of -1.
 * Other records resolve the parent order's cloud id, copy the amounts and card details, and stamp
 * the merchant and store ids from cloud settings loaded once at construction.
 */
using System;
using uServe.Utils;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Sync;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Sync.Interfaces;
using ralnoTia.Sync.Models;
using ralnoTia.Sync.Repositories;
using System.Threading.Tasks;

namespace ralnoTia.Sync.Services
{
    public class OrderPaymentSyncService : BaseSyncService<OrderPayments, OrderPaymentCloudModel>
    {
        private readonly SystemCloudSettings _cloudSettings;
        public OrderPaymentSyncService(
            ISyncRepository syncRepository,
            ICloudSyncClient<OrderPayments, OrderPaymentCloudModel> cloudClient)
            : base(syncRepository, cloudClient)
        {
            _cloudSettings = MySqlORM.DB.Select<SystemCloudSettings>().First();
        }

        protected override async Task<OrderPaymentCloudModel> TransformToCloudModel(OrderPayments payment, SyncRecord sync)
        {
            if (sync.Operation == SyncOperation.Delete)
            {
                // All other fields keep their defaults; the cloud side is told to delete through
                // the status value alone.
                return new OrderPaymentCloudModel
                {
                    Id = sync.CloudId,
                    CloudId = sync.CloudId,
                    Status = -1  // -1表示要删除
                };
            }
            
            // The cloud model's OrderId holds the parent order's cloud id, not the local id. It
            // stays null when OrderId is 0, when the order isn't found, or when the order has no
            // cloud id yet.
            string orderCloudId = null;
            if (payment.OrderId != 0)
            {
                // Task.Run moves this blocking query onto a thread-pool thread so the await has
                // real work to wait on.
                var order = await Task.Run(() => MySqlORM.DB.Select<OrderLists>().Where(o => o.Id == payment.OrderId).First());
                if (order != null && !string.IsNullOrEmpty(order.CloudId))
                {
                   orderCloudId = order.CloudId;
                }
                else
                {
                    // This is only logged at Info level, and the payment is still sent with a null
                    // OrderId.
                    Logger.Info($"Order {payment.OrderId} not found or has no cloud ID. Payment sync might fail.");
                }
            }
            
            // Amount is taken from ApprovedAmount and ServiceFee null becomes 0. TransactionDate
            // is the row's CreatedAt. BatchId is the local batch id as text.
            return new OrderPaymentCloudModel
            {
                Id = payment.Id.ToString(),
                CloudId = payment.CloudId,
                OrderId = orderCloudId,
                Amount = payment.ApprovedAmount,
                Tips = payment.Tips,
                Change = payment.Change,
                Tax = payment.Tax,
                ServiceFee = payment.ServiceFee ?? 0,
                DeliveryFee = payment.DeliveryFee,
                Discount = payment.Discount,
                Gratuity = payment.Gratuity,
                Cdp = payment.Cdp,
                CardNum = payment.CardNum,
                CardType = payment.CardType,
                CardHolder = payment.CardHolder,
                CardTag = payment.CardTag,
                AuthCode = payment.AuthCode,
                RefNum = payment.RefNum,
                EcrRefNum = payment.EcrRefNum,
                PaymentMethod = payment.PaymentMethod,
                Status = payment.Status,
                TransactionDate = payment.CreatedAt, // 交易日期
                MerchantId = _cloudSettings.MerchantId,
                StoreId = _cloudSettings.StoreId,
                BatchId = payment.BatchId.ToString()
            };
        }
    }
} 
