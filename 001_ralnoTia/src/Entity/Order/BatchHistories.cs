/*
 * Maps batch_histories, one closed card batch per row, on top of the columns of BaseEntity. The
 * amounts are decimal(10,2). The timestamps are left out of every INSERT and UPDATE that FreeSql
 * builds, so their values come from the database, and setting them in code does not change the
 * stored row.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using ralnoTia.Entity.Sync;

namespace ralnoTia.Entity.Order
{
    /// <summary>
    /// Closed card batch of a terminal; synced to the cloud.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "batch_histories")]
    public class BatchHistories : BaseEntity
    {
        [JsonProperty]
        [Column(Name = "amount", DbType = "decimal(10,2)")]
        public decimal Amount { get; set; }

        [JsonProperty]
        [Column(Name = "credit_card", DbType = "decimal(10,2)")]
        public decimal CreditCard { get; set; }

        [JsonProperty]
        [Column(Name = "tips", DbType = "decimal(10,2)")]
        public decimal Tips { get; set; }

        /// <summary>
        /// Batch total, stored as its own column; the entity does not compute it from Amount,
        /// CreditCard or Tips.
        /// </summary>
        [JsonProperty]
        [Column(Name = "total", DbType = "decimal(10,2)")]
        public decimal Total { get; set; }

        /// <summary>
        /// Number of transactions
        /// </summary>
        [JsonProperty]
        [Column(Name = "transaction", DbType = "int")]
        public int Transaction { get; set; }

        [JsonProperty]
        [Column(Name = "operator_id", DbType = "int unsigned")]
        public uint OperatorId { get; set; }

        [JsonProperty]
        [Column(Name = "station_id", DbType = "int")]
        public int StationId { get; set; }

        /// <summary>
        /// Terminal and station are plain signed ints with no navigation, so nothing here checks
        /// that they exist.
        /// </summary>
        [JsonProperty]
        [Column(Name = "terminal_id", DbType = "int")]
        public int TerminalId { get; set; }

        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        public DateTime CreatedAt { get; set; }

        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        public DateTime? UpdatedAt { get; set; }
    }
}
