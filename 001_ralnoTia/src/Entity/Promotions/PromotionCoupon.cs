/*
 * Maps one row of the coupons table to an object that FreeSql reads and writes and that
 * Newtonsoft.Json serializes. The class opts in to JSON, so only members marked JsonProperty are
 * written, and every property here is marked. Dates, amounts, text and status are nullable, so a
 * row with empty cells still loads.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace ralnoTia.Entity.Promotions
{
    [TableAttribute(Name = "coupons")]
    [JsonObject(MemberSerialization.OptIn)]
    public class PromotionCoupon
    {
        /// <summary>
        /// FreeSql treats this as an identity key: inserts leave the column out and the database
        /// picks the number.
        /// </summary>
        [ColumnAttribute(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        [JsonProperty]
        public UInt32 Id { get; set; }

        [ColumnAttribute(Name = "coupon_number", DbType = "varchar(45)")]
        [JsonProperty]
        public string? CouponNumber { get; set; }

        [ColumnAttribute(Name = "coupon_type", DbType = "tinyint unsigned")]
        [JsonProperty]
        public Byte CouponType { get; set; }

        [ColumnAttribute(Name = "expire_date", DbType = "timestamp")]
        [JsonProperty]
        public DateTime? ExpireDate { get; set; }

        [ColumnAttribute(Name = "minimum")]
        [JsonProperty]
        public decimal? Minimum { get; set; }

        [ColumnAttribute(Name = "name", DbType = "varchar(45)")]
        [JsonProperty]
        public string? Name { get; set; }

        /// <summary>
        /// The column is text, so code that needs a count has to parse it.
        /// </summary>
        [ColumnAttribute(Name = "quantity", DbType = "varchar(45)")]
        [JsonProperty]
        public string? Quantity { get; set; }

        [ColumnAttribute(Name = "range", DbType = "varchar(100)")]
        [JsonProperty]
        public string? Range { get; set; }

        /// <summary>
        /// Ten digits with two after the point, so the largest storable amount is 99999999.99.
        /// </summary>
        [ColumnAttribute(Name = "value", DbType = "decimal(10,2) unsigned")]
        [JsonProperty]
        public decimal? Value { get; set; }

        [ColumnAttribute(Name = "start_date", DbType = "timestamp")]
        [JsonProperty]
        public DateTime? StartDate { get; set; }

        [ColumnAttribute(Name = "status", DbType = "tinyint")]
        [JsonProperty]
        public sbyte? Status { get; set; }

        /// <summary>
        /// Inserts and updates both skip this column, so its value only comes back from the
        /// database when a row is read.
        /// </summary>
        [ColumnAttribute(Name = "created_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        [JsonProperty]
        public DateTime? CreatedAt { get; set; }

        [ColumnAttribute(Name = "updated_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
        [JsonProperty]
        public DateTime? UpdatedAt { get; set; }

    }
}
