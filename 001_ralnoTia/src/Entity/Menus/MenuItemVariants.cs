/*
 * Maps one variant of an item from menu_item_variants, linked back to the item by ItemId. Each
 * variant has its own price, surcharge, order and translations. FreeSql reads the timestamps but
 * never writes them.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using ralnoTia.Entity.Common;

namespace ralnoTia.Entity.Menus
{
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "menu_item_variants")]
    public class MenuItemVariants
    {
        [JsonProperty]
        /// <summary>
        /// 自增主键ID
        /// </summary>
        [Column(Name = "id", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        [JsonProperty]
        /// <summary>
        /// 菜品ID
        /// </summary>
        [Column(Name = "item_id")]
        public uint ItemId { get; set; }

        [JsonProperty]
        /// <summary>
        /// 规格名称（如小、中、大）
        /// </summary>
        [Column(Name = "name", DbType = "varchar(45)")]
        public string Name { get; set; }

        /// <summary>
        /// Nullable and without a DbType, unlike ExtraPrice. A variant may therefore lack a price
        /// of its own, while its surcharge is always present and defaults to 0.
        /// </summary>
        [JsonProperty]
        /// <summary>
        /// 规格价格
        /// </summary>
        [Column(Name = "price")]
        public decimal? Price { get; set; }

        /// <summary>
        /// decimal(10,2) holds at most eight integer and two fractional digits, so the largest
        /// value is 99999999.99; a value such as 1.255 is rounded to two places by the database.
        /// </summary>
        [JsonProperty]
        /// <summary>
        /// 加价
        /// </summary>
        [Column(Name = "extra_price", DbType = "decimal(10,2) unsigned")]
        public decimal ExtraPrice { get; set; }

        [JsonProperty]
        /// <summary>
        /// 排序
        /// </summary>
        [Column(Name = "sort")]
        public uint? Sort { get; set; }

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

        #region FreeSql data relationship
        /// <summary>
        /// Loads the LanguageList rows whose RefId equals this variant's Id.
        /// </summary>
        [JsonProperty]
        [Navigate("RefId")]
        public List<LanguageList> Language { get; set; }
        #endregion
    }
}
