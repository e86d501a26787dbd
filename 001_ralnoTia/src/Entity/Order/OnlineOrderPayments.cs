/*
 * Maps one row of online_order_payments: the order and split it belongs to, the method and
 * terminal used, the money amounts and the card approval details. Newtonsoft.Json reads and writes
 * only the members marked JsonProperty. Each property fixes its column name and database type, so
 * the C# types follow the columns: unsigned ids are uint and signed tinyint is sbyte.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace ralnoTia.Entity.Order
{
    /// <summary>
    /// Payment of an online order; same names and types as OrderPayments (copied by name into the
    /// OrderPayments that the payment receipt prints: its amounts, tips and card fields).
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "online_order_payments")]
    public class OnlineOrderPayments
    {
        /// <summary>
        /// The database generates this primary key on insert, so a new row needs no Id before it is
        /// saved.
        /// </summary>
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// OrderId, SplitId, Type and Status are non-nullable value types, so every row stores a
        /// number for each and none of them can be null.
        /// </summary>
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

        /// <summary>
        /// Money columns are decimal(10,2), with at most eight digits before the point and two
        /// after, so the largest value is 99,999,999.99.
        /// </summary>
        [JsonProperty]
        [Column(Name = "tips", DbType = "decimal(10,2)")]
        public decimal Tips { get; set; }

        [JsonProperty]
        [Column(Name = "total", DbType = "decimal(10,2)")]
        public decimal Total { get; set; }

        [JsonProperty]
        [Column(Name = "paid", DbType = "decimal(10,2)")]
        public decimal Paid { get; set; }

        [JsonProperty]
        [Column(Name = "change", DbType = "decimal(10,2)")]
        public decimal Change { get; set; }

        [JsonProperty]
        [Column(Name = "approved_amount", DbType = "decimal(10,2)")]
        public decimal ApprovedAmount { get; set; }

        /// <summary>
        /// Approval and card fields are varchar(45), so a value longer than 45 characters does not
        /// fit the column.
        /// </summary>
        [JsonProperty]
        [Column(Name = "auth_code", DbType = "varchar(45)")]
        public string AuthCode { get; set; }

        [JsonProperty]
        [Column(Name = "ref_num", DbType = "varchar(45)")]
        public string RefNum { get; set; }

        [JsonProperty]
        [Column(Name = "card_num", DbType = "varchar(45)")]
        public string CardNum { get; set; }

        [JsonProperty]
        [Column(Name = "card_type", DbType = "varchar(45)")]
        public string CardType { get; set; }

        [JsonProperty]
        [Column(Name = "card_holder", DbType = "varchar(45)")]
        public string CardHolder { get; set; }
    }
}
