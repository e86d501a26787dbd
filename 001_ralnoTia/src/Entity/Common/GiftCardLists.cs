/*
 * Maps a gift card package row in gift_card_lists: a title, the stored-value Amount, the Price
 * actually paid, and an optional operator and status. Amount and Price are full properties over
 * private fields that start at 0m, so a package built without them serializes and saves as zero
 * rather than null. Only [JsonProperty] members appear in JSON, and FreeSql excludes the timestamp
 * columns from inserts and updates so the database fills them.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;

namespace ralnoTia.Entity.Common
{
    /// <summary>
    /// 礼品卡套餐
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [FreeSql.DataAnnotations.Table(Name = "gift_card_lists")]
    public class GiftCardLists
    {
        /// <summary>
        /// ID
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "id", DbType = "int unsigned", IsPrimary = true, IsIdentity = true)]
        public uint Id { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "title", DbType = "varchar(45)")]
        public string Title { get; set; }

        /// <summary>
        /// 储值金额
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "amount")]
        public decimal Amount { get { return amount; } set { amount = value; } }
        /// <summary>
        /// Backing field for Amount, hidden from the debugger's variable view so the value shows
        /// once, under the property; it has no [JsonProperty], so opt-in serialization skips it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private decimal amount = default(decimal);

        /// <summary>
        /// 实付金额
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "price")]
        public decimal Price { get { return price; } set { price = value; } }
        /// <summary>
        /// Backing field for Price, hidden from the debugger like amount; FreeSql reads and writes
        /// the price column through the Price property's getter and setter over this field.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private decimal price = default(decimal);

        /// <summary>
        /// 操作员ID
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "operator_id", DbType = "int")]
        public int? OperatorId { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "status")]
        public sbyte? Status { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "created_at", DbType = "timestamp", CanInsert = false, CanUpdate = false)]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "updated_at", DbType = "timestamp", CanInsert = false, CanUpdate = false)]
        public DateTime UpdatedAt { get; set; }
    }
}
