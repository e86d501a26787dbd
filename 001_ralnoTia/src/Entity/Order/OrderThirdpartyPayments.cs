/*
 * Maps order_thirdparty_payments: a third-party charge tied to an order, a payment row and a
 * split. It holds the amount, the provider's reference and the provider's raw answer.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Order
{
    /// <summary>
    /// QR or other third-party charge of a payment (PaymentId).
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "order_thirdparty_payments")]
    public class OrderThirdpartyPayments
    {
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// OrderId, PaymentId and SplitId are non-nullable uint, so each row stores all three links
        /// as numbers.
        /// </summary>
        [JsonProperty]
        [Column(Name = "order_id", DbType = "int unsigned")]
        public uint OrderId { get; set; }

        [JsonProperty]
        [Column(Name = "payment_id", DbType = "int unsigned")]
        public uint PaymentId { get; set; }

        [JsonProperty]
        [Column(Name = "split_id", DbType = "int unsigned")]
        public uint SplitId { get; set; }

        /// <summary>
        /// decimal(10,2) holds two decimal places and values up to 99,999,999.99.
        /// </summary>
        [JsonProperty]
        [Column(Name = "amount", DbType = "decimal(10,2)")]
        public decimal Amount { get; set; }

        /// <summary>
        /// The provider reference can be up to 145 characters, while ResponseData is stored in a
        /// text column.
        /// </summary>
        [JsonProperty]
        [Column(Name = "reference_id", DbType = "varchar(145)")]
        public string ReferenceId { get; set; }

        /// <summary>
        /// Raw JSON answer of the provider
        /// </summary>
        [JsonProperty]
        [Column(Name = "response_data", DbType = "text")]
        public string ResponseData { get; set; }

        /// <summary>
        /// 0 pending, 1 paid
        /// </summary>
        [JsonProperty]
        [Column(Name = "status", DbType = "tinyint")]
        public sbyte Status { get; set; }
    }
}
