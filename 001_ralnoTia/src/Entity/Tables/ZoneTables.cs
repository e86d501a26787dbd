/*
 * Maps one entry of zone_tables, a table or decoration placed in a zone, together with a
 * navigation list of its orders. Each entry records colours, size, position, seat count, shape and
 * two status values. The OrderList collection links to OrderLists rows through their TableId. The
 * object serializes to JSON through its opt-in properties.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using ralnoTia.Entity.Order;

namespace ralnoTia.Entity.Tables
{
    /// <summary>
    /// 区域内的桌台列表
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "zone_tables")]
    public class ZoneTables
    {
        /// <summary>
        /// Auto-increment unsigned key; OrderLists.TableId values refer to it through the OrderList
        /// navigation.
        /// </summary>
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        [JsonProperty, Column(Name = "background", DbType = "varchar(45)")]
        public string Background { get; set; }

        [JsonProperty, Column(Name = "bg_color", DbType = "varchar(45)")]
        public string BgColor { get; set; }

        [JsonProperty, Column(Name = "font_color", DbType = "varchar(45)")]
        public string FontColor { get; set; }

        /// <summary>
        /// Height and Width are nullable floats, so an unset size stays null rather than 0.
        /// </summary>
        [JsonProperty, Column(Name = "height", DbType = "float unsigned")]
        public float? Height { get; set; }

        [JsonProperty, Column(Name = "is_decoration", DbType = "tinyint unsigned")]
        public byte? IsDecoration { get; set; }

        [JsonProperty, Column(Name = "name", DbType = "varchar(45)")]
        public string Name { get; set; }

        /// <summary>
        /// PositionX and PositionY have no DbType, so the ORM chooses the column type for double.
        /// </summary>
        [JsonProperty, Column(Name = "position_x")]
        public double? PositionX { get; set; }

        [JsonProperty, Column(Name = "position_y")]
        public double? PositionY { get; set; }

        [JsonProperty, Column(Name = "seats", DbType = "tinyint unsigned")]
        public byte? Seats { get; set; }

        [JsonProperty, Column(Name = "shape", DbType = "varchar(45)")]
        public string Shape { get; set; }

        [JsonProperty, Column(Name = "merge_key", DbType = "varchar(45)")]
        public string MergeKey { get; set; }

        [JsonProperty, Column(Name = "width", DbType = "float unsigned")]
        public float? Width { get; set; }

        /// <summary>
        /// ZoneId is nullable, so a row can exist without belonging to any zone.
        /// </summary>
        [JsonProperty, Column(Name = "zone_id", DbType = "int unsigned")]
        public uint? ZoneId { get; set; }

        [JsonProperty, Column(Name = "table_status", DbType = "tinyint unsigned")]
        public sbyte TableStatus { get; set; }

        [JsonProperty, Column(Name = "status", DbType = "tinyint unsigned")]
        public sbyte Status { get; set; }

        /// <summary>
        /// Timestamps are excluded from inserts and updates, so only reads fill them.
        /// </summary>
        [JsonProperty, Column(Name = "created_at", DbType = "timestamp", CanInsert = false, CanUpdate = false)]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty, Column(Name = "updated_at", DbType = "timestamp", CanInsert = false, CanUpdate = false)]
        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// One-to-many navigation: when a query includes it, the ORM fills it with OrderLists rows
        /// whose TableId equals this Id. Otherwise it stays null, as the initializer sets.
        /// </summary>
        [JsonProperty]
        [Navigate(nameof(OrderLists.TableId))]
        public List<OrderLists> OrderList { get; set; } = null;
    }
} 
