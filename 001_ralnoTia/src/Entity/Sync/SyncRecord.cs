/*
 * Maps one queued sync operation to a row of sync_record and to JSON. Each record names the
 * affected entity by type and id string, and carries the operation, its status, retry count and
 * last error. It also keeps the serialized payload, an idempotency key and the cloud id. Its
 * primary key and creation time are filled in when the object is constructed.
 */
using System;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Sync
{
    /// <summary>
    /// The primary key is a new GUID string, 36 characters in its default format, which fits
    /// varchar(36). CreatedAt takes the UTC clock at construction, so callers need not set either
    /// value before inserting. Operation and Status are enums stored as tinyint through an sbyte
    /// mapping. ProcessedAt stays null until it is assigned, and AttemptCount starts at 0.
    /// </summary>
    [Table(Name = "sync_record")]
    [JsonObject(MemberSerialization.OptIn)]
    public class SyncRecord
    {
        /// <summary>
        /// 主键
        /// </summary>
        [JsonProperty]
        [Column(Name ="id",DbType="varchar(36)",IsPrimary =true)]
        public string Id { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// 实体ID
        /// </summary>
        [JsonProperty]
        [Column(Name = "entity_id", DbType = "varchar(36)")]
        public string EntityId { get; set; }

        /// <summary>
        /// 实体类型
        /// </summary>
        [JsonProperty]
        [Column(Name = "entity_type", DbType = "varchar(50)")]
        public string EntityType { get; set; }

        /// <summary>
        /// 操作类型
        /// </summary>
        [JsonProperty]
        [Column(Name = "operation", DbType = "tinyint", MapType = typeof(sbyte))]
        public SyncOperation Operation { get; set; }

        /// <summary>
        /// 同步状态
        /// </summary>
        [JsonProperty]
        [Column(Name = "status", DbType = "tinyint", MapType = typeof(sbyte))]
        public SyncStatus Status { get; set; }

        /// <summary>
        /// 重试次数
        /// </summary>
        [JsonProperty]
        [Column(Name = "attempt_count", DbType = "int")]
        public int AttemptCount { get; set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        [JsonProperty]
        [Column(Name = "error_message", DbType = "varchar(500)")]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// 处理时间
        /// </summary>
        [JsonProperty]
        [Column(Name = "processed_at", DbType = "datetime")]
        public DateTime? ProcessedAt { get; set; }

        /// <summary>
        /// 云同步记录
        /// </summary>
        [JsonProperty]
        [Column(Name = "cloud_id", DbType = "varchar(100)")]
        public string CloudId { get; set; }

        /// <summary>
        /// 负载
        /// </summary>
        [JsonProperty]
        [Column(Name = "payload", DbType = "text")]
        public string Payload { get; set; }

        /// <summary>
        /// 幂等性密钥
        /// </summary>
        [JsonProperty]
        [Column(Name = "idempotency_key", DbType = "varchar(255)")]
        public string IdempotencyKey { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "datetime")]
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    }
}
