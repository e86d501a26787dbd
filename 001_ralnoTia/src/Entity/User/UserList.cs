/*
 * Maps a row of the users table: an account with email, name, password, PIN, icon, barcode, salt,
 * status, sort, punch count and punch time. It also holds a navigation list of role memberships.
 * New objects start with Punch at 0 and Status at 1. RoleUser is filled only when a query loads
 * it.
 */
using System;
using System.Collections.Generic;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using ralnoTia.Entity.SystemSetting;

namespace ralnoTia.Entity.User
{
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "users")]
    public class UserList
    {
        /// <summary>
        /// 数据库自增id
        /// </summary>
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }


        [JsonProperty, Column(Name = "email")]
        public string Email { get; set; }

        [JsonProperty, Column(Name = "email_verified_at", DbType = "timestamp")]
        public DateTime? EmailVerifiedAt { get; set; }

        [JsonProperty, Column(Name = "name")]
        public string Name { get; set; }

        [JsonProperty, Column(Name = "password")]
        public string Password { get; set; }

        [JsonProperty, Column(Name = "pin", DbType = "varchar(45)")]
        public string Pin { get; set; }

        [JsonProperty, Column(Name = "icon", DbType = "varchar(245)")]
        public string Icon { get; set; }

        /// <summary>
        /// Punch is unsigned and non-nullable, so it starts at 0 and cannot hold a negative count.
        /// </summary>
        [JsonProperty, Column(Name = "punch", DbType = "int unsigned")]
        public uint Punch { get; set; } = 0;

        [JsonProperty, Column(Name = "remember_token", DbType = "varchar(100)")]
        public string RememberToken { get; set; }

        [JsonProperty, Column(Name = "barcode", DbType = "varchar(45)")]
        public string Barcode { get; set; }

        [JsonProperty, Column(Name = "salt", DbType = "varchar(45)")]
        public string Salt { get; set; }

        /// <summary>
        /// Status starts at 1 for new users, whereas AdminList and DriverList default to 0.
        /// </summary>
        [JsonProperty, Column(Name = "status", DbType = "tinyint")]
        public sbyte Status { get; set; } = 1;

        [JsonProperty, Column(Name = "sort", DbType = "int unsigned")]
        public uint? Sort { get; set; }

        /// <summary>
        /// PunchTime is a nullable TimeSpan with no DbType, so the ORM chooses its column type.
        /// </summary>
        [JsonProperty, Column(Name = "punch_time")]
        public TimeSpan? PunchTime { get; set; }

        /// <summary>
        /// Timestamps are not sent in inserts or updates and are filled only when the row is read.
        /// </summary>
        [JsonProperty, Column(Name = "created_at", DbType = "timestamp", CanInsert = false, CanUpdate = false)]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty, Column(Name = "updated_at", DbType = "timestamp", CanInsert = false, CanUpdate = false)]
        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// One-to-many navigation to SystemRoleUsers rows whose UserId equals this user's Id. It
        /// has no initializer, so it stays null until a query includes it.
        /// </summary>
        [JsonProperty]
        [Navigate(nameof(SystemRoleUsers.UserId))]
        public List<SystemRoleUsers> RoleUser { get; set; }
    }
}
