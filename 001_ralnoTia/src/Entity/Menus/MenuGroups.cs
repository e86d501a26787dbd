/*
 * Maps one row of the menu_groups table through FreeSql and serializes it with Newtonsoft.Json.
 * The class opts in to serialization and every member carries JsonProperty, so all columns and all
 * three navigation properties appear in the JSON. The navigation properties stay null until a
 * query asks FreeSql to load them, so a serialized group includes its categories and translations
 * only when the caller loaded them.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using ralnoTia.Entity.Common;

namespace ralnoTia.Entity.Menus
{
    /// <summary>
    /// Opt-in serialization means a property added later stays out of the JSON unless it is also
    /// given JsonProperty.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "menu_groups")]
    public class MenuGroups
    {
        /// <summary>
        /// Identity primary key: FreeSql leaves it out of the insert and reads back the value the
        /// database assigns. The category list and the translation rows point back to this value.
        /// </summary>
        [JsonProperty]
        /// <summary>
        /// 分类ID
        /// </summary>
        [Column(Name = "id", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        [JsonProperty]
        /// <summary>
        /// 菜品分类背景颜色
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
        /// 名称
        /// </summary>
        [Column(Name = "name", DbType = "varchar(45)")]
        public string Name { get; set; }

        /// <summary>
        /// Stored in a text column rather than varchar(45), so it is not held to the 45-character
        /// limit of the other string columns.
        /// </summary>
        [JsonProperty]
        /// <summary>
        /// 菜单排期
        /// </summary>
        [Column(Name = "availability", DbType ="text")]
        public string Availability { get; set; }

        [JsonProperty]
        /// <summary>
        /// 排序
        /// </summary>
        [Column(Name = "sort")]
        public int? Sort { get; set; }

        [JsonProperty]
        /// <summary>
        /// 图标
        /// </summary>
        [Column(Name = "icon", DbType = "varchar(245)")]
        public string Icon { get; set; }

        [JsonProperty]
        /// <summary>
        /// 状态（0不显示，1显示）
        /// </summary>
        [Column(Name = "status")]
        public sbyte? Status { get; set; }

        [JsonProperty]
        /// <summary>
        /// 菜单是否上架（0下架 1上架）
        /// </summary>
        [Column(Name = "is_online")]
        public sbyte IsOnline { get; set; }

        /// <summary>
        /// FreeSql excludes both timestamps from inserts and updates, so a value set in code is
        /// never written; it only reflects what was read back from the row.
        /// </summary>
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

        #region FreeSql 数据关系
        [JsonProperty]
        [Navigate(nameof(Id))]
        public MenuCategories Category { get; set; }

        /// <summary>
        /// One-to-many: loads the MenuCategories rows whose GroupId equals this group's Id.
        /// </summary>
        [JsonProperty]
        [Navigate("GroupId")]
        public List<MenuCategories> CategoryLists { get; set; }

        /// <summary>
        /// Loads the LanguageList rows whose RefId equals this group's Id.
        /// </summary>
        [JsonProperty]
        [Navigate("RefId")]
        public List<LanguageList> Language { get; set; }
        #endregion
    }
}
