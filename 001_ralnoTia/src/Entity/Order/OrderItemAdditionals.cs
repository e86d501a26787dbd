/*
 * Describes one row of order_items_additionals, an extra attached to an order item, for FreeSql
 * and opt-in Newtonsoft JSON. Each row points back to its parent through ParentId, which
 * OrderItems.Additionals matches against OrderItems.Id, and it also carries its own OrderId and
 * ItemId. Two language lists travel only in JSON, and CompareTo lets a list of these be put in
 * order by Sort.
 */
using FreeSql.DataAnnotations;
using FreeSql.Extensions.JsonMap;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using ralnoTia.Entity.Common;

namespace ralnoTia.Entity.Order
{
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "order_items_additionals")]
    public class OrderItemAdditionals : IComparable<OrderItemAdditionals>
    {
        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "id", IsPrimary = true, DbType = "int unsigned", IsIdentity = true)]
        public uint Id { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "item_id", DbType = "int unsigned")]
        public uint ItemId { get; set; }

        /// <summary>
        /// Unlike the other ids, this is a signed, nullable int, so a row can hold no value here at
        /// all.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "extra_id", DbType = "int")]
        public int? ExtraId { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "item_name", DbType = "varchar(145)")]
        public string ItemName { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "item_type", DbType = "tinyint")]
        public sbyte? ItemType { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "item_property", DbType = "tinyint")]
        public sbyte? ItemProperty { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "tag", DbType = "varchar(245)")]
        public string Tag { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "tag_method", DbType = "tinyint")]
        public sbyte? TagMethod { set; get; }

        /// <summary>
        /// With no DbType given, FreeSql picks its default column type for decimal. The same holds
        /// for Price, RegularPrice, Tax and Total.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "tag_price")]
        public decimal? TagPrice { set; get; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "notes", DbType = "varchar(245)")]
        public string Notes { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "order_id", DbType = "int unsigned")]
        public uint OrderId { get; set; }

        /// <summary>
        /// Holds the Id of the OrderItems row this extra belongs to, and OrderItems.Additionals
        /// loads by this value.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "parent_id", DbType = "int unsigned")]
        public uint ParentId { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "price")]
        public decimal Price { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "regular_price")]
        public decimal? RegularPrice { set; get; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "quantity", DbType = "int")]
        public int Quantity { set; get; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "sort", DbType = "int unsigned")]
        public uint Sort { set; get; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "tax")]
        public decimal? Tax { set; get; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "total")]
        public decimal Total { set; get; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "printer", DbType = "varchar(45)")]
        public string Printer { set; get; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "underline", DbType = "tinyint unsigned")]
        public byte? Underline { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "status", DbType = "tinyint")]
        public sbyte Status { get; set; }

        /// <summary>
        /// These are nullable here, unlike in OrderItems, so they stay null until a row is read
        /// back. FreeSql never writes them, because CanInsert and CanUpdate are false.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        public DateTime? CreatedAt { get; set; }

        [Newtonsoft.Json.JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// 多语言
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        [Column(IsIgnore = true)]
        public List<LanguageList> Language { get; set; }

        /// <summary>
        /// 多语言
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        [Column(IsIgnore = true)]
        public List<LanguageList> TagLanguage { get; set; }

        /// <summary>
        /// Orders only by Sort, ascending: an item with Sort 2 compared against one with Sort 5
        /// gives a negative result, so it comes first. Equal Sort values return 0, and List.Sort is
        /// not stable, so ties may come out in any order. Passing null throws, since other.Sort is
        /// read without a check.
        /// </summary>
        public int CompareTo(OrderItemAdditionals other)
        {
            if (Sort != other.Sort)
                return Sort.CompareTo(other.Sort);
            return 0;
        }
    }
}
