/*
 * One line of a synced order: item and category ids and names, sku, price, quantity, amount, note,
 * status and optional weight. It also holds a list of Additionals, each holding Addons, which
 * gives three nesting levels: items, additionals and addons.
 */
using System;
using System.Collections.Generic;

namespace ralnoTia.Models.SyncOrder
{
    public class MerchantStoreOrderItemsModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public decimal Amount { get; set; }
        public string ItemId { get; set; }
        public string Sku { get; set; }
        /// <summary>
        /// ItemType is sbyte? here but non-nullable on additionals, so copying it down a level
        /// needs a null check or a default value.
        /// </summary>
        public sbyte? ItemType { get; set; }
        public decimal Price { get; set; }
        public int Quantity { get; set; }
        public string Note { get; set; }
        public sbyte Status { get; set; }
        public decimal? Weight { get; set; }
        public string CategoryId { get; set; }
        public string CategoryName { get; set; }
        public DateTime? CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public List<MerchantStoreOrderItemAdditionalsModel> Additionals { get; set; }
    }
}
