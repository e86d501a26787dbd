/*
 * Maps one row of system_dashboard_lists, which holds a dashboard entry's colours, font size,
 * icon, permission text, key, sort order, URL and status. It extends BaseEntity, so FreeSql and
 * JSON output also include whatever that base class maps. Creation and update times are read back
 * from the database and never written.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using ralnoTia.Entity.Sync;

namespace ralnoTia.Entity.SystemSetting
{
    [TableAttribute(Name = "system_dashboard_lists")]
    [JsonObject(MemberSerialization.OptIn)]
    public class SystemDashboardLists : BaseEntity
    {
        [ColumnAttribute(Name = "background", DbType = "varchar(45)")]
        [JsonProperty]
        public string Background { get; set; }

        [ColumnAttribute(Name = "font_color", DbType = "varchar(45)")]
        [JsonProperty]
        public string FontColor { get; set; }

        /// <summary>
        /// A smallint maps to Int16, so sizes must lie between -32768 and 32767.
        /// </summary>
        [ColumnAttribute(Name = "font_size", DbType = "smallint")]
        [JsonProperty]
        public Int16? FontSize { get; set; }

        [ColumnAttribute(Name = "icon", DbType = "varchar(145)")]
        [JsonProperty]
        public string Icon { get; set; }

        /// <summary>
        /// Plain text of up to 45 characters. No link to the permissions table is declared here.
        /// </summary>
        [ColumnAttribute(Name = "permission", DbType = "varchar(45)")]
        [JsonProperty]
        public string Permission { get; set; }

        [ColumnAttribute(Name = "slug_key", DbType = "varchar(45)")]
        [JsonProperty]
        public string SlugKey { get; set; }

        [ColumnAttribute(Name = "sort", DbType = "int")]
        [JsonProperty]
        public int? Sort { get; set; }

        [ColumnAttribute(Name = "url", DbType = "varchar(145)")]
        [JsonProperty]
        public string Url { get; set; }

        /// <summary>
        /// A non-nullable SByte, so a new object carries status 0 unless it is set.
        /// </summary>
        [ColumnAttribute(Name ="status")]
        [JsonProperty]
        public SByte Status { get; set; }

        /// <summary>
        /// Left out of inserts and updates, so this value comes only from the database.
        /// </summary>
        [ColumnAttribute(Name = "created_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        [JsonProperty]
        public DateTime? CreatedAt { get; set; }

        [ColumnAttribute(Name = "updated_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        [JsonProperty]
        public DateTime? UpdatedAt { get; set; }
    }
}
