/*
 * Maps the menu_item_to_sections link between an item and a section, with per-item limits (Min,
 * Max, Repeat) and an order. Besides the plain many-to-one Section, three list navigations use
 * TempPrimary so they join on this row's SectionId rather than its own Id. Each of those lists
 * therefore holds rows tied to the same section, whichever item this link belongs to.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ralnoTia.Entity.Menus
{
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "menu_item_to_sections")]
    public class MenuItemToSections
    {
        [JsonProperty]
        /// <summary>
        /// ID
        /// </summary>
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        [JsonProperty]
        /// <summary>
        /// 品项ID
        /// </summary>
        [Column(Name = "item_id", DbType = "int unsigned")]
        public uint ItemId { get; set; }

        [JsonProperty]
        /// <summary>
        /// 规格项ID
        /// </summary>
        [Column(Name = "section_id", DbType = "int unsigned")]
        public uint SectionId { get; set; }

        /// <summary>
        /// Null leaves the bound unset, and the class does not compare Min with Max.
        /// </summary>
        [JsonProperty]
        /// <summary>
        /// 最大数量
        /// </summary>
        [Column(Name = "max")]
        public uint? Max { get; set; }

        [JsonProperty]
        /// <summary>
        /// 最小数量
        /// </summary>
        [Column(Name = "min")]
        public uint? Min { get; set; }

        /// <summary>
        /// The property is named Repeat but maps to the repeats column.
        /// </summary>
        [JsonProperty]
        /// <summary>
        /// 是否可重复（0否，1是）
        /// </summary>
        [Column(Name = "repeats")]
        public sbyte? Repeat { get; set; }

        [JsonProperty]
        /// <summary>
        /// 排序
        /// </summary>
        [Column(Name = "sort",DbType = "int unsigned")]
        public uint Sort { get; set; }

        [JsonProperty]
        /// <summary>
        /// 创建时间
        /// </summary>
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty]
        /// <summary>
        /// 更新时间
        /// </summary>
        [Column(Name = "updated_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// Many-to-one: FreeSql matches SectionId against the primary key of MenuSections.
        /// </summary>
        [JsonProperty]
        [Navigate(nameof(SectionId))]
        public MenuSections Section { get; set; }

        /// <summary>
        /// One-to-many: loads the MenuSections rows whose Id equals this row's SectionId. Because
        /// Id is that table's primary key, this yields at most one row.
        /// </summary>
        [JsonProperty]
        [Navigate(nameof(MenuSections.Id), TempPrimary = nameof(SectionId))]
        public List<MenuSections> SectionLists { get; set; }

        /// <summary>
        /// Loads the MenuSectionItems rows whose SectionId equals this row's SectionId.
        /// </summary>
        [JsonProperty]
        [Navigate(nameof(SectionId), TempPrimary = nameof(SectionId))]
        public List<MenuSectionItems> SectionItemLists { get; set; }

        /// <summary>
        /// Loads the MenuSectionModifies rows whose SectionId equals this row's SectionId.
        /// </summary>
        [JsonProperty]
        [Navigate(nameof(SectionId), TempPrimary = nameof(SectionId))]
        public List<MenuSectionModifies> SectionModifyLists { get; set; }
    }
}
