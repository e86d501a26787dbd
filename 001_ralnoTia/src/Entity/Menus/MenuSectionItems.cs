/*
 * Maps menu_section_items, where one row puts a menu item into an option section with a section
 * price. FreeSql loads Language through RefId and Item through ItemId, and JSON carries those
 * loaded navigations along with the columns.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System.Collections.Generic;
using ralnoTia.Entity.Common;

namespace ralnoTia.Entity.Menus
{
    /// <summary>
    /// Menu item offered inside an option section, with its own price in that section.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "menu_section_items")]
    public class MenuSectionItems
    {
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        [JsonProperty]
        [Column(Name = "section_id", DbType = "int unsigned")]
        public uint SectionId { get; set; }

        [JsonProperty]
        [Column(Name = "item_id", DbType = "int unsigned")]
        public uint ItemId { get; set; }

        /// <summary>
        /// Section price as decimal(10,2): eight digits before the point and two after, so at most
        /// 99999999.99.
        /// </summary>
        [JsonProperty]
        [Column(Name = "price", DbType = "decimal(10,2)")]
        public decimal Price { get; set; }

        /// <summary>
        /// 0: the item's own price applies
        /// </summary>
        [JsonProperty]
        [Column(Name = "price_active")]
        public sbyte? PriceActive { get; set; }

        [JsonProperty]
        [Column(Name = "sort")]
        public int? Sort { get; set; }

        [JsonProperty]
        [Column(Name = "status")]
        public sbyte? Status { get; set; }

        [JsonProperty]
        [Navigate("RefId")]
        public List<LanguageList> Language { get; set; }

        /// <summary>
        /// Many-to-one: ItemId must match a MenuItems primary key for FreeSql to load the item.
        /// </summary>
        [JsonProperty]
        [Navigate(nameof(ItemId))]
        public MenuItems Item { get; set; }
    }
}
