/*
 * Maps a row of order_queues, which ties an order and a displayer to a queue ticket string and a
 * status. Apart from the timestamps, which only the database sets, all values come from the
 * caller.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace ralnoTia.Entity.Order
{
    [JsonObject(MemberSerialization.OptIn), Table(Name = "order_queues")]
    public class OrderQueuesLists
    {
        /// <summary>
        /// Identity key generated on insert.
        /// </summary>
        [JsonProperty, Column(Name = "id", DbType = "bigint unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// Non-nullable, so it is written as 0 if it is never assigned.
        /// </summary>
        [JsonProperty, Column(Name = "order_id", DbType = "bigint unsigned")]
        public ulong OrderId { get; set; }


        /// <summary>
        /// Non-nullable uint, written as 0 when unset.
        /// </summary>
        [JsonProperty, Column(Name = "displayer_id", DbType = "int unsigned")]
        public uint DisplayerId { get; set; }

        /// <summary>
        /// 排隊序號（ Q1 、Q2...）
        /// </summary>
        [JsonProperty, Column(Name = "ticket_num", DbType = "varchar(45)")]
        public string TicketNum { get; set; }


        /// <summary>
        /// 状态
        /// </summary>
        [JsonProperty, Column(Name = "status")]
        public sbyte? Status { get; set; }

        /// <summary>
        /// CreatedAt and UpdatedAt are skipped on INSERT and UPDATE and come only from the
        /// database.
        /// </summary>
        [JsonProperty, Column(Name = "created_at", DbType = "timestamp", CanInsert = false, CanUpdate = false)]
        public DateTime CreatedAt { get; set; }

        [JsonProperty, Column(Name = "updated_at", DbType = "timestamp", CanInsert = false, CanUpdate = false)]
        public DateTime? UpdatedAt { get; set; }
    }
}
