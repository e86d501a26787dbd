using Newtonsoft.Json;
using System;

namespace ralnoTia.Entity.Common
{
    /// <summary>
    /// 召呼历史
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [FreeSql.DataAnnotations.Table(Name = "call_history")]
    public class CallHistory
    {
        /// <summary>
        /// ID
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// 排队队伍
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "line", DbType = "varchar(45)")]
        public string Line { get; set; }

        /// <summary>
        /// 客人姓名
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "name", DbType = "varchar(45)")]
        public string Name { get; set; }

        /// <summary>
        /// 排队号码
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "number", DbType = "varchar(45)")]
        public string Number { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "status", DbType = "tinyint")]
        public sbyte Status { get; set; } = 0;

        /// <summary>
        /// 创建时间
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "created_at", DbType = "timestamp", CanInsert = false, CanUpdate = false)]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "updated_at", DbType = "timestamp", CanInsert = false, CanUpdate = false)]
        public DateTime UpdatedAt { get; set; }
    }
}
