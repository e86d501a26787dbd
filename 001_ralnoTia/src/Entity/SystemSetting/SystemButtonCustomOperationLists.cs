/*
 * Maps rows of system_button_custom_operation with the same button styling columns as the custom
 * action table. It inherits from the sync base, so each row also carries that base's key, cloud
 * id, version and sync status.
 */
using System;
using Newtonsoft.Json;
using FreeSql.DataAnnotations;

namespace ralnoTia.Entity.SystemSetting
{
    /// <summary>
    /// Opt-in serialization still includes the inherited base properties, because they carry
    /// JsonProperty.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "system_button_custom_operation")]
    public class SystemButtonCustomOperationLists : Sync.BaseEntity
    {
        [JsonProperty, Column(Name = "background", DbType = "varchar(45)")]
        public string Background { get; set; }

        [JsonProperty, Column(Name = "font_color", DbType = "varchar(45)")]
        public string FontColor { get; set; }

        [JsonProperty, Column(Name = "font_size", DbType = "smallint")]
        public short? FontSize { get; set; }

        [JsonProperty, Column(Name = "icon", DbType = "varchar(145)")]
        public string Icon { get; set; }

        [JsonProperty, Column(Name = "permission", DbType = "varchar(45)")]
        public string Permission { get; set; }

        [JsonProperty, Column(Name = "slug_key", DbType = "varchar(45)")]
        public string SlugKey { get; set; }

        [JsonProperty, Column(Name = "sort", DbType = "int")]
        public int? Sort { get; set; }

        [JsonProperty, Column(Name = "url", DbType = "varchar(145)")]
        public string Url { get; set; }

        /// <summary>
        /// This Status is a plain sbyte column whose type the ORM chooses. It is separate from the
        /// inherited SyncStatus.
        /// </summary>
        [JsonProperty, Column(Name = "status")]
        public sbyte Status { get; set; }

        /// <summary>
        /// Both timestamps are left out of inserts and updates and are filled only when a row is
        /// read.
        /// </summary>
        [JsonProperty, Column(Name = "created_at", DbType = "timestamp", CanInsert = false, CanUpdate = false)]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty, Column(Name = "updated_at", DbType = "timestamp", CanInsert = false, CanUpdate = false)]
        public DateTime? UpdatedAt { get; set; }
    }
}
