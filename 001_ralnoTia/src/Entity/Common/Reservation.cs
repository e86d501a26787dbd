using Newtonsoft.Json;
using System;

namespace ralnoTia.Entity.Common
{
    /// <summary>
    /// 预约表
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [FreeSql.DataAnnotations.Table(Name = "reservation")]
    public class Reservation
    {
        /// <summary>
        /// ID
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// 成人数
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "adult", DbType = "smallint")]
        public short? Adult { get; set; }

        /// <summary>
        /// 儿童数
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "children", DbType = "smallint")]
        public short? Children { get; set; }

        /// <summary>
        /// 宝宝椅
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "highchair", DbType = "smallint")]
        public short? Highchair { get; set; }

        /// <summary>
        /// 客人姓名
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "name", DbType = "varchar(100)")]
        public string Name { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "notes", DbType = "varchar(245)")]
        public string Notes { get; set; }

        /// <summary>
        /// 电话
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "phone", DbType = "varchar(45)")]
        public string Phone { get; set; }

        /// <summary>
        /// 预约时间
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "reserve_time", DbType = "datetime")]
        public DateTime ReserveTime { get; set; }

        /// <summary>
        /// 轮椅
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "wheelchair", DbType = "smallint")]
        public short? Wheelchair { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "status")]
        public short Status { get; set; } = 1;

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
