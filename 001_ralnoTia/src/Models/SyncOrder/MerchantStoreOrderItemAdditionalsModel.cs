/*
 * An additional under an order item, with its own item id, type, price, quantity, amount and
 * status, an optional Weight, and its own Addons list. Weight is decimal?, so null means no weight
 * was given, not a weight of zero.
 */
using System;
using System.Collections.Generic;

namespace ralnoTia.Models.SyncOrder
{
    public class MerchantStoreOrderItemAdditionalsModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public decimal Amount { get; set; }
        public string ItemId { get; set; }
        public sbyte ItemType { get; set; }
        public string ParentId { get; set; }
        public decimal Price { get; set; }
        public int Quantity { get; set; }
        public sbyte Status { get; set; }
        public decimal? Weight { get; set; }
        public DateTime? CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }
        /// <summary>
        /// Addons has no initializer, so it is null until assigned. Check it before iterating.
        /// </summary>
        public List<MerchantStoreOrderItemAdditionalAddonsModel> Addons { get; set; }
    }
}
