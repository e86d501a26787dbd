/*
 * Maps a row of system_button_custom_action to an object that serializes to JSON. Each row is a
 * styled button entry with colours, font size, icon, permission, slug key, sort order, URL and
 * status. Because of the opt-in setting, only members marked with JsonProperty are serialized.
 */
using System;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.SystemSetting
{
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "system_button_custom_action")]
    public class SystemButtonCustomActionLists
    {
        /// <summary>
        /// 数据库自增id
        /// </summary>
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        [JsonProperty, Column(Name = "background", DbType = "varchar(45)")]
        public string Background { get; set; }

        [JsonProperty, Column(Name = "font_color", DbType = "varchar(45)")]
        public string FontColor { get; set; }

        /// <summary>
        /// FontSize and Sort are nullable, so a row with no value reads back as null instead of
        /// zero.
        /// </summary>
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
        /// No DbType is given, so the ORM picks the column type from the sbyte property.
        /// </summary>
        [JsonProperty, Column(Name = "status")]
        public sbyte Status { get; set; }

        /// <summary>
        /// CanInsert and CanUpdate are false, so the ORM leaves created_at and updated_at out of
        /// INSERT and UPDATE statements. Values assigned in code are not written; they only appear
        /// when a row is read back.
        /// </summary>
        [JsonProperty, Column(Name = "created_at", DbType = "timestamp", CanInsert = false, CanUpdate = false)]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty, Column(Name = "updated_at", DbType = "timestamp", CanInsert = false, CanUpdate = false)]
        public DateTime? UpdatedAt { get; set; }
    }
}
