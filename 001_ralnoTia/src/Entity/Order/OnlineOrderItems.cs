/*
 * Maps the online_order_items table to an entity keyed only by a database-generated Id.
 * Newtonsoft.Json reads and writes only the members marked JsonProperty.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Order
{
    /// <summary>
    /// Item of an online order.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "online_order_items")]
    public class OnlineOrderItems
    {
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }
    }
}
