/*
 * Maps one item line of a ticket in order_kds_items. Each row is linked upward to OrderKds through
 * KdsId and downward to its extras through the Additionals navigation. New instances start with
 * Quantity 1, UnitPrice 0, Togo 0 and Course 0, so an insert that leaves these unset writes those
 * values rather than nulls. Language is marked IsIgnore, so FreeSql neither reads nor writes it,
 * yet it is still serialized to JSON and must be filled by the caller before output.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using ralnoTia.Entity.Common;

namespace ralnoTia.Entity.Order
{
    /// <summary>
    /// ItemId and OrderItemId are non-nullable uint, so either one is written as 0 when the caller
    /// does not set it.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn), Table(Name = "order_kds_items")]
    public class OrderKdsItems
    {
        /// <summary>
        /// Identity key; OrderKdsItemsAdditionals rows point at it through their ParentId.
        /// </summary>
        [JsonProperty, Column(Name = "id", DbType = "bigint unsigned", IsPrimary = true, IsIdentity = true)]
        public ulong Id { get; set; }

        /// <summary>
        /// MENU表中的菜名
        /// </summary>
        [JsonProperty, Column(Name = "item_name", DbType = "varchar(100)")]
        public string ItemName { get; set; }

        /// <summary>
        /// MENU表中的售价
        /// </summary>
        [JsonProperty, Column(Name = "item_price")]
        public decimal?ItemPrice { get; set; }


        /// <summary>
        /// 菜单原价
        /// </summary>
        [JsonProperty, Column(Name = "unit_price")]
        public decimal UnitPrice { get; set; } = 0;


        /// <summary>
        /// order_items中的Id，
        /// </summary>
        [JsonProperty, Column(Name = "item_id", DbType = "int unsigned")]
        public uint ItemId { get; set; }


        /// <summary>
        /// 0=普通菜单，1=自选，2=优惠
        /// </summary>
        [JsonProperty, Column(Name = "item_type", DbType = "tinyint")]
        public sbyte? ItemType { get; set; }


        /// <summary>
        /// 为表 order_kds 中的 id
        /// </summary>
        [JsonProperty, Column(Name = "kds_id", DbType = "bigint unsigned")]
        public ulong? KdsId { get; set; }

        /// <summary>
        /// Kept as text up to 100 characters, not as a numeric id.
        /// </summary>
        [JsonProperty, Column(Name = "printer_id", DbType = "varchar(100)")]
        public string PrinterId { get; set; }

        /// <summary>
        /// 订单Id
        /// </summary>
        [JsonProperty, Column(Name = "order_id", DbType = "bigint unsigned")]
        public ulong? OrderId { get; set; }


        /// <summary>
        /// order_items中的Id，
        /// </summary>
        [JsonProperty, Column(Name = "order_item_id", DbType = "int unsigned")]
        public uint OrderItemId { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        [JsonProperty, Column(Name = "notes", DbType = "varchar(245)")]
        public string Notes { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        [JsonProperty, Column(Name = "status", DbType = "tinyint")]
        public sbyte? Status { get; set; }

        /// <summary>
        /// 线上上是 外卖  dinein  self
        /// </summary>
        [JsonProperty, Column(Name = "togo", DbType = "tinyint")]
        public byte? Togo { get; set; } = 0;

        /// <summary>
        /// Set by the database and excluded from INSERT and UPDATE.
        /// </summary>
        [JsonProperty, Column(Name = "created_at", DbType = "timestamp", CanInsert = false, CanUpdate = false)]
        public DateTime CreatedAt { get; set; }

        [JsonProperty, Column(Name = "updated_at", DbType = "timestamp", CanInsert = false, CanUpdate = false)]
        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// 默认1
        /// </summary>
        [JsonProperty, Column(Name = "quantity", DbType = "int")]
        public int Quantity { get; set; } = 1;


        /// <summary>
        /// 多语言
        /// </summary>
        [JsonProperty, Column(IsIgnore = true)]
        public List<LanguageList> Language { get; set; }


        /// <summary>
        /// FreeSql fills this list with order_kds_items_additionals rows whose ParentId equals this
        /// item's Id, and only when the query includes the navigation.
        /// </summary>
        [JsonProperty, Navigate(nameof(OrderKdsItemsAdditionals.ParentId))]
        public List<OrderKdsItemsAdditionals> Additionals { get; set; }

        /// <summary>
        /// 上菜课程顺序 0 = 默认无顺序
        /// </summary>
        [JsonProperty, Column(Name = "course")]
        public int Course { get; set; } = 0;
    }
}
