/*
 * Maps a permission row from system_permissions. A row holds a name, a slug, an HTTP method, path
 * text, a group byte, a cid value and a sort order. It extends BaseEntity, and role and user link
 * rows refer to permissions by a permission id.
 */
using System;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using ralnoTia.Entity.Sync;

namespace ralnoTia.Entity.SystemSetting
{
    [TableAttribute(Name = "system_permissions")]
    [JsonObject(MemberSerialization.OptIn)]
    public class SystemPermissions : BaseEntity
    {
        [ColumnAttribute(Name = "cid")]
        [JsonProperty]
        public int CId { get; set; }

        /// <summary>
        /// An unsigned tinyint maps to Byte, so groups range from 0 to 255.
        /// </summary>
        [ColumnAttribute(Name = "group", DbType = "tinyint unsigned")]
        [JsonProperty]
        public Byte Group { get; set; }

        [ColumnAttribute(Name = "http_method")]
        [JsonProperty]
        public string HttpMethod { get; set; }

        /// <summary>
        /// The path is stored as a text column, so unlike the other strings here it has no
        /// 50-character limit.
        /// </summary>
        [ColumnAttribute(Name = "http_path", DbType = "text")]
        [JsonProperty]
        public string HttpPath { get; set; }

        [ColumnAttribute(Name = "name", DbType = "varchar(50)")]
        [JsonProperty]
        public string Name { get; set; }

        [ColumnAttribute(Name = "slug", DbType = "varchar(50)")]
        [JsonProperty]
        public string Slug { get; set; }

        [ColumnAttribute(Name = "sort")]
        [JsonProperty]
        public int? Sort { get; set; }

        /// <summary>
        /// Both timestamps are excluded from inserts and updates, so the database supplies them.
        /// </summary>
        [ColumnAttribute(Name = "created_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        [JsonProperty]
        public DateTime? CreatedAt { get; set; }

        [ColumnAttribute(Name = "updated_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        [JsonProperty]
        public DateTime? UpdatedAt { get; set; }
    }
}
