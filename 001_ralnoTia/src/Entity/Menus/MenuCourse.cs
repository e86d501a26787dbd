/*
 * Maps menu_course. FreeSql ignores MenuCategories.MenuCourses, which is filled in code with the
 * row whose CategoryId matches, so this class carries no navigation of its own.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Menus
{
    /// <summary>
    /// Course assigned to a menu category.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "menu_course")]
    public class MenuCourse
    {
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        [JsonProperty]
        [Column(Name = "category_id", DbType = "int unsigned")]
        public uint CategoryId { get; set; }

        [JsonProperty]
        [Column(Name = "sort")]
        public int? Sort { get; set; }
    }
}
