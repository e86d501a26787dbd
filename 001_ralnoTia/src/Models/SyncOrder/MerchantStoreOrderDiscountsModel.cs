/*
 * One discount on a synced order: a string Id, an Amount, a Key, a Name, a Status code and
 * nullable created and updated times.
 */
using System;

namespace ralnoTia.Models.SyncOrder
{
    public class MerchantStoreOrderDiscountsModel
    {
        public string Id { get; set; }
        public decimal Amount { get; set; }
        public string Key { get; set; }
        public string Name { get; set; }
        public sbyte Status { get; set; }
        public DateTime? CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }

    }
}
