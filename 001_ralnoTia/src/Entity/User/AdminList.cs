/*
 * Maps a row of the admin table to an object that serializes to JSON. The row is an account with
 * email, name, password, PIN, icon, remember token, salt and status. Every mapped property carries
 * JsonProperty, so the JSON form holds the same fields as the row.
 */
using System;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.User
{
    /// <summary>
    /// Keys here are unsigned 64-bit, unlike the 32-bit key of UserList.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name ="admin")]
    public class AdminList
    {
        /// <summary>
        /// 数据库自增id
        /// </summary>
        [JsonProperty]
        [Column(Name = "id", DbType = "bigint unsigned", IsPrimary = true, IsIdentity = true)]
        public ulong Id { get; set; }

        [JsonProperty, Column(Name = "email")]
        public string Email { get; set; }

        /// <summary>
        /// EmailVerifiedAt is nullable and, unlike the created and updated times, is written on
        /// insert and update.
        /// </summary>
        [JsonProperty, Column(Name = "email_verified_at", DbType = "timestamp")]
        public DateTime? EmailVerifiedAt { get; set; }

        [JsonProperty, Column(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Name, Email and Password have no DbType, so the ORM picks a default string column type
        /// for them.
        /// </summary>
        [JsonProperty, Column(Name = "password")]
        public string Password { get; set; }

        [JsonProperty, Column(Name = "pin", DbType = "varchar(45)")]
        public string Pin { get; set; }

        [JsonProperty, Column(Name = "icon", DbType = "varchar(245)")]
        public string Icon { get; set; }

        [JsonProperty, Column(Name = "remember_token", DbType = "varchar(100)")]
        public string RememberToken { get; set; }

        [JsonProperty, Column(Name = "salt", DbType = "varchar(45)")]
        public string Salt { get; set; }

        /// <summary>
        /// Status has no initializer, so a new admin object starts at 0.
        /// </summary>
        [JsonProperty, Column(Name = "status", DbType = "tinyint")]
        public sbyte Status { get; set; }

        /// <summary>
        /// Both timestamps are left out of inserts and updates and only appear after a read.
        /// </summary>
        [JsonProperty, Column(Name = "created_at", DbType = "timestamp", CanInsert = false, CanUpdate = false)]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty, Column(Name = "updated_at", DbType = "timestamp", CanInsert = false, CanUpdate = false)]
        public DateTime? UpdatedAt { get; set; }
    }
}
