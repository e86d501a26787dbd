/*
 * Maps menu_category_to_special_hour. MenuCategories.SpecialHour navigates on CategoryId, so
 * FreeSql loads these rows for a category, while SpecialHourId stays a plain number with no
 * navigation here.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Menus
{
    /// <summary>
    /// Link row between a menu category and a special-hour promotion (PromotionSpecialHour).
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "menu_category_to_special_hour")]
    public class MenuCategoryToSpecialHour
    {
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        [JsonProperty]
        [Column(Name = "category_id", DbType = "int unsigned")]
        public uint CategoryId { get; set; }

        /// <summary>
        /// Id of the linked special-hour row; together with CategoryId it forms one link.
        /// </summary>
        [JsonProperty]
        [Column(Name = "special_hour_id", DbType = "int unsigned")]
        public uint SpecialHourId { get; set; }

        [JsonProperty]
        [Column(Name = "sort", DbType = "int unsigned")]
        public uint Sort { get; set; }
    }
}
