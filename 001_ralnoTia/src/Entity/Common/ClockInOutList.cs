/*
 * Maps one row of the clock_in_out table: a staff member's clock-in time, an optional clock-out
 * time, their ID and name, and a status that a new instance starts at 1. Opt-in serialization puts
 * only [JsonProperty] members into JSON. FreeSql leaves created_at and updated_at out of inserts
 * and updates, so the database supplies them. ClockOut is nullable, so a row without a clock-out
 * keeps null rather than a placeholder date.
 */
using Newtonsoft.Json;
using System;
using ralnoTia.Entity.Sync;

namespace ralnoTia.Entity.Common
{
    /// <summary>
    /// 上下班打卡表
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [FreeSql.DataAnnotations.Table(Name = "clock_in_out")]
    public class ClockInOutList : BaseEntity
    {
        /// <summary>
        /// ID
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// 上班打卡
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "clock_in", DbType = "timestamp")]
        public DateTime ClockIn { get; set; }

        /// <summary>
        /// 下班打卡
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "clock_out", DbType = "timestamp")]
        public DateTime? ClockOut { get; set; }

        /// <summary>
        /// 员工ID
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "operator_id", DbType = "int unsigned")]
        public uint OperatorId { get; set; }

        /// <summary>
        /// 员工昵称
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "operator_name", DbType = "varchar(45)")]
        public string OperatorName { get; set; }

        /// <summary>
        /// Barcode travels in JSON but has no column. IsIgnore keeps FreeSql from reading or
        /// writing it, so a value set here is gone once the row is saved and loaded again, and its
        /// DbType is not used for any table column.
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(IsIgnore = true, DbType = "varchar(45)")]
        public string Barcode { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "status", DbType = "tinyint")]
        public sbyte Status { get; set; } = 1;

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
