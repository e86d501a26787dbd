/*
 * Maps a row of admin_access_tokens to a JSON-serializable object, holding a token string with its
 * name, abilities text, owner id and type, and last-use time. It has the same shape as
 * PersonalAccessToken but uses its own table. Tag is ignored by the ORM yet still written to JSON.
 */
using System;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.User
{
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "admin_access_tokens")]
    public class AdminAccessToken
    {
        /// <summary>
        /// 数据库自增id
        /// </summary>
        [JsonProperty]
        [Column(Name = "id", DbType = "bigint unsigned", IsPrimary = true, IsIdentity = true)]
        public ulong Id { get; set; }

        /// <summary>
        /// Abilities is a text column, so it has no varchar length cap here.
        /// </summary>
        [JsonProperty, Column(Name = "abilities", DbType = "text")]
        public string Abilities { get; set; }

        [JsonProperty, Column(Name = "name")]
        public string Name { get; set; }

        [JsonProperty, Column(Name = "token", DbType = "varchar(200)")]
        public string Token { get; set; }

        /// <summary>
        /// TokenableId is a non-nullable unsigned 64-bit value, so a new object holds 0 until it is
        /// assigned.
        /// </summary>
        [JsonProperty, Column(Name = "tokenable_id", DbType = "bigint unsigned")]
        public ulong TokenableId { get; set; }

        [JsonProperty, Column(Name = "tokenable_type")]
        public string TokenableType { get; set; }

        [JsonProperty, Column(Name = "last_used_at", DbType = "timestamp")]
        public DateTime? LastUsedAt { get; set; }

        [JsonProperty, Column(Name = "created_at", DbType = "timestamp", CanInsert = false, CanUpdate = false)]
        public DateTime? CreatedAt { get; set; }

        /// <summary>
        /// Created and updated times are never sent in inserts or updates and are filled only when
        /// the row is read.
        /// </summary>
        [JsonProperty, Column(Name = "updated_at", DbType = "timestamp", CanInsert = false, CanUpdate = false)]
        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// 标签
        /// </summary>
        [JsonProperty]
        [Column(IsIgnore = true)]
        public virtual string Tag { get; set; }
    }
}
