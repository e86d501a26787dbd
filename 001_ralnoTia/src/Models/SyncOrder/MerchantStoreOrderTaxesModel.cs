/*
 * A tax entry on a synced order: Amount and Rate as decimals, an item id, a nullable item type, a
 * status, a name and timestamps.
 */
using System;

namespace ralnoTia.Models.SyncOrder
{
    public class MerchantStoreOrderTaxesModel
    {

        public string Id { get; set; }
        public decimal Amount { get; set; }
        public string ItemId { get; set; }
        public sbyte? ItemType { get; set; }
        public decimal Rate { get; set; }
        public sbyte Status { get; set; }
        public string Name { get; set; }
        public DateTime? CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }

    }
}
