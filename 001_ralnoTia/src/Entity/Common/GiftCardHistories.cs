/*
 * Maps rows of gift_card_history for FreeSql and Json.NET and inherits its key from BaseEntity.
 * With OptIn serialization, only JsonProperty members reach JSON. On new objects the money fields
 * start at 0.00, and Type and Status start at 1.
 */
using System;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using ralnoTia.Entity.Sync;

namespace ralnoTia.Entity.Common
{
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "gift_card_history")]
    public class GiftCardHistories : BaseEntity
    {
        [JsonProperty]
        [Column(Name = "amount")]
        public decimal Amount { get; set; } = 0.00m;

        [JsonProperty]
        [Column(Name = "price")]
        public decimal Price { get; set; } = 0.00m;

        [JsonProperty]
        [Column(Name = "balance")]
        public decimal Balance { get; set; } = 0.00m;

        [JsonProperty]
        [Column(Name = "card", DbType = "varchar(45)")]
        public string Card { get; set; }

        /// <summary>
        /// The card, order and payment links are nullable, so a history row can exist without any
        /// of them.
        /// </summary>
        [JsonProperty]
        [Column(Name = "card_id", DbType = "int unsigned")]
        public uint? CardId { get; set; }

        [JsonProperty]
        [Column(Name = "order_id", DbType = "int unsigned")]
        public uint? OrderId { get; set; }

        [JsonProperty]
        [Column(Name = "payment_id", DbType = "int unsigned")]
        public uint? PaymentId { get; set; }

        [JsonProperty]
        [Column(Name = "type", DbType = "tinyint")]
        public sbyte? Type { get; set; } = 1;

        /// <summary>
        /// With CanInsert and CanUpdate false, FreeSql leaves created_at and updated_at out of its
        /// INSERT and UPDATE statements. The database supplies these values, and any value set here
        /// is never written.
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        public DateTime CreatedAt { get; set; }

        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        public DateTime UpdatedAt { get; set; }

        [JsonProperty]
        [Column(Name = "status")]
        public sbyte? Status { get; set; } = 1;
    }
}
