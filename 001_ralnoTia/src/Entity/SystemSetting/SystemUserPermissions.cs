/*
 * Maps a row of system_user_permissions, which grants one permission directly to one user. No key
 * is declared, and no navigation is defined on this class.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace ralnoTia.Entity.SystemSetting
{
    [TableAttribute(Name = "system_user_permissions")]
    [JsonObject(MemberSerialization.OptIn)]
    public class SystemUserPermissions
    {
        [ColumnAttribute(Name = "permission_id", DbType = "int")]
        [JsonProperty]
        public int PermissionId { get; set; }

        /// <summary>
        /// Stored as a signed int.
        /// </summary>
        [ColumnAttribute(Name = "user_id", DbType = "int")]
        [JsonProperty]
        public int UserId { get; set; }

        /// <summary>
        /// Both timestamps are written by the database only, because inserts and updates skip them.
        /// </summary>
        [ColumnAttribute(Name = "created_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        [JsonProperty]
        public DateTime? CreatedAt { get; set; }

        [ColumnAttribute(Name = "updated_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        [JsonProperty]
        public DateTime? UpdatedAt { get; set; }
    }
}
