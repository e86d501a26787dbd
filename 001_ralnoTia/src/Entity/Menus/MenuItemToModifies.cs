/*
 * Maps a link row in menu_item_to_modifies that pairs an item with a modifier and gives the pair
 * its own sort order and selected flag. Every member, including the navigation properties, is
 * serialized. FreeSql never writes the two timestamps.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ralnoTia.Entity.Menus
{
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "menu_item_to_modifies")]
    public class MenuItemToModifies
    {
        [JsonProperty]
        /// <summary>
        /// ID
        /// </summary>
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// The column is declared int unsigned to match the uint property, so an id left unset is
        /// written as 0, not null.
        /// </summary>
        [JsonProperty]
        /// <summary>
        /// 品项ID
        /// </summary>
        [Column(Name = "item_id", DbType = "int unsigned")]
        public uint ItemId { get; set; }

        [JsonProperty]
        /// <summary>
        /// 配菜ID
        /// </summary>
        [Column(Name = "modify_id", DbType = "int unsigned")]
        public uint ModifyId { get; set; }

        [JsonProperty]
        /// <summary>
        /// 排序
        /// </summary>
        [Column(Name = "sort", DbType = "int unsigned")]
        public uint Sort { get; set; }

        /// <summary>
        /// Nullable, so a link row may carry no selection state at all, unlike the non-null Sort.
        /// </summary>
        [JsonProperty]
        /// <summary>
        /// 是否选中（0没选中，1选中）
        /// </summary>
        [Column(Name = "selected")]
        public sbyte? Selected { get; set; }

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

        #region FreeSql data relationships
        /// <summary>
        /// Many-to-one: FreeSql matches ModifyId against the primary key of ModifyItems to load the
        /// single modifier.
        /// </summary>
        [JsonProperty]
        [Navigate(nameof(ModifyId))]
        public ModifyItems Modify { get; set; }

        [JsonProperty]
        [Navigate(nameof(Id))]
        public List<ModifyItems> ModifyLists { get; set; }
        #endregion
    }
}
