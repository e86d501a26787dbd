/*
 * Maps one row of the promotion_happy_hour_list table for FreeSql and for opt-in JSON
 * serialization. A row holds a title, option and rate text, a daily time window and sort and
 * status values. All properties are marked JsonProperty, so each one appears in JSON output.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace ralnoTia.Entity.Promotions
{
    [TableAttribute(Name = "promotion_happy_hour_list")]
    [JsonObject(MemberSerialization.OptIn)]
    public class PromotionHappyHour
    {
        [ColumnAttribute(Name = "id", IsPrimary = true, IsIdentity = true)]
        [JsonProperty]
        public UInt32 Id { get; set; }

        [ColumnAttribute(Name = "type")]
        [JsonProperty]
        public SByte Type { get; set; }

        [ColumnAttribute(Name = "title", DbType = "varchar(45)")]
        [JsonProperty]
        public string Title { get; set; }

        [ColumnAttribute(Name = "options", DbType = "varchar(45)")]
        [JsonProperty]
        public string Options { get; set; }

        /// <summary>
        /// The rate is held as text, so any arithmetic must first parse this string.
        /// </summary>
        [ColumnAttribute(Name = "rate", DbType = "varchar(45)")]
        [JsonProperty]
        public string Rate { get; set; }

        /// <summary>
        /// TimeSpan holds a time of day with no date part; null when the column is empty.
        /// </summary>
        [ColumnAttribute(Name = "start_time")]
        [JsonProperty]
        public TimeSpan? StartTime { get; set; }

        [ColumnAttribute(Name = "end_time")]
        [JsonProperty]
        public TimeSpan? EndTime { get; set; }

        /// <summary>
        /// Nullable, so rows without a sort value load with null rather than zero.
        /// </summary>
        [ColumnAttribute(Name = "sort")]
        [JsonProperty]
        public UInt32? Sort { get; set; }

        [ColumnAttribute(Name = "status")]
        [JsonProperty]
        public SByte? Status { get; set; }

        /// <summary>
        /// The ORM neither inserts nor updates this column, so the database fills it.
        /// </summary>
        [ColumnAttribute(Name = "created_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        [JsonProperty]
        public DateTime? CreatedAt { get; set; }

        [ColumnAttribute(Name = "updated_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        [JsonProperty]
        public DateTime? UpdatedAt { get; set; }
    }
}
