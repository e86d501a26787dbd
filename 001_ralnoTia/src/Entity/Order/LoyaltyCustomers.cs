/*
 * Maps loyalty_customers for FreeSql on top of BaseEntity. Only members marked JsonProperty reach
 * JSON, so LoyaltyId never does. CreatedAt and UpdatedAt are skipped in every INSERT and UPDATE
 * and read back from the database. Points and SalesPoints are separate decimal(10,2) columns, so
 * changing one leaves the other as it is.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using ralnoTia.Entity.Sync;

namespace ralnoTia.Entity.Order
{
    /// <summary>
    /// Loyalty member (not a delivery customer: OrderLists has CustomerId and LoyaltyId apart); synced to the cloud.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "loyalty_customers")]
    public class LoyaltyCustomers : BaseEntity
    {
        /// <summary>
        /// Member number kept as text of up to 100 characters, so leading zeros survive.
        /// </summary>
        [JsonProperty]
        [Column(Name = "member_id", DbType = "varchar(100)")]
        public string MemberId { get; set; }

        [JsonProperty]
        [Column(Name = "name", DbType = "varchar(145)")]
        public string Name { get; set; }

        /// <summary>
        /// Phone kept as text of up to 45 characters, so signs and spaces stay as entered.
        /// </summary>
        [JsonProperty]
        [Column(Name = "phone", DbType = "varchar(45)")]
        public string Phone { get; set; }

        [JsonProperty]
        [Column(Name = "email", DbType = "varchar(145)")]
        public string Email { get; set; }

        /// <summary>
        /// A date column stores only the day, so any time part set in code is lost.
        /// </summary>
        [JsonProperty]
        [Column(Name = "birthday", DbType = "date")]
        public DateTime? Birthday { get; set; }

        [JsonProperty]
        [Column(Name = "points", DbType = "decimal(10,2)")]
        public decimal Points { get; set; }

        /// <summary>
        /// Lifetime points
        /// </summary>
        [JsonProperty]
        [Column(Name = "sales_points", DbType = "decimal(10,2)")]
        public decimal SalesPoints { get; set; }

        /// <summary>
        /// Signed tinyint, so values run from -128 to 127.
        /// </summary>
        [JsonProperty]
        [Column(Name = "status", DbType = "tinyint")]
        public sbyte Status { get; set; }

        [JsonProperty]
        [Column(Name = "notes", DbType = "varchar(245)")]
        public string Notes { get; set; }

        /// <summary>
        /// Free text of up to 245 characters, like Notes.
        /// </summary>
        [JsonProperty]
        [Column(Name = "optional", DbType = "varchar(245)")]
        public string Optional { get; set; }

        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        public DateTime CreatedAt { get; set; }

        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        public DateTime UpdatedAt { get; set; }

        /// <summary>
        /// Not stored: only named by OrderLists.Loyalty, whose Navigate binds OrderLists.LoyaltyId to this Id.
        /// </summary>
        [Column(IsIgnore = true)]
        public uint? LoyaltyId { get; set; }
    }
}
