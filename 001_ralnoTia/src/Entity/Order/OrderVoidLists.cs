/*
 * Maps order_void_lists: each row records a voided order item with its order, item, quantity,
 * operator and notes. It inherits its other members from BaseEntity.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using ralnoTia.Entity.Sync;

namespace ralnoTia.Entity.Order
{
    /// <summary>
    /// Voided order item (OrderItemId); synced to the cloud.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "order_void_lists")]
    public class OrderVoidLists : BaseEntity
    {
        /// <summary>
        /// This is nullable, so a void can have no type.
        /// </summary>
        [JsonProperty]
        [Column(Name = "type", DbType = "tinyint")]
        public sbyte? Type { get; set; }

        [JsonProperty]
        [Column(Name = "order_id", DbType = "int unsigned")]
        public uint OrderId { get; set; }

        [JsonProperty]
        [Column(Name = "order_item_id", DbType = "int unsigned")]
        public uint OrderItemId { get; set; }

        [JsonProperty]
        [Column(Name = "item_id", DbType = "int unsigned")]
        public uint ItemId { get; set; }

        /// <summary>
        /// This is a signed int, so the column itself allows zero or negative quantities.
        /// </summary>
        [JsonProperty]
        [Column(Name = "quantity", DbType = "int")]
        public int Quantity { get; set; }

        /// <summary>
        /// This is nullable, so a void can be saved without an operator.
        /// </summary>
        [JsonProperty]
        [Column(Name = "operator_id", DbType = "int unsigned")]
        public uint? OperatorId { get; set; }

        [JsonProperty]
        [Column(Name = "notes", DbType = "varchar(245)")]
        public string Notes { get; set; }

        /// <summary>
        /// CanInsert and CanUpdate are false, so FreeSql leaves these timestamps out of its INSERT
        /// and UPDATE statements. Values set in code are not saved.
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        public DateTime CreatedAt { get; set; }

        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        public DateTime? UpdatedAt { get; set; }
    }
}
