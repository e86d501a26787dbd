/*
 * Maps menu_item_to_happy_hour for FreeSql with only id, item_id and sort. Serialization is
 * opt-in, so only members marked JsonProperty reach JSON.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Menus
{
    /// <summary>
    /// Happy-hour row of a menu item (MenuItems.HappyHour).
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "menu_item_to_happy_hour")]
    public class MenuItemToHappyHour
    {
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// The menu item this row belongs to.
        /// </summary>
        [JsonProperty]
        [Column(Name = "item_id", DbType = "int unsigned")]
        public uint ItemId { get; set; }

        [JsonProperty]
        [Column(Name = "sort", DbType = "int unsigned")]
        public uint Sort { get; set; }
    }
}
