/*
 * Collects a personal access token with its user, an admin access token with its admin, and a list
 * of role permissions.
 */
using System.Collections.Generic;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Entity.User;

namespace ralnoTia.Models
{
    public class LoginModel
    {
        public PersonalAccessToken Token { get; set; }

        public UserList User { get; set; }

        public AdminAccessToken AdminToken { get; set; }

        public AdminList Admin { get; set; }

        public List<SystemRolePermissions> Permissions { get; set; }
    }
}
