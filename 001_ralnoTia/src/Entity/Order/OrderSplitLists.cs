/*
 * Maps order_split_lists: one row per split check of an order, holding its amount, tips, status
 * and whether the split was made by items.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Order
{
    /// <summary>
    /// Split check of an order; its items are OrderSplitItemLists (SplitId).
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "order_split_lists")]
    public class OrderSplitLists
    {
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// This non-nullable uint links the split to its order.
        /// </summary>
        [JsonProperty]
        [Column(Name = "order_id", DbType = "int unsigned")]
        public uint OrderId { get; set; }

        /// <summary>
        /// decimal(10,2) holds two decimal places and values up to 99,999,999.99.
        /// </summary>
        [JsonProperty]
        [Column(Name = "amount", DbType = "decimal(10,2)")]
        public decimal Amount { get; set; }

        [JsonProperty]
        [Column(Name = "tips", DbType = "decimal(10,2)")]
        public decimal Tips { get; set; }

        /// <summary>
        /// This is a signed tinyint, so values from -128 to 127 fit.
        /// </summary>
        [JsonProperty]
        [Column(Name = "status", DbType = "tinyint")]
        public sbyte Status { get; set; }

        /// <summary>
        /// > 0: split by items
        /// </summary>
        [JsonProperty]
        [Column(Name = "item_split", DbType = "tinyint")]
        public sbyte ItemSplit { get; set; }
    }
}
