/*
 * The operator who handled a synced order: a record Id, the operator's id and name, and nullable
 * timestamps.
 */
using System;

namespace ralnoTia.Models.SyncOrder
{
    public class MerchantStoreOrderOperatorsModel
    {
        public string Id { get; set; }
        public string OperatorId { get; set; }
        public string OperatorName { get; set; }
        public DateTime? CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }

    }
}
