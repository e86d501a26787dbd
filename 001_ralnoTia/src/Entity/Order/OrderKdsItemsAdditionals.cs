/*
 * Maps one extra attached to a ticket item in order_kds_items_additionals. The row carries KdsId,
 * OrderId and ParentId. OrderKdsItems loads these rows by matching ParentId to its own Id, so
 * ParentId must hold the item's Id for the extra to appear under that item. Language is ignored by
 * FreeSql and only travels in JSON.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using ralnoTia.Entity.Common;

namespace ralnoTia.Entity.Order
{
    [JsonObject(MemberSerialization.OptIn), Table(Name = "order_kds_items_additionals")]
    public class OrderKdsItemsAdditionals
    {
        /// <summary>
        /// Identity key assigned by the database on insert.
        /// </summary>
        [JsonProperty, Column(Name = "id", DbType = "bigint unsigned", IsPrimary = true, IsIdentity = true)]
        public ulong Id { get; set; }

        /// <summary>
        /// Up to 100 characters; null when unset.
        /// </summary>
        [JsonProperty, Column(Name = "item_name", DbType = "varchar(100)")]
        public string ItemName { get; set; }

        /// <summary>
        /// 费用
        /// </summary>
        [JsonProperty, Column(Name = "item_price")]
        public decimal? ItemPrice { get; set; }

        /// <summary>
        /// MENU表中的ID
        /// </summary>
        [JsonProperty, Column(Name = "item_id", DbType = "int unsigned")]
        public uint ItemId { get; set; }


        /// <summary>
        /// Non-nullable, so it is written as 0 when the caller never sets it.
        /// </summary>
        [JsonProperty, Column(Name = "order_item_id", DbType = "int unsigned")]
        public uint OrderItemId { get; set; }


        /// <summary>
        /// 类型：0=料,1=agree,2=不agree
        /// </summary>
        [JsonProperty, Column(Name = "item_type", DbType = "tinyint")]
        public sbyte? ItemType { get; set; }


        /// <summary>
        /// 为表 order_kds 中的 id
        /// </summary>
        [JsonProperty, Column(Name = "kds_id", DbType = "bigint unsigned")]
        public ulong? KdsId { get; set; }

        /// <summary>
        /// 订单Id
        /// </summary>
        [JsonProperty, Column(Name = "order_id", DbType = "bigint unsigned")]
        public ulong? OrderId { get; set; }

        /// <summary>
        /// 为为kds中的ID，order_kds
        /// </summary>
        [JsonProperty, Column(Name = "parent_id", DbType = "bigint unsigned")]
        public ulong? ParentId { get; set; }

        /// <summary>
        /// Free text up to 45 characters.
        /// </summary>
        [JsonProperty, Column(Name = "tag", DbType = "varchar(45)")]
        public string Tag { get; set; }

        /// <summary>
        /// Stored as text up to 100 characters, like PrinterId on the item rows.
        /// </summary>
        [JsonProperty, Column(Name = "printer_id", DbType = "varchar(100)")]
        public string PrinterId { get; set; }

        /// <summary>
        /// Unlike OrderKdsItems, which starts at 1, this has no initializer, so a new extra starts
        /// at quantity 0 unless it is set.
        /// </summary>
        [JsonProperty, Column(Name = "quantity", DbType = "int")]
        public int Quantity { get; set; }

        /// <summary>
        /// Signed tinyint and nullable; null means no status was written.
        /// </summary>
        [JsonProperty, Column(Name = "status", DbType = "tinyint")]
        public sbyte? Status { get; set; }

        /// <summary>
        /// The database fills both timestamps; they are left out of INSERT and UPDATE.
        /// </summary>
        [JsonProperty, Column(Name = "created_at", DbType = "timestamp", CanInsert = false, CanUpdate = false)]
        public DateTime CreatedAt { get; set; }

        [JsonProperty, Column(Name = "updated_at", DbType = "timestamp", CanInsert = false, CanUpdate = false)]
        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// 多语言
        /// </summary>
        [JsonProperty, Column(IsIgnore = true)]
        public List<LanguageList> Language { get; set; }

    }
}
