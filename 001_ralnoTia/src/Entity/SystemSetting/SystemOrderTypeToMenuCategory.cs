/*
 * Maps a link row that pairs one order type with one menu category. It extends BaseEntity.
 * SystemOrderType's navigation collects these rows by their OrderTypeId.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using ralnoTia.Entity.Sync;

namespace ralnoTia.Entity.SystemSetting
{
    [TableAttribute(Name = "system_order_type_to_menu_category")]
    [JsonObject(MemberSerialization.OptIn)]
    public class SystemOrderTypeToMenuCategory: BaseEntity
    {
        [ColumnAttribute(Name = "category_id", DbType = "int unsigned")]
        [JsonProperty]
        public uint CategoryId { get; set; }

        /// <summary>
        /// This is the column SystemOrderType's navigation matches against its own key. A wrong
        /// value attaches the link to another order type.
        /// </summary>
        [ColumnAttribute(Name = "order_type_id", DbType = "int unsigned")]
        [JsonProperty]
        public uint OrderTypeId { get; set; }

        /// <summary>
        /// Database-managed timestamp that inserts and updates skip.
        /// </summary>
        [ColumnAttribute(Name = "created_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        [JsonProperty]
        public DateTime? CreatedAt { get; set; }

        [ColumnAttribute(Name = "updated_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        [JsonProperty]
        public DateTime? UpdatedAt { get; set; }
    }
}
