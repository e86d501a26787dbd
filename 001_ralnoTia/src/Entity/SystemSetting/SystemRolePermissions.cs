/*
 * Maps a row of system_role_permissions, which links a role to a permission and carries an HTTP
 * method. No key is declared on this class. SystemRoles and SystemRoleUsers both load these rows
 * by matching RoleId.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace ralnoTia.Entity.SystemSetting
{
    [TableAttribute(Name = "system_role_permissions")]
    [JsonObject(MemberSerialization.OptIn)]
    public class SystemRolePermissions
    {
        /// <summary>
        /// Both role navigations match on this value, so it must equal the role's id for the row to
        /// appear.
        /// </summary>
        [ColumnAttribute(Name = "role_id", DbType = "int")]
        [JsonProperty]
        public int RoleId { get; set; }

        [ColumnAttribute(Name = "permission_id", DbType = "int")]
        [JsonProperty]
        public int PermissionId { get; set; }

        [ColumnAttribute(Name = "http_method")]
        [JsonProperty]
        public string HttpMethod { get; set; }

        /// <summary>
        /// Filled by the database, since inserts and updates skip it.
        /// </summary>
        [ColumnAttribute(Name = "created_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        [JsonProperty]
        public DateTime? CreatedAt { get; set; }

        [ColumnAttribute(Name = "updated_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        [JsonProperty]
        public DateTime? UpdatedAt { get; set; }
    }
}
