using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Order
{
    /// <summary>
    /// Points earned (Type 1) or redeemed (Type 2) by a loyalty member.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "loyalty_points_logs")]
    public class LoyaltyPointsLogs
    {
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// LoyaltyCustomers id
        /// </summary>
        [JsonProperty]
        [Column(Name = "customer_id", DbType = "int unsigned")]
        public uint CustomerId { get; set; }

        [JsonProperty]
        [Column(Name = "order_id", DbType = "int unsigned")]
        public uint? OrderId { get; set; }

        /// <summary>
        /// OrderPayments id
        /// </summary>
        [JsonProperty]
        [Column(Name = "trans_id", DbType = "int unsigned")]
        public uint TransId { get; set; }

        [JsonProperty]
        [Column(Name = "point", DbType = "decimal(10,2)")]
        public decimal Point { get; set; }

        [JsonProperty]
        [Column(Name = "cost", DbType = "decimal(10,2)")]
        public decimal? Cost { get; set; }

        [JsonProperty]
        [Column(Name = "type", DbType = "tinyint")]
        public sbyte Type { get; set; }

        /// <summary>
        /// 1 valid, -1 voided
        /// </summary>
        [JsonProperty]
        [Column(Name = "status", DbType = "tinyint")]
        public sbyte Status { get; set; }

        [JsonProperty]
        [Column(Name = "cloud_id", DbType = "varchar(100)")]
        public string CloudId { get; set; }

        /// <summary>
        /// Not stored; only read by the query in Routes/V1/Orders/LoyaltyOrderFilter.cs.
        /// </summary>
        [Column(IsIgnore = true)]
        public string OrderNo { get; set; }

        /// <summary>
        /// Not stored; only read by the query in Routes/V1/Orders/LoyaltyOrderFilter.cs (the column is Point).
        /// </summary>
        [Column(IsIgnore = true)]
        public decimal Points { get; set; }
    }
}
