/*
 * Maps payment_refund_lists: a refund row naming the order and payment it reverses, where and by
 * whom it was made, the approved amount and the card reply fields.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace ralnoTia.Entity.Order
{
    /// <summary>
    /// Refund of a payment (PaymentId).
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "payment_refund_lists")]
    public class PaymentRefundLists
    {
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        [JsonProperty]
        [Column(Name = "order_id", DbType = "int unsigned")]
        public uint OrderId { get; set; }

        /// <summary>
        /// This non-nullable uint ties each refund row to one payment id.
        /// </summary>
        [JsonProperty]
        [Column(Name = "payment_id", DbType = "int unsigned")]
        public uint PaymentId { get; set; }

        [JsonProperty]
        [Column(Name = "payment_method", DbType = "smallint")]
        public short PaymentMethod { get; set; }

        /// <summary>
        /// Station and OperatorId are nullable, so a refund can be stored without either.
        /// </summary>
        [JsonProperty]
        [Column(Name = "station", DbType = "int")]
        public int? Station { get; set; }

        [JsonProperty]
        [Column(Name = "operator_id", DbType = "int unsigned")]
        public uint? OperatorId { get; set; }

        /// <summary>
        /// decimal(10,2) holds two decimal places and values up to 99,999,999.99.
        /// </summary>
        [JsonProperty]
        [Column(Name = "approved_amount", DbType = "decimal(10,2)")]
        public decimal ApprovedAmount { get; set; }

        /// <summary>
        /// The reply fields are varchar(45), so a longer value does not fit the column.
        /// </summary>
        [JsonProperty]
        [Column(Name = "auth_code", DbType = "varchar(45)")]
        public string AuthCode { get; set; }

        [JsonProperty]
        [Column(Name = "card_num", DbType = "varchar(45)")]
        public string CardNum { get; set; }

        [JsonProperty]
        [Column(Name = "card_type", DbType = "varchar(45)")]
        public string CardType { get; set; }

        [JsonProperty]
        [Column(Name = "ref_num", DbType = "varchar(45)")]
        public string RefNum { get; set; }

        [JsonProperty]
        [Column(Name = "notes", DbType = "varchar(245)")]
        public string Notes { get; set; }

        /// <summary>
        /// FreeSql leaves this column out of inserts and updates, so the database fills it and code
        /// cannot change it through this entity.
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        public DateTime CreatedAt { get; set; }
    }
}
