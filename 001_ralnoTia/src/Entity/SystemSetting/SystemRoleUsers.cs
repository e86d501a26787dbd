/*
 * Maps a row of system_role_users, which pairs a role with a user and can also carry that role's
 * permission rows. Those rows are loaded through a FreeSql navigation keyed on RoleId, not on a
 * primary key.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ralnoTia.Entity.SystemSetting
{
    [TableAttribute(Name = "system_role_users")]
    [JsonObject(MemberSerialization.OptIn)]
    public class SystemRoleUsers
    {
        [ColumnAttribute(Name = "role_id", DbType = "int")]
        [JsonProperty]
        public int RoleId { get; set; }

        [ColumnAttribute(Name = "user_id", DbType = "int unsigned")]
        [JsonProperty]
        public uint UserId { get; set; }

        [ColumnAttribute(Name = "created_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        [JsonProperty]
        public DateTime? CreatedAt { get; set; }

        [ColumnAttribute(Name = "updated_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        [JsonProperty]
        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// TempPrimary makes FreeSql match this class's RoleId against
        /// SystemRolePermissions.RoleId, because this class declares no primary key. The list is
        /// null until a query includes it.
        /// </summary>
        [NavigateAttribute("RoleId", TempPrimary = "RoleId")]
        [JsonProperty]
        public List<SystemRolePermissions>? Permissions { get; set; }
    }
}
