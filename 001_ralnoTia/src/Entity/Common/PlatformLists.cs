/*
 * Maps rows of platform_lists for FreeSql and Json.NET on top of BaseEntity, with a name, a
 * nullable tinyint duty_free and notes. Only JsonProperty members serialize.
 */
using System;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using ralnoTia.Entity.Sync;

namespace ralnoTia.Entity.Common
{
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "platform_lists")]
    public class PlatformLists : BaseEntity
    {
        [JsonProperty]
        [Column(Name = "name", DbType = "varchar(45)")]
        public string Name { get; set; }

        [JsonProperty]
        [Column(Name = "duty_free", DbType = "tinyint")]
        public sbyte? DutyFree { get; set; }

        [JsonProperty]
        [Column(Name = "notes", DbType = "varchar(245)")]
        public string Notes { get; set; }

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
