using Newtonsoft.Json;

namespace ralnoTia.Entity.Common
{
    /// <summary>
    /// 语言
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [FreeSql.DataAnnotations.Table(Name = "languages")]
    public class Languages
    {
        /// <summary>
        /// ID
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "id", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "sort")]
        public int? Sort { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "title", DbType = "varchar(245)")]
        public string Title { get; set; }

        /// <summary>
        /// 默认
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "default")]
        public sbyte? Default { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "status")]
        public sbyte? Status { get; set; }
    }
}
