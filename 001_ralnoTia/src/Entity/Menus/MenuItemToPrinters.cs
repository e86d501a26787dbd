/*
 * Maps a link row in menu_item_to_printers that assigns an item to a printer, ordered by Sort.
 * Most columns carry no DbType, so FreeSql derives their types from the uint and DateTime?
 * properties. The two timestamps are read but never written.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using ralnoTia.Entity.Setting;

namespace ralnoTia.Entity.Menus
{
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "menu_item_to_printers")]
    public class MenuItemToPrinters
    {
        [JsonProperty]
        /// <summary>
        /// ID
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
        /// 打印机ID
        /// </summary>
        [Column(Name = "printer_id")]
        public uint PrinterId { get; set; }

        /// <summary>
        /// Unsigned and non-nullable, so a sort left unset is stored as 0 and ties with any other
        /// row left at 0.
        /// </summary>
        [JsonProperty]
        /// <summary>
        /// 排序
        /// </summary>
        [Column(Name = "sort")]
        public uint Sort { get; set; }

        /// <summary>
        /// Skipped on insert and update, so these hold only what the database row already contains.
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

        #region FreeSql数据关联
        /// <summary>
        /// Many-to-one: FreeSql matches PrinterId against the primary key of SettingPrinterLists to
        /// load the single printer.
        /// </summary>
        [JsonProperty]
        [Navigate(nameof(PrinterId))]
        public SettingPrinterLists Printer { get; set; }

        [JsonProperty]
        [Navigate(nameof(PrinterId))]
        public List<SettingPrinterLists> PrinterLists { get; set; }
        #endregion
    }
}
