/*
 * Maps a row of order_kds, a ticket header for one order, together with its item rows.
 * OrderItemList is a FreeSql navigation filled from order_kds_items rows whose KdsId equals this
 * Id, so header and items are tied only through that key. The list stays null unless a query asks
 * FreeSql to include it. Status, IsCallback and OrderType are small integers whose meanings are
 * fixed only by the comments on them.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ralnoTia.Entity.Order
{
    [JsonObject(MemberSerialization.OptIn), Table(Name = "order_kds")]
    public class OrderKds
    {
        /// <summary>
        /// Identity key; each OrderKdsItems row refers back to it through KdsId, so an item can
        /// only be linked after this row has been inserted and the Id is known.
        /// </summary>
        [JsonProperty, Column(Name = "id", DbType = "bigint unsigned", IsPrimary = true, IsIdentity = true)]
        public ulong Id { get; set; }

        /// <summary>
        /// 0=营业点订单|1=dinein菜单订单
        /// </summary>
        [JsonProperty, Column(Name = "order_type", DbType = "smallint")]
        public Int16 OrderType { get; set; }

        /// <summary>
        /// The property is named Table and maps to the column "table"; it holds up to 45 characters
        /// and is null when unset.
        /// </summary>
        [JsonProperty, Column(Name = "table", DbType = "varchar(45)")]
        public string Table { get; set; }

        /// <summary>
        /// 是否已入帐, 0 = 未入账, 1 = 建立账单, 2 = 放单
        /// </summary>
        [JsonProperty, Column(Name = "is_callback", DbType = "tinyint")]
        public sbyte? IsCallback { get; set; }

        /// <summary>
        /// 是否删除
        /// </summary>
        [JsonProperty, Column(Name = "is_deleted", DbType = "tinyint")]
        public sbyte? IsDeleted { get; set; }


        /// <summary>
        /// 打包
        /// </summary>
        [JsonProperty, Column(Name = "packer", DbType = "tinyint")]
        public sbyte? Packer { get; set; }

        /// <summary>
        /// 评语
        /// </summary>
        [JsonProperty, Column(Name = "notes")]
        public string Notes { get; set; }


        /// <summary>
        /// 預計時間
        /// </summary>
        [JsonProperty, Column(Name = "estimate", DbType = "varchar(245)")]
        public string Estimate { get; set; }

        /// <summary>
        /// The same order id is also copied onto each item and each additional row, so all three
        /// tables can be filtered by order without joining through this header.
        /// </summary>
        [JsonProperty, Column(Name = "order_id", DbType = "bigint unsigned")]
        public ulong? OrderId { get; set; }


        /// <summary>
        /// Signed tinyint, so the stored range is -128 to 127; null means no priority was given.
        /// </summary>
        [JsonProperty, Column(Name = "priority", DbType = "tinyint")]
        public sbyte? Priority { get; set; }


        //0 = 未绘制, 1 = 待制作, 2 = 制作中, 3 = 已完成, 4 = 取消
        /// <summary>
        /// 单据状态
        /// </summary>
        [JsonProperty, Column(Name = "status", DbType = "tinyint")]
        public sbyte? Status { get; set; }

        /// <summary>
        /// Stored as text up to 45 characters rather than a number, so any ordering by it is by
        /// characters, not numeric value.
        /// </summary>
        [JsonProperty, Column(Name = "ticket_num", DbType = "varchar(45)")]
        public string TicketNum { get; set; }

        /// <summary>
        /// StartAt and EndAt are skipped on INSERT but written on UPDATE, so a start or end time
        /// only reaches the database through an update of a row that already exists.
        /// </summary>
        [JsonProperty, Column(Name = "start_at", DbType = "timestamp", CanInsert = false, CanUpdate = true)]
        public DateTime StartAt { get; set; }

        [JsonProperty, Column(Name = "end_at", DbType = "timestamp", CanInsert = false, CanUpdate = true)]
        public DateTime? EndAt { get; set; }

        /// <summary>
        /// The timestamp columns are filled by the database; CreatedAt is a non-nullable DateTime
        /// here while UpdatedAt stays nullable.
        /// </summary>
        [JsonProperty, Column(Name = "created_at", DbType = "timestamp", CanInsert = false, CanUpdate = false)]
        public DateTime CreatedAt { get; set; }

        [JsonProperty, Column(Name = "updated_at", DbType = "timestamp", CanInsert = false, CanUpdate = false)]
        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// 子表
        /// </summary>
        [JsonProperty, Navigate(nameof(OrderKdsItems.KdsId))]
        public List<OrderKdsItems> OrderItemList { get; set; }
    }
}
