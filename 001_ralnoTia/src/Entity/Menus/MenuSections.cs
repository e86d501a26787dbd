/*
 * Maps an option section from menu_sections with styling, order, notes and a display status.
 * Navigation properties tie the section to item link rows, section items, section modifiers and
 * translations. Every member is serialized, and FreeSql reads the timestamps but never writes
 * them.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using ralnoTia.Entity.Common;

namespace ralnoTia.Entity.Menus
{
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "menu_sections")]
    public class MenuSections
    {
        /// <summary>
        /// Identity primary key; SectionId in MenuItemToSections, MenuSectionItems and
        /// MenuSectionModifies is matched against this value.
        /// </summary>
        [JsonProperty]
        /// <summary>
        /// 菜品规格ID
        /// </summary>
        [Column(Name = "id", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        [JsonProperty]
        /// <summary>
        /// 背景颜色
        /// </summary>
        [Column(Name = "bg_color", DbType = "varchar(45)")]
        public string BgColor { get; set; }

        [JsonProperty]
        /// <summary>
        /// 字体颜色
        /// </summary>
        [Column(Name = "font_color", DbType = "varchar(45)")]
        public string FontColor { get; set; }

        [JsonProperty]
        /// <summary>
        /// 字体大小
        /// </summary>
        [Column(Name = "font_size", DbType = "varchar(45)")]
        public string FontSize { get; set; }

        [JsonProperty]
        /// <summary>
        /// 字体粗细
        /// </summary>
        [Column(Name = "font_weight", DbType = "varchar(45)")]
        public string FontWeight { get; set; }

        [JsonProperty]
        /// <summary>
        /// 规格名称
        /// </summary>
        [Column(Name = "name", DbType = "varchar(45)")]
        public string Name { get; set; }

        [JsonProperty]
        /// <summary>
        /// 排序
        /// </summary>
        [Column(Name = "sort")]
        public int? Sort { get; set; }

        [JsonProperty]
        /// <summary>
        /// 备注
        /// </summary>
        [Column(Name = "notes", DbType = "varchar(245)")]
        public string Notes { get; set; }

        [JsonProperty]
        /// <summary>
        /// 状态(0不显示，1显示)
        /// </summary>
        [Column(Name = "status")]
        public sbyte? Status { get; set; }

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

        #region FreeSql数据关联
        /// <summary>
        /// TempPrimary makes FreeSql match this Id against MenuItemToSections.SectionId rather than
        /// against that table's primary key.
        /// </summary>
        [JsonProperty]
        [Navigate(nameof(Id), TempPrimary = "SectionId")]
        public MenuItemToSections ITS { get; set; }

        [JsonProperty]
        [Navigate(nameof(Id))]
        public MenuSectionItems SectionItem { get; set; }

        /// <summary>
        /// One-to-many: loads the MenuSectionItems rows whose SectionId equals this Id.
        /// </summary>
        [JsonProperty]
        [Navigate("SectionId")]
        public List<MenuSectionItems> SectionItemLists { get; set; }

        [JsonProperty]
        [Navigate(nameof(Id))]
        public MenuSectionModifies SectionModify { get; set; }

        /// <summary>
        /// One-to-many: loads the MenuSectionModifies rows whose SectionId equals this Id.
        /// </summary>
        [JsonProperty]
        [Navigate("SectionId")]
        public List<MenuSectionModifies> SectionModifyLists { get; set; }

        /// <summary>
        /// Loads the LanguageList rows whose RefId equals this section's Id.
        /// </summary>
        [JsonProperty]
        [Navigate("RefId")]
        public List<LanguageList> Language { get; set; }
        #endregion
    }
}
