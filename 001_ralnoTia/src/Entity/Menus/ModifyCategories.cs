/*
 * Maps modify_categories. Its names come from LanguageList rows keyed by RefId, and its modifiers
 * from ModifyItems rows whose CategoryId equals this Id.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System.Collections.Generic;
using ralnoTia.Entity.Common;

namespace ralnoTia.Entity.Menus
{
    /// <summary>
    /// Category of modifiers.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "modify_categories")]
    public class ModifyCategories
    {
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        [JsonProperty]
        [Column(Name = "sort")]
        public int? Sort { get; set; }

        [JsonProperty]
        [Navigate("RefId")]
        public List<LanguageList> Language { get; set; }

        /// <summary>
        /// One-to-many on ModifyItems.CategoryId; each modifier belongs to one category through
        /// that column.
        /// </summary>
        [JsonProperty]
        [Navigate("CategoryId")]
        public List<ModifyItems> ModifyItemLists { get; set; }
    }
}
