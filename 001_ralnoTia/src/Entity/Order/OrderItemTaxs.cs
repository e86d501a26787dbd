/*
 * Maps one row of the order_item_taxs table for FreeSql and Newtonsoft.Json. Because of OptIn,
 * only members marked JsonProperty are serialized. Every column except the identity key is
 * nullable, so a row can be stored with no tax data filled in.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace ralnoTia.Entity.Order
{
    [JsonObject(MemberSerialization.OptIn), Table(Name = "order_item_taxs")]
    public class OrderItemTaxs
    {

        /// <summary>
        /// Identity key: the database assigns it on insert, so it stays 0 on a new instance until
        /// the insert returns.
        /// </summary>
        [JsonProperty, Column(Name = "id", DbType = "bigint unsigned", IsPrimary = true, IsIdentity = true)]
        public ulong Id { get; set; }

        [JsonProperty, Column(Name = "item_id", DbType = "int unsigned")]
        public uint? ItemId { get; set; }

        [JsonProperty, Column(Name = "ref_id", DbType = "int unsigned")]
        public uint? RefId { get; set; }


        /// <summary>
        /// decimal(10,5) keeps five digits after the point, so a value such as 1.234567 is stored
        /// rounded to five places.
        /// </summary>
        [JsonProperty, Column(Name = "tax", DbType = "decimal(10,5)")]
        public decimal? Tax { get; set; }

        [JsonProperty, Column(Name = "tax_id", DbType = "int unsigned")]
        public uint? TaxId { get; set; }

        [JsonProperty, Column(Name = "tax_rate", DbType = "decimal(10,5)")]
        public decimal? TaxRate { get; set; }

        /// <summary>
        /// FreeSql leaves CanInsert and CanUpdate false columns out of INSERT and UPDATE, so values
        /// set here are never written and only come back on reads.
        /// </summary>
        [JsonProperty, Column(Name = "created_at", DbType = "timestamp", CanInsert = false, CanUpdate = false)]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty, Column(Name = "updated_at", DbType = "timestamp", CanInsert = false, CanUpdate = false)]
        public DateTime? UpdatedAt { get; set; }

    }
}
