/*
 * Describes one row of order_items, a line on an order, for FreeSql and opt-in Newtonsoft JSON.
 * Beside the stored columns it declares five navigation members, which FreeSql fills only when a
 * query includes them. Extras come from order_items_additionals by ParentId, MenuItemToPrinters
 * and MenuCategoriesToItems rows come by ItemId, and split-list and void records come by this
 * row's Id. IsNewPacker and Language are kept out of the table with IsIgnore but still go into
 * JSON.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Menus;

namespace ralnoTia.Entity.Order
{
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "order_items")]
    public class OrderItems
    {
        /// <summary>
        /// Database-assigned identity, and the key that Additionals, OrderSplitItemList and
        /// VoidItem match against.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "id", IsPrimary = true, DbType = "int unsigned", IsIdentity = true)]
        public uint Id { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "course")]
        public int Course { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "is_discountable")]
        public sbyte? IsDiscountable { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "discount")]
        public decimal Discount { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "discount_tag", DbType = "varchar(245)")]
        public string DiscountTag { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "discount_name", DbType = "varchar(145)")]
        public string DiscountName { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "item_id", DbType = "int unsigned")]
        public uint ItemId { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "item_name", DbType = "varchar(145)")]
        public string ItemName { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "item_type", DbType = "tinyint")]
        public sbyte? ItemType { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "menu_type", DbType = "int unsigned")]
        public uint? MenuType { set; get; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "kds_status", DbType = "tinyint")]
        public byte? KdsStatus { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "printer", DbType = "varchar(45)")]
        public string Printer { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "togo", DbType = "tinyint")]
        public byte? Togo { set; get; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "notes", DbType = "varchar(245)")]
        public string Notes { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "order_id", DbType = "int unsigned")]
        public uint OrderId { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "price")]
        public decimal Price { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "unit_price")]
        public decimal UnitPrice { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "regular_price")]
        public decimal? RegularPrice { set; get; }

        /// <summary>
        /// Tax is non-nullable here but nullable on OrderItemAdditionals, so an order line always
        /// carries a value, zero by default.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "tax")]
        public decimal Tax { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "tax_rate")]
        public decimal TaxRate { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "tax_name", DbType = "varchar(45)")]
        public string TaxName { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "quantity", DbType = "int")]
        public int Quantity { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "scheduled_send", DbType = "tinyint")]
        public sbyte ScheduledSend { get; set; }

        /// <summary>
        /// Has no CanInsert or CanUpdate limit, so unlike the two audit timestamps below, it is
        /// written from code.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "scheduled_time", DbType = "timestamp")]
        public DateTime? ScheduledTime { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "seat", DbType = "int")]
        public int? Seat { get; set; }

        /// <summary>
        /// Starts as null rather than 0, so an item that was never given a value can be told apart
        /// from one with Sort 0.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "sort", DbType = "int unsigned")]
        public uint? Sort { get; set; } = null;

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "total")]
        public decimal Total { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "underline", DbType = "tinyint")]
        public byte? Underline { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "tax_include")]
        public sbyte? TaxInclude { set; get; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "force_modify")]
        public sbyte ForceModify { set; get; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "is_buffet")]
        public sbyte IsBuffet { set; get; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "is_force_tax")]
        public sbyte IsForceTax { set; get; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "status", DbType = "tinyint")]
        public sbyte Status { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "operator_id", DbType = "int unsigned")]
        public uint OperatorId { get; set; }

        /// <summary>
        /// Both timestamps are excluded from INSERT and UPDATE, so their values come from the
        /// database. Being non-nullable, they read DateTime.MinValue on an object that was built in
        /// code and never loaded.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        public DateTime CreatedAt { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        public DateTime UpdatedAt { get; set; }

        /// <summary>
        /// Not a column: it exists only in memory and in JSON, and it defaults to false.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        [Column(IsIgnore = true)]
        public bool IsNewPacker { get; set; } = false;

        [Newtonsoft.Json.JsonProperty]
        [Column(IsIgnore = true)]
        public List<LanguageList> Language { get; set; }


        /// <summary>
        /// FreeSql loads the OrderItemAdditionals rows whose ParentId equals this Id.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        [Navigate("ParentId")]
        public List<OrderItemAdditionals> Additionals { get; set; }

        /// <summary>
        /// TempPrimary makes FreeSql join on this row's ItemId instead of its primary key. Every
        /// MenuItemToPrinters row with the same ItemId is attached, so order lines for the same
        /// menu item get the same set.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        [Navigate("ItemId", TempPrimary = "ItemId")]
        public List<MenuItemToPrinters> ITP { get; set; }

        /// <summary>
        /// A single object, not a list: FreeSql matches OrderSplitItemLists.OrderItemId to this
        /// row's Id.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        [Navigate("Id", TempPrimary = "OrderItemId")]
        public OrderSplitItemLists OrderSplitItemList { get; set; }

        /// <summary>
        /// Joined like ITP, on ItemId rather than on Id.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        [Navigate("ItemId", TempPrimary = "ItemId")]
        public List<MenuCategoriesToItems> CategoriesToItems { get; set; }


        /// <summary>
        /// Matched like OrderSplitItemList, by OrderVoidLists.OrderItemId against this Id.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        [Navigate("Id", TempPrimary = "OrderItemId")]
        public OrderVoidLists VoidItem { get; set; }
    }
}
