/*
 * Maps a role row from system_roles and exposes the role's permission links. The links are loaded
 * through a navigation that matches SystemRolePermissions.RoleId against this role's Id.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ralnoTia.Entity.SystemSetting
{
    [TableAttribute(Name = "system_roles")]
    [JsonObject(MemberSerialization.OptIn)]
    public class SystemRoles
    {
        /// <summary>
        /// The database assigns this identity value on insert. Link tables refer to it as RoleId.
        /// </summary>
        [ColumnAttribute(Name = "id", DbType = "int", IsPrimary = true, IsIdentity = true)]
        [JsonProperty]
        public int Id { get; set; }

        [ColumnAttribute(Name = "name", DbType = "varchar(50)")]
        [JsonProperty]
        public string Name { get; set; }

        [ColumnAttribute(Name = "slug", DbType = "varchar(50)")]
        [JsonProperty]
        public string Slug { get; set; }

        [ColumnAttribute(Name = "created_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        [JsonProperty]
        public DateTime? CreatedAt { get; set; }

        [ColumnAttribute(Name = "updated_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        [JsonProperty]
        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// One-to-many on SystemRolePermissions.RoleId. It stays null unless a query includes it.
        /// </summary>
        [NavigateAttribute("RoleId")]
        [JsonProperty]
        public List<SystemRolePermissions>? Permissions { get; set; }
    }
}
