/*
 * A FreeSql entity for the zones table that carries a zone's name, colours, size, sort order and
 * status. It also carries two navigation properties that tie a zone to ZoneTables rows.
 * Serialization is opt-in, and every member is marked, so the navigation properties go into the
 * JSON along with the columns.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ralnoTia.Entity.Tables
{
    /// <summary>
    /// 区域表
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "zones")]
    public class Zones
    {
        [JsonProperty]
        [Column(Name = "id",IsPrimary = true, IsIdentity = true)]
        public UInt32 Id { get; set; }

        [JsonProperty]
        [Column(Name = "background",DbType ="varchar(45)")]
        public String Background { get; set; }
        [JsonProperty]
        [Column(Name = "bg_color", DbType = "varchar(45)")]
        public String BgColor { get; set; }
        [JsonProperty]
        [Column(Name = "font_color", DbType = "varchar(45)")]
        public String FontColor { get; set; }
        /// <summary>
        /// Height and Width are nullable floats with no DbType, so a size can be absent.
        /// </summary>
        [JsonProperty]
        [Column(Name = "height")]
        public Single? Height { get; set; }
        [JsonProperty]
        [Column(Name = "name", DbType = "varchar(45)")]
        public String Name { get; set; }
        /// <summary>
        /// Sort is a non-nullable value, so a zone created without it is stored with 0.
        /// </summary>
        [JsonProperty]
        [Column(Name = "sort")]
        public UInt32 Sort { get; set; }
        [JsonProperty]
        [Column(Name = "status")]
        public SByte? Status { get; set; }
        [JsonProperty]
        [Column(Name = "width")]
        public Single? Width { get; set; }
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", CanInsert = false, CanUpdate = false)]
        public DateTime? CreatedAt { get; set; }
        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", CanInsert = false, CanUpdate = false)]
        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// This single ZoneTables reference is linked through the Id property named in Navigate.
        /// </summary>
        [JsonProperty]
        [Navigate("Id")]
        public ZoneTables ZoneTable { get; set; }

        /// <summary>
        /// This list is linked through the ZoneId property named in Navigate on ZoneTables, so it
        /// holds the tables of this zone.
        /// </summary>
        [JsonProperty]
        [Navigate("ZoneId")]
        public List<ZoneTables> ZoneTableLists { get; set; }
    }
}
