/*
 * Maps a row of order_split_items, which records how one order item is shared across a split bill.
 * The key is composite: OrderId, OrderItemId and SplitId together identify a row. The same item
 * can therefore appear once in each split of the same order. Item is a navigation that FreeSql
 * fills through OrderItemId. Language is ignored by FreeSql and serialized only to JSON.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using ralnoTia.Entity.Common;

namespace ralnoTia.Entity.Order
{
    [JsonObject(MemberSerialization.OptIn), Table(Name = "order_split_items")]
    public class OrderSplitItemLists
    {

        /// <summary>
        /// First of three primary key columns; none of them is an identity, so the caller must
        /// supply every part before inserting.
        /// </summary>
        [JsonProperty, Column(Name = "order_id", DbType = "int unsigned", IsPrimary = true)]
        public uint? OrderId { get; set; }


        /// <summary>
        /// Second key column, and also the key used by both Item and Items.
        /// </summary>
        [JsonProperty, Column(Name = "order_item_id", DbType = "int unsigned", IsPrimary = true)]
        public uint OrderItemId { get; set; }
        /// <summary>
        /// Third key column; two rows for the same order and item differ only by this value.
        /// </summary>
        [JsonProperty, Column(Name = "split_id", DbType = "int unsigned", IsPrimary = true)]
        public uint? SplitId { get; set; }



        [JsonProperty, Column(Name = "split_total", DbType = "int unsigned")]
        public uint? SplitTotal { get; set; }


        /// <summary>
        /// Unsigned on the C# side, so it cannot hold a negative quantity.
        /// </summary>
        [JsonProperty, Column(Name = "quantity", DbType = "int")]
        public uint Quantity { get; set; }

        /// <summary>
        /// Nullable, so an unset amount is stored as null rather than 0.
        /// </summary>
        [JsonProperty, Column(Name = "amount")]
        public decimal? Amount { get; set; }

        /// <summary>
        /// Up to 45 characters of text.
        /// </summary>
        [JsonProperty, Column(Name = "tax_name", DbType = "varchar(45)")]
        public string TaxName { get; set; }

        /// <summary>
        /// Signed tinyint; null when unset.
        /// </summary>
        [JsonProperty, Column(Name = "type", DbType = "tinyint")]
        public sbyte? Type { get; set; }


        [JsonProperty, Column(Name = "splits", DbType = "int unsigned")]
        public uint? Splits { get; set; }

        /// <summary>
        /// 1 = 已结
        /// </summary>
        [JsonProperty, Column(Name = "status", DbType = "tinyint")]
        public sbyte? Status { get; set; }

        /// <summary>
        /// The database fills both timestamps; they are never part of INSERT or UPDATE.
        /// </summary>
        [JsonProperty, Column(Name = "created_at", DbType = "timestamp", CanInsert = false, CanUpdate = false)]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Unlike most entities here, UpdatedAt is non-nullable, so an unread value defaults to
        /// DateTime.MinValue.
        /// </summary>
        [JsonProperty, Column(Name = "updated_at", DbType = "timestamp", CanInsert = false, CanUpdate = false)]
        public DateTime UpdatedAt { get; set; }

        /// <summary>
        /// 多语言
        /// </summary>
        [JsonProperty, Column(IsIgnore = true)]
        public List<LanguageList> Language { get; set; }

        /// <summary>
        /// 映射
        /// </summary>
        [JsonProperty, Navigate(nameof(OrderItemId))]
        public OrderItems Item { get; set; }


        /// <summary>
        /// 映射
        /// </summary>
        [JsonProperty, Navigate(nameof(OrderItemId))]
        public List<OrderItems> Items { get; set; }
    }
}
