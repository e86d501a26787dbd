/*
 * Maps an order type row from system_order_type and carries the list of its menu category links.
 * It extends BaseEntity. The OrderTypeToMenuCategory list is filled through FreeSql navigation,
 * matching link rows whose OrderTypeId equals this entity's key. Every mapped property is marked
 * for opt-in JSON output.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using ralnoTia.Entity.Sync;

namespace ralnoTia.Entity.SystemSetting
{
    [TableAttribute(Name = "system_order_type")]
    [JsonObject(MemberSerialization.OptIn)]
    public class SystemOrderType : BaseEntity
    {

        [ColumnAttribute(Name = "type", DbType = "tinyint")]
        [JsonProperty]
        public SByte? Type { get; set; }


        [ColumnAttribute(Name = "duty_free", DbType = "tinyint")]
        [JsonProperty]
        public SByte? DutyFree { get; set; }


        [ColumnAttribute(Name = "notes", DbType = "varchar(245)")]
        [JsonProperty]
        public string Notes { get; set; }


        /// <summary>
        /// The database column is varchar while the property is an int, so the stored text is read
        /// into an integer.
        /// </summary>
        [ColumnAttribute(Name = "scope", DbType = "varchar(145)")]
        [JsonProperty]
        public int Scope { get; set; }


        [ColumnAttribute(Name = "is_print", DbType = "tinyint")]
        [JsonProperty]
        public SByte IsPrint { get; set; }


        [ColumnAttribute(Name = "slug", DbType = "varchar(45)")]
        [JsonProperty]
        public string Slug { get; set; }


        [ColumnAttribute(Name = "sort", DbType = "int")]
        [JsonProperty]
        public int? Sort { get; set; }


        [ColumnAttribute(Name = "status", DbType = "tinyint")]
        [JsonProperty]
        public SByte? Status { get; set; }


        [ColumnAttribute(Name = "title", DbType = "varchar(45)")]
        [JsonProperty]
        public string Title { get; set; }

        /// <summary>
        /// One-to-many navigation on SystemOrderTypeToMenuCategory.OrderTypeId. It stays null
        /// unless a query asks FreeSql to include it.
        /// </summary>
        [NavigateAttribute("OrderTypeId")]
        [JsonProperty]
        public List<SystemOrderTypeToMenuCategory>? OrderTypeToMenuCategory { get; set; }

        /// <summary>
        /// New objects start at 0, so an insert writes 0 unless the caller sets another value.
        /// </summary>
        [ColumnAttribute(Name = "is_ignore", DbType = "tinyint")]
        [JsonProperty]
        public SByte IsIgnore { get; set; } = 0;
    }
}
