/*
 * Maps a sellable item from menu_items, covering its display styling, pricing, tax and stock
 * flags. Through list navigations it also reaches its variants, its link rows to categories,
 * printers, modifiers and sections, its happy-hour rows and its translations. Most lists join on
 * the child's ItemId against this Id. Sections instead reaches MenuSections through
 * MenuItemToSections rows. The lists stay null unless a query loads them, and every member,
 * Base64Icon included, is serialized.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Setting;

namespace ralnoTia.Entity.Menus
{
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "menu_items")]
    public class MenuItems
    {
        /// <summary>
        /// Identity key assigned by the database on insert; every ItemId in the link and variant
        /// tables refers to this value.
        /// </summary>
        [JsonProperty]
        /// <summary>
        /// 产品ID
        /// </summary>
        [Column(Name = "id", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        [JsonProperty]
        /// <summary>
        /// 产品(菜品)名称
        /// </summary>
        [Column(Name = "name", DbType = "varchar(145)")]
        public string Name { get; set; }

        [JsonProperty]
        /// <summary>
        /// 背景颜色
        /// </summary>
        [Column(Name = "bg_color", DbType = "varchar(45)")]
        public string BgColor { get; set; }

        [JsonProperty]
        /// <summary>
        /// 产品描述，备注
        /// </summary>
        [Column(Name = "description", DbType = "varchar(245)")]
        public string Description { get; set; }

        [JsonProperty]
        /// <summary>
        /// 可折扣
        /// </summary>
        [Column(Name = "is_discountable")]
        public sbyte? IsDiscountable { get; set; }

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
        /// 是否有多规格
        /// </summary>
        [Column(Name = "has_variants", DbType = "tinyint(4)")]
        public sbyte? HasVariants { get; set; }

        [JsonProperty]
        /// <summary>
        /// 图片图标
        /// </summary>
        [Column(Name = "icon", DbType = "varchar(245)")]
        public string Icon { get; set; }

        [JsonProperty]
        /// <summary>
        /// 菜品物料号
        /// </summary>
        [Column(Name = "item_code", DbType = "varchar(45)")]
        public string ItemCode { get; set; }

        /// <summary>
        /// A byte, so the code can never be negative; null means no type is set.
        /// </summary>
        [JsonProperty]
        /// <summary>
        /// 商品类型  1 菜品 2 套餐 3 加料
        /// </summary>
        [Column(Name = "item_type")]
        public byte? ItemType { get; set; }

        [JsonProperty]
        /// <summary>
        /// 是否可多选（加料1可多选，0不可多选）
        /// </summary>
        [Column(Name = "is_modifiable")]
        public sbyte? Modifiable { get; set; }

        /// <summary>
        /// Price, ExtraPrice and Cost share decimal(10,2) unsigned, which allows at most
        /// 99999999.99 and is rounded to two places by the database. All three are non-nullable, so
        /// a new item writes 0 for any of them left unset.
        /// </summary>
        [JsonProperty]
        /// <summary>
        /// 基础价格
        /// </summary>
        [Column(Name = "price", DbType = "decimal(10,2) unsigned")]
        public decimal Price { get; set; }

        [JsonProperty]
        /// <summary>
        /// 加价
        /// </summary>
        [Column(Name = "extra_price", DbType = "decimal(10,2) unsigned")]
        public decimal ExtraPrice { get; set; }

        [JsonProperty]
        /// <summary>
        /// 成本
        /// </summary>
        [Column(Name = "cost", DbType = "decimal(10,2) unsigned")]
        public decimal Cost { get; set; }

        [JsonProperty]
        /// <summary>
        /// 是否推荐(0不推荐，1推荐)
        /// </summary>
        [Column(Name = "recommend")]
        public sbyte? Recommend { get; set; }

        [JsonProperty]
        /// <summary>
        /// 产品(菜品)短标题
        /// </summary>
        [Column(Name = "short_words", DbType = "varchar(45)")]
        public string ShortWords { get; set; }

        [JsonProperty]
        /// <summary>
        /// 排序
        /// </summary>
        [Column(Name = "sort")]
        public int? Sort { get; set; }

        [JsonProperty]
        /// <summary>
        /// 是否辣(0不辣，1微辣，2中辣，3特辣)
        /// </summary>
        [Column(Name = "spicy")]
        public sbyte? Spicy { get; set; }

        [JsonProperty]
        /// <summary>
        /// 是否沽清（0，1沽清）
        /// </summary>
        [Column(Name = "out_of_stock")]
        public sbyte? OutOfStock { get; set; }

        [JsonProperty]
        /// <summary>
        /// 状态（不显示就是0，1显示）
        /// </summary>
        [Column(Name = "status")]
        public sbyte? Status { get; set; }

        [JsonProperty]
        /// <summary>
        /// 用于前台显示KG的重量计算，无需单位，只需数值
        /// </summary>
        [Column(Name = "tare")]
        public int? Tare { get; set; }

        /// <summary>
        /// A plain string column with no DbType. The class neither parses nor checks the id list,
        /// so a value such as "1,3" is stored exactly as given.
        /// </summary>
        [JsonProperty]
        /// <summary>
        /// 税id（s.tax.id）多个税用逗号分开
        /// </summary>
        [Column(Name = "tax")]
        public string Tax { get; set; }

        /// <summary>
        /// Taxable is a nullable byte while IsForceTax below is a non-null sbyte, so only Taxable
        /// can be null.
        /// </summary>
        [JsonProperty]
        /// <summary>
        /// 是否可纳税1是，0不是
        /// </summary>
        [Column(Name = "is_taxable")]
        public byte? Taxable { get; set; }

        [JsonProperty]
        /// <summary>
        /// 菜单是否上架（0下架 1上架）
        /// </summary>
        [Column(Name = "is_online")]
        public sbyte IsOnline { get; set; }

        [JsonProperty]
        /// <summary>
        /// 是否强制需要纳税1是，0不是
        /// </summary>
        [Column(Name = "is_force_tax")]
        public sbyte IsForceTax { get; set; }

        /// <summary>
        /// Non-nullable, unlike the timestamps of the other entities: an item built in code holds
        /// DateTime.MinValue here until it is read from the database. FreeSql never writes this
        /// column on insert or update.
        /// </summary>
        [JsonProperty]
        /// <summary>
        /// 创建时间
        /// </summary>
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        public DateTime CreatedAt { get; set; }

        [JsonProperty]
        /// <summary>
        /// 更新时间
        /// </summary>
        [Column(Name = "updated_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        public DateTime UpdatedAt { get; set; }

        #region
        /// <summary>
        /// Initialized to 0 rather than null, so an item created in code inserts 0 unless MenuType
        /// is set.
        /// </summary>
        [JsonProperty]
        [Column(Name = "menu_type", DbType = "int unsigned")]
        /// <summary>
        /// 菜品类型
        /// </summary>
        public uint? MenuType { get; set; } = 0;

        /// <summary>
        /// Inventory, Quantity, ForceModify and IsBuffet all start at 0 on a new object, so an
        /// insert writes 0 for any of them left untouched.
        /// </summary>
        [JsonProperty]
        /// <summary>
        /// 是否库存
        /// </summary>
        [Column(Name = "is_inventory")]
        public sbyte Inventory { get; set; } = 0;

        /// <summary>
        /// A signed int, so the type allows a stock count below zero.
        /// </summary>
        [JsonProperty]
        /// <summary>
        /// 库存
        /// </summary>
        [Column(Name = "quantity")]
        public int Quantity { get; set; } = 0;

        [JsonProperty]
        /// <summary>
        /// 强制添加配菜
        /// </summary>
        [Column(Name = "force_modify")]
        public sbyte ForceModify { get; set; } = 0;

        [JsonProperty]
        [Column(Name = "is_buffet")]
        public sbyte IsBuffet { get; set; } = 0;
        #endregion

        #region data relationship
        [JsonProperty]
        [Navigate(nameof(Id))]
        public List<ModifyItems> Modifies { get; set; }

        /// <summary>
        /// Many-to-many: FreeSql loads the MenuSections reached through the MenuItemToSections rows
        /// that belong to this item.
        /// </summary>
        [JsonProperty]
        [Navigate(ManyToMany = typeof(MenuItemToSections))]
        public List<MenuSections> Sections { get; set; }

        [JsonProperty]
        [Navigate(nameof(Id))]
        public List<SettingPrinterLists> Printers { get; set; }

        /// <summary>
        /// Loads the MenuItemToHappyHour rows whose ItemId equals this Id.
        /// </summary>
        [JsonProperty]
        [Navigate("ItemId")]
        public List<MenuItemToHappyHour> HappyHour { get; set; }

        [JsonProperty]
        [Navigate("ItemId")]
        public List<MenuCategoriesToItems> ITC { get; set; }

        [JsonProperty]
        [Navigate("ItemId")]
        public List<MenuItemToPrinters> ITP { get; set; }

        [JsonProperty]
        [Navigate("ItemId")]
        public List<MenuItemToModifies> ITM { get; set; }

        /// <summary>
        /// ITS returns the raw link rows with their Min, Max, Repeat and Sort, whereas Sections
        /// returns only the section entities.
        /// </summary>
        [JsonProperty]
        [Navigate("ItemId")]
        public List<MenuItemToSections> ITS { get; set; }

        /// <summary>
        /// Loads the MenuItemVariants rows whose ItemId equals this Id.
        /// </summary>
        [JsonProperty]
        [Navigate("ItemId")]
        public List<MenuItemVariants> VariantLists { get; set; }

        /// <summary>
        /// FreeSql ignores this property, so it is never read from or written to menu_items, yet
        /// JsonProperty still puts it in the JSON. It is filled only by code that sets it.
        /// </summary>
        [JsonProperty]
        [Column(IsIgnore = true)]
        public string Base64Icon { get; set; }

        /// <summary>
        /// Loads the LanguageList rows whose RefId equals this item's Id.
        /// </summary>
        [JsonProperty]
        [Navigate("RefId")]
        public List<LanguageList> Language { get; set; }
        #endregion
    }
}
