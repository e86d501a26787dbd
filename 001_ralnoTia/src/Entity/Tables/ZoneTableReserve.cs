/*
 * A FreeSql entity and JSON object for one row of the zone_table_reserve table, holding a time
 * window, notes and status for one table. It uses opt-in serialization, so only members marked
 * JsonProperty are written; here every property is marked.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace ralnoTia.Entity.Tables
{
    /// <summary>
    /// 餐桌预定表
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "zone_table_reserve")]
    public class ZoneTableReserve
    {
        /// <summary>
        /// Identity primary key, so the database assigns the value when the row is inserted.
        /// </summary>
        [JsonProperty]
        [Column(Name = "id",DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public UInt32 Id { get; set; }
        /// <summary>
        /// Start and end are separate nullable timestamps, so a reservation row can lack either
        /// bound.
        /// </summary>
        [JsonProperty]
        [Column(Name = "start_time",DbType = "timestamp")]
        public DateTime? StartTime { get; set; }
        [JsonProperty]
        [Column(Name = "end_time", DbType = "timestamp")]
        public DateTime? EndTime { get; set; }
        [JsonProperty]
        [Column(Name = "notes", DbType = "varchar(245)")]
        public String Notes { get; set; }
        /// <summary>
        /// A nullable signed byte for a tinyint column; a null here is distinct from 0.
        /// </summary>
        [JsonProperty]
        [Column(Name = "status",DbType = "tinyint")]
        public SByte? Status { get; set; }
        /// <summary>
        /// Nullable reference to a table's id; no navigation property loads that table from here.
        /// </summary>
        [JsonProperty]
        [Column(Name = "table_id", DbType = "int unsigned")]
        public UInt32? TableId { get; set; }
        /// <summary>
        /// CanInsert and CanUpdate are false, so FreeSql leaves this column and updated_at out of
        /// its INSERT and UPDATE statements; the database fills them.
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp",CanInsert = false,CanUpdate = false)]
        public DateTime? CreatedAt { get; set; }
        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", CanInsert = false, CanUpdate = false)]
        public DateTime? UpdatedAt { get; set; }
    }
}
