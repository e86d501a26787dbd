/*
 * A tip linked to a transaction and an order by string ids, with merchant and store ids, a
 * nullable Amount and tender type, a tender name and timestamps.
 */
using System;

namespace ralnoTia.Models.SyncOrderPayment
{
    public class MerchantStoreTransactionTipModel
    {
        public string Id { get; set; }
        public string MerchantId { get; set; }
        public string StoreId { get; set; }
        public string OrderId { get; set; }
        public decimal? Amount { get; set; }
        /// <summary>
        /// TenderType is sbyte? here but short? on the transaction. sbyte widens to short
        /// implicitly, so comparing the two needs no cast.
        /// </summary>
        public sbyte? TenderType { get; set; }
        public string TenderTypeName { get; set; }
        public string TransactionId { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }
    }
}
