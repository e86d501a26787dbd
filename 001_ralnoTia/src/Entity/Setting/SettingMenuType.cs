/*
 * Maps setting_menu_type: a database-generated Id and a Title of up to 45 characters.
 * Newtonsoft.Json reads and writes only the members marked JsonProperty.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Setting
{
    /// <summary>
    /// Menu type (MenuItems.MenuType); reports group by it.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "setting_menu_type")]
    public class SettingMenuType
    {
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        [JsonProperty]
        [Column(Name = "title", DbType = "varchar(45)")]
        public string Title { get; set; }
    }
}
