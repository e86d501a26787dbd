/*
 * Maps language_system_lists rows, each tying a language ID and a key ID to a display name, with
 * nullable timestamps that FreeSql leaves out of inserts and updates. The last three members carry
 * JSON-only data that has no column.
 */
using Newtonsoft.Json;
using System;

namespace ralnoTia.Entity.Common
{
    /// <summary>
    /// Every member here has [JsonProperty], so opt-in serialization writes all nine.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [FreeSql.DataAnnotations.Table(Name = "language_system_lists")]
    public class LanguageSystemLists
    {
        /// <summary>
        /// ID
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "id", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// 语言ID
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "language")]
        public uint Language { get; set; }

        /// <summary>
        /// 语言名称
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "name", DbType = "varchar(45)")]
        public string Name { get; set; }

        /// <summary>
        /// Key ID
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "key_id")]
        public uint KeyId { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "created_at", DbType = "timestamp", CanInsert = false, CanUpdate = false)]
        public DateTime? CreatedAt { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "updated_at", DbType = "timestamp", CanInsert = false, CanUpdate = false)]
        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// KeyTitle is not stored in this table, so it is null unless code sets it before
        /// serializing.
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(IsIgnore = true)]
        public string KeyTitle { get; set; }

        /// <summary>
        /// Group has no column here either, so a plain query of this table leaves it null.
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(IsIgnore = true)]
        public string Group { get; set; }

        /// <summary>
        /// Sort is nullable and ignored by FreeSql, so JSON shows null until code assigns it.
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(IsIgnore = true)]
        public int? Sort { get; set; }
    }
}
