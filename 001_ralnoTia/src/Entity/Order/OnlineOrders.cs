/*
 * Maps the online_orders table: one header row per online order with its date, payment reference
 * and money amounts. Newtonsoft.Json reads and writes only the members marked JsonProperty.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace ralnoTia.Entity.Order
{
    /// <summary>
    /// Order placed online.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "online_orders")]
    public class OnlineOrders
    {
        /// <summary>
        /// The database generates this key, so no value is needed before insert.
        /// </summary>
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// This is a datetime column, so no time zone is stored with the value.
        /// </summary>
        [JsonProperty]
        [Column(Name = "order_date", DbType = "datetime")]
        public DateTime OrderDate { get; set; }

        /// <summary>
        /// Holds the payment reference as text, up to 145 characters.
        /// </summary>
        [JsonProperty]
        [Column(Name = "payid", DbType = "varchar(145)")]
        public string Payid { get; set; }

        /// <summary>
        /// Every amount column is decimal(10,2), holding two decimal places and values up to
        /// 99,999,999.99. Total is a plain stored value and is not computed from the other amounts
        /// in this class.
        /// </summary>
        [JsonProperty]
        [Column(Name = "subtotal", DbType = "decimal(10,2)")]
        public decimal Subtotal { get; set; }

        [JsonProperty]
        [Column(Name = "tax", DbType = "decimal(10,2)")]
        public decimal Tax { get; set; }

        [JsonProperty]
        [Column(Name = "tips", DbType = "decimal(10,2)")]
        public decimal Tips { get; set; }

        [JsonProperty]
        [Column(Name = "total", DbType = "decimal(10,2)")]
        public decimal Total { get; set; }

        [JsonProperty]
        [Column(Name = "discount", DbType = "decimal(10,2)")]
        public decimal Discount { get; set; }

        [JsonProperty]
        [Column(Name = "shipping", DbType = "decimal(10,2)")]
        public decimal Shipping { get; set; }

        [JsonProperty]
        [Column(Name = "cdp_total", DbType = "decimal(10,2)")]
        public decimal CdpTotal { get; set; }
    }
}
