using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System.Collections.Generic;
using ralnoTia.Entity.Common;

namespace ralnoTia.Entity.Menus
{
    /// <summary>
    /// Menu category inside a menu group (GroupId); its items are linked through MenuCategoriesToItems.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "menu_categories")]
    public class MenuCategories
    {
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        [JsonProperty]
        [Column(Name = "group_id", DbType = "int unsigned")]
        public uint GroupId { get; set; }

        [JsonProperty]
        [Column(Name = "name", DbType = "varchar(145)")]
        public string Name { get; set; }

        [JsonProperty]
        [Column(Name = "sort")]
        public int? Sort { get; set; }

        /// <summary>
        /// 1 shown, 0 hidden
        /// </summary>
        [JsonProperty]
        [Column(Name = "status")]
        public sbyte? Status { get; set; }

        /// <summary>
        /// 1 on the online menu
        /// </summary>
        [JsonProperty]
        [Column(Name = "is_online")]
        public sbyte IsOnline { get; set; }

        [JsonProperty]
        [Navigate("RefId")]
        public List<LanguageList> Language { get; set; }

        /// <summary>
        /// Filled in code from MenuCategoriesToItems.
        /// </summary>
        [JsonProperty]
        [Column(IsIgnore = true)]
        public List<MenuItems> Items { get; set; }

        /// <summary>
        /// Filled in code from MenuCategoryToModifies.
        /// </summary>
        [JsonProperty]
        [Column(IsIgnore = true)]
        public List<ModifyItems> Modifies { get; set; }

        [JsonProperty]
        [Navigate("CategoryId")]
        public List<MenuCategoryToSpecialHour> SpecialHour { get; set; }

        /// <summary>
        /// Filled in code: the course row whose CategoryId is this category.
        /// </summary>
        [JsonProperty]
        [Column(IsIgnore = true)]
        public MenuCourse MenuCourses { get; set; }
    }
}
