using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System.Collections.Generic;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Setting;

namespace ralnoTia.Entity.Menus
{
    /// <summary>
    /// Modifier (add-on choice) in a modifier category.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "modify_items")]
    public class ModifyItems
    {
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        [JsonProperty]
        [Column(Name = "category_id", DbType = "int unsigned")]
        public uint CategoryId { get; set; }

        [JsonProperty]
        [Column(Name = "name", DbType = "varchar(145)")]
        public string Name { get; set; }

        [JsonProperty]
        [Column(Name = "price", DbType = "decimal(10,2)")]
        public decimal Price { get; set; }

        [JsonProperty]
        [Column(Name = "sort")]
        public int? Sort { get; set; }

        /// <summary>
        /// 1: print to the printers in ModifyItemToPrinters
        /// </summary>
        [JsonProperty]
        [Column(Name = "print")]
        public sbyte? Print { get; set; }

        /// <summary>
        /// Sort of the item link this modifier was read through (MenuItemToModifies.Sort); set in code.
        /// </summary>
        [JsonProperty]
        [Column(IsIgnore = true)]
        public uint MSort { get; set; }

        /// <summary>
        /// Default selection from MenuItemToModifies.Selected; set in code.
        /// </summary>
        [JsonProperty]
        [Column(IsIgnore = true)]
        public sbyte? Selected { get; set; }

        [JsonProperty]
        [Navigate("RefId")]
        public List<LanguageList> Language { get; set; }

        /// <summary>
        /// Filled in code from ModifyItemToPrinters.
        /// </summary>
        [JsonProperty]
        [Column(IsIgnore = true)]
        public List<SettingPrinterLists> Printers { get; set; }
    }
}
