/*
 * Maps rows of shift_lists with nullable cash, credit, ebt, tax and total amounts. It declares its
 * own auto-increment int unsigned id rather than inheriting BaseEntity, and only JsonProperty
 * members serialize.
 */
using System;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Common
{
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "shift_lists")]
    public class ShiftLists
    {
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// The amounts are nullable, so an amount that was never set stays null rather than 0 and
        /// must be checked before any arithmetic.
        /// </summary>
        [JsonProperty]
        [Column(Name = "cash")]
        public decimal? Cash { get; set; }

        [JsonProperty]
        [Column(Name = "credit")]
        public decimal? Credit { get; set; }

        [JsonProperty]
        [Column(Name = "ebt")]
        public decimal? Ebt { get; set; }

        /// <summary>
        /// The operator and station ids are not nullable, so one left unassigned is stored as 0.
        /// </summary>
        [JsonProperty]
        [Column(Name = "operator_id", DbType = "int unsigned")]
        public uint OperatorId { get; set; }

        [JsonProperty]
        [Column(Name = "station_id", DbType = "int unsigned")]
        public uint StationId { get; set; }

        [JsonProperty]
        [Column(Name = "status", DbType = "tinyint")]
        public sbyte? Status { get; set; }

        [JsonProperty]
        [Column(Name = "tax")]
        public decimal? Tax { get; set; }

        [JsonProperty]
        [Column(Name = "total")]
        public decimal? Total { get; set; }

        /// <summary>
        /// Both timestamps are left out of inserts and updates, so the database fills them.
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        public DateTime CreatedAt { get; set; }

        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        public DateTime UpdatedAt { get; set; }
    }
}
