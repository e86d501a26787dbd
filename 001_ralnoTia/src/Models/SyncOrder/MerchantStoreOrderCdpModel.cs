/*
 * Records an amount with its merchant, store and order ids plus sbyte type and status codes;
 * CreatedAt is required while UpdatedAt is nullable.
 */
using System;

namespace ralnoTia.Models.SyncOrder
{
    public class MerchantStoreOrderCdpModel
    {
        public string Id { get; set; }

        public string MerchantId { get; set; }

        public string StoreId { get; set; }

        public string OrderId { get; set; }

        public decimal Amount { get; set; }

        public sbyte Type { get; set; }

        public sbyte Status { get; set; }

        public DateTime CreatedAt { get; set; }

        public DateTime? UpdatedAt { get; set; }
    }
}
