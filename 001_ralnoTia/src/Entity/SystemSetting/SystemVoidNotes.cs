/*
 * Maps one void note row, a single text of up to 245 characters, from system_void_notes. It
 * extends BaseEntity and opts in to JSON. The timestamps are read from the database and never
 * written.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using ralnoTia.Entity.Sync;

namespace ralnoTia.Entity.SystemSetting
{
    [TableAttribute(Name = "system_void_notes")]
    [JsonObject(MemberSerialization.OptIn)]
    public class SystemVoidNotes : BaseEntity
    {
        [ColumnAttribute(Name = "note", DbType = "varchar(245)")]
        [JsonProperty]
        public string Note { get; set; }

        [ColumnAttribute(Name = "created_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        [JsonProperty]
        public DateTime? CreatedAt { get; set; }

        [ColumnAttribute(Name = "updated_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        [JsonProperty]
        public DateTime? UpdatedAt { get; set; }
    }
}
