/*
 * Maps a row of order_scheduled, keyed by the order it belongs to, with a status and an Items
 * navigation. Items is filled with OrderItems rows whose OrderId equals this key, and only when a
 * query includes it.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ralnoTia.Entity.Order
{
    /// <summary>
    /// 预约单实体类
    /// </summary>
    [JsonObject(MemberSerialization.OptIn), Table(Name = "order_scheduled")]
    public class OrderScheduled
    {

        /// <summary>
        /// 订单Id
        /// </summary>
        [JsonProperty, Column(Name = "order_id", IsPrimary = true)]
        public uint OrderId { get; set; }

        /// <summary>
        /// Signed tinyint; null means no status was written.
        /// </summary>
        [JsonProperty, Column(Name = "status", DbType = "tinyint")]
        public sbyte? Status { get; set; }

        /// <summary>
        /// Both timestamps are excluded from INSERT and UPDATE and come only from the database.
        /// </summary>
        [JsonProperty, Column(Name = "created_at", DbType = "timestamp", CanInsert = false, CanUpdate = false)]
        public DateTime? CreatedAt { get; set; }

        /// <summary>
        /// Nullable, so rows never updated can read back null here.
        /// </summary>
        [JsonProperty, Column(Name = "updated_at", DbType = "timestamp", CanInsert = false, CanUpdate = false)]
        public DateTime? UpdatedAt { get; set; }


        /// <summary>
        /// 具体单据菜单
        /// </summary>
        [Newtonsoft.Json.JsonProperty, Navigate(nameof(OrderItems.OrderId))]
        public List<OrderItems> Items { get; set; }
    }
}
