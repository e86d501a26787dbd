/*
 * An order type tag: an sbyte Type and a Name, with a nullable Status, unlike the non-nullable
 * Status on its sibling models.
 */
using System;

namespace ralnoTia.Models.SyncOrder
{
    public class MerchantStoreOrderTypesModel
    {
        public string Id { get; set; }
        public sbyte Type { get; set; }
        public string Name { get; set; }
        public sbyte? Status { get; set; }
        public DateTime? CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }
    }
}
