/*
 * An addon under an item additional, with an Action code, Amount, Key, Name, a string ParentId and
 * a Status. The timestamps are nullable, so an unset time stays null.
 */
using System;

namespace ralnoTia.Models.SyncOrder
{
    public class MerchantStoreOrderItemAdditionalAddonsModel
    {

        public string Id { get; set; }
        public sbyte Action { get; set; }
        public decimal Amount { get; set; }
        public string Key { get; set; }
        public string Name { get; set; }
        public string ParentId { get; set; }
        public sbyte Status { get; set; }
        public DateTime? CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }


    }
}
