/*
 * One fee on a synced order: a string Id, a decimal Amount, a Key, a Status code and nullable
 * created and updated times.
 */
using System;

namespace ralnoTia.Models.SyncOrder
{
    public class MerchantStoreOrderFeesModel
    {
        public string Id { get; set; }
        public decimal Amount { get; set; }
        public string Key { get; set; }
        public sbyte Status { get; set; }
        public DateTime? CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }

    }
}
