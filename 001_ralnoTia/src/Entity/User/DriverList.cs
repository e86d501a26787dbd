/*
 * Maps a row of the driver table to a JSON-serializable object. The row is an account with email,
 * name, password, phone, salt and status. It mirrors AdminList without PIN, icon or remember
 * token, and adds a phone column.
 */
using System;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.User
{
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name ="driver")]
    public class DriverList
    {
        /// <summary>
        /// 数据库自增id
        /// </summary>
        [JsonProperty]
        [Column(Name = "id", DbType = "bigint unsigned", IsPrimary = true, IsIdentity = true)]
        public ulong Id { get; set; }

        [JsonProperty, Column(Name = "email")]
        public string Email { get; set; }

        [JsonProperty, Column(Name = "email_verified_at", DbType = "timestamp")]
        public DateTime? EmailVerifiedAt { get; set; }

        [JsonProperty, Column(Name = "name")]
        public string Name { get; set; }

        [JsonProperty, Column(Name = "password")]
        public string Password { get; set; }

        /// <summary>
        /// Phone is capped at 45 characters by its varchar column.
        /// </summary>
        [JsonProperty, Column(Name = "phone", DbType = "varchar(45)")]
        public string Phone { get; set; }

        [JsonProperty, Column(Name = "salt", DbType = "varchar(45)")]
        public string Salt { get; set; }

        /// <summary>
        /// Status is a signed tinyint and starts at 0 on a new object.
        /// </summary>
        [JsonProperty, Column(Name = "status", DbType = "tinyint")]
        public sbyte Status { get; set; }

        /// <summary>
        /// Created and updated times are skipped on insert and update and are filled only by reads.
        /// </summary>
        [JsonProperty, Column(Name = "created_at", DbType = "timestamp", CanInsert = false, CanUpdate = false)]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty, Column(Name = "updated_at", DbType = "timestamp", CanInsert = false, CanUpdate = false)]
        public DateTime? UpdatedAt { get; set; }
    }
} 
