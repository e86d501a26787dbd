/*
 * Gratuity on a synced order, shaped like the fee and tip models: Id, Amount, Key, Status and
 * nullable timestamps.
 */
using System;

namespace ralnoTia.Models.SyncOrder
{
    public class MerchantStoreOrderGratuityModel
    {
        public string Id { get; set; }
        public decimal Amount { get; set; }
        public string Key { get; set; }
        public sbyte Status { get; set; }
        public DateTime? CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }
    }
}
