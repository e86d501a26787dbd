/*
 * Shared base for entities tracked for cloud sync. It supplies a local auto-increment key, a
 * cloud-side identifier, a version counter and a sync state, all mapped to columns and marked for
 * JSON output.
 */
using System;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using ralnoTia.Sync.Interfaces;

namespace ralnoTia.Entity.Sync
{
    /// <summary>
    /// New instances start at version 1 with Pending status, and SyncStatus is stored as a tinyint
    /// through an sbyte mapping. Subclasses add their own table and columns.
    /// </summary>
    public abstract class BaseEntity : ISyncEntity
    {
        /// <summary>
        /// 数据库自增id
        /// </summary>
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }
        /// <summary>
        /// 云端同步的ID
        /// </summary>
        [JsonProperty]
        [Column(Name = "cloud_id", DbType = "varchar(100)")]
        public string CloudId { get; set; }
        /// <summary>
        /// 数据版本号
        /// </summary>
        [JsonProperty]
        [Column(Name = "version", DbType="int")]
        public int Version { get; set; } = 1;
        /// <summary>
        /// 同步状态
        /// </summary>
        [JsonProperty]
        [Column(Name = "sync_status", DbType ="tinyint", MapType = typeof(sbyte))]
        public SyncStatus SyncStatus { get; set; } = SyncStatus.Pending;
    }
}
