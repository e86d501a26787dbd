using Newtonsoft.Json;
using System;

namespace ralnoTia.Entity.Common
{
    /// <summary>
    /// 系统key列表
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [FreeSql.DataAnnotations.Table(Name = "language_system_keys")]
    public class LanguageSystemKeys
    {
        /// <summary>
        /// ID
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "id", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// Key
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "title", DbType = "varchar(45)")]
        public string Title { get; set; }

        /// <summary>
        /// 分组
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "group", DbType = "varchar(45)")]
        public string Group { get; set; }

        /// <summary>
        /// 类型
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "type", DbType = "varchar(45)")]
        public string Type { get; set; }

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
    }
}
