/*
 * Maps rows of gift_card for FreeSql and Json.NET on top of BaseEntity. Only JsonProperty members
 * serialize, and Type and Status default to 1 on new objects.
 */
using System;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using ralnoTia.Entity.Sync;

namespace ralnoTia.Entity.Common
{
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "gift_card")]
    public class GiftCards : BaseEntity
    {
        [JsonProperty]
        [Column(Name = "amount")]
        public decimal Amount { get; set; }

        [JsonProperty]
        [Column(Name = "card", DbType = "varchar(45)")]
        public string Card { get; set; }

        /// <summary>
        /// The column is a date, so only the day part is stored, and null leaves the card with no
        /// expiry.
        /// </summary>
        [JsonProperty]
        [Column(Name = "expired", DbType = "date")]
        public DateTime? Expired { get; set; }

        [JsonProperty]
        [Column(Name = "name", DbType = "varchar(45)")]
        public string Name { get; set; }

        [JsonProperty]
        [Column(Name = "phone", DbType = "varchar(45)")]
        public string Phone { get; set; }

        [JsonProperty]
        [Column(Name = "pin", DbType = "varchar(45)")]
        public string Pin { get; set; }

        /// <summary>
        /// Both timestamps are left out of inserts and updates, so the database fills them and they
        /// are only read back.
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        public DateTime CreatedAt { get; set; }

        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        public DateTime UpdatedAt { get; set; }

        [JsonProperty]
        [Column(Name = "type", DbType = "tinyint")]
        public sbyte? Type { get; set; } = 1;

        [JsonProperty]
        [Column(Name = "status")]
        public sbyte? Status { get; set; } = 1;
    }
}
