using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Order
{
    /// <summary>
    /// Payment of an online order; same names and types as OrderPayments (copied by name).
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "online_order_payments")]
    public class OnlineOrderPayments
    {
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        [JsonProperty]
        [Column(Name = "order_id", DbType = "int unsigned")]
        public uint OrderId { get; set; }

        [JsonProperty]
        [Column(Name = "split_id", DbType = "int unsigned")]
        public uint SplitId { get; set; }

        [JsonProperty]
        [Column(Name = "type", DbType = "tinyint unsigned")]
        public byte Type { get; set; }

        [JsonProperty]
        [Column(Name = "status", DbType = "tinyint")]
        public sbyte Status { get; set; }

        [JsonProperty]
        [Column(Name = "payment_method", DbType = "smallint")]
        public short PaymentMethod { get; set; }

        [JsonProperty]
        [Column(Name = "terminal", DbType = "int")]
        public int Terminal { get; set; }

        [JsonProperty]
        [Column(Name = "batch_id", DbType = "int unsigned")]
        public uint BatchId { get; set; }
    }
}
