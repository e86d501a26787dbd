/*
 * Holds token details; the constructor sets every string to empty and CreateAt to local now, so no
 * property starts null.
 */
using System;

namespace ralnoTia.Models
{
    public class TokenInfoModel
    {
        public TokenInfoModel()
        {
            UserID = string.Empty;
            Password = string.Empty;
            Icon = string.Empty;
            Tag = string.Empty;

            CreateAt = DateTime.Now;
        }

        public string UserID { get; set; }

        public string Password { get; set; }

        public string Icon { get; set; }

        public string Tag { get; set; }

        public DateTime CreateAt { get; set; }
    }
}
