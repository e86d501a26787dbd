/*
 * Maps the menu_addons table for FreeSql. Serialization is opt-in, so only members marked
 * JsonProperty reach JSON, and the add-on's text lives only in the linked language rows.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System.Collections.Generic;
using ralnoTia.Entity.Common;

namespace ralnoTia.Entity.Menus
{
    /// <summary>
    /// Add-on list entry; its names are in Language.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "menu_addons")]
    public class MenuAddons
    {
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        [JsonProperty]
        [Column(Name = "sort")]
        public int? Sort { get; set; }

        [JsonProperty]
        [Column(Name = "status")]
        public sbyte? Status { get; set; }

        /// <summary>
        /// One-to-many: FreeSql loads the LanguageList rows whose RefId equals this Id.
        /// </summary>
        [JsonProperty]
        [Navigate("RefId")]
        public List<LanguageList> Language { get; set; }
    }
}
