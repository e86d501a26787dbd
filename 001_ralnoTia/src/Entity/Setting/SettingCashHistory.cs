/*
 * Maps setting_cash_history: each row records one cash movement at a station with its type,
 * amount, notes, payee and operator. Rows are grouped by a transaction group id.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace ralnoTia.Entity.Setting
{
    /// <summary>
    /// Cash in, payout or safe drop at a station.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "setting_cash_history")]
    public class SettingCashHistory
    {
        [JsonProperty]
        [Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// 1 cash in, 3 payout, 4 safe drop
        /// </summary>
        [JsonProperty]
        [Column(Name = "type", DbType = "tinyint")]
        public sbyte Type { get; set; }

        /// <summary>
        /// decimal(10,2) holds two decimal places and values up to 99,999,999.99.
        /// </summary>
        [JsonProperty]
        [Column(Name = "amount", DbType = "decimal(10,2)")]
        public decimal Amount { get; set; }

        [JsonProperty]
        [Column(Name = "notes", DbType = "varchar(245)")]
        public string Notes { get; set; }

        /// <summary>
        /// Payee text, up to 145 characters.
        /// </summary>
        [JsonProperty]
        [Column(Name = "pay_to", DbType = "varchar(145)")]
        public string PayTo { get; set; }

        [JsonProperty]
        [Column(Name = "operator_id", DbType = "int unsigned")]
        public uint OperatorId { get; set; }

        [JsonProperty]
        [Column(Name = "station_id", DbType = "int unsigned")]
        public uint StationId { get; set; }

        /// <summary>
        /// This bigint unsigned column maps to ulong, which is wider than the other ids here and
        /// holds values up to 18,446,744,073,709,551,615.
        /// </summary>
        [JsonProperty]
        [Column(Name = "transaction_group_id", DbType = "bigint unsigned")]
        public ulong TransactionGroupId { get; set; }

        /// <summary>
        /// FreeSql does not write this column on insert or update, so the database supplies it.
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        public DateTime CreatedAt { get; set; }
    }
}
