/*
 * Maps one payment row in order_payments: the money breakdown, the order, table, split, shift,
 * batch and transaction group it belongs to, card and reference details, and status flags. Most
 * money values are decimals over private fields starting at 0m, while ServiceFee stays nullable,
 * so a missing third-party fee differs from zero. IsIgnore members such as loyalty, points, phone
 * and signature data travel in JSON but never reach the table. The navigation properties at the
 * end are FreeSql relations to the order, gift card records, refunds, third-party payments, voids
 * and the signature image.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ralnoTia.Entity.Sync;
using FreeSql.Internal.Model;
using ralnoTia.Entity.Common;

namespace ralnoTia.Entity.Order
{
    /// <summary>
    /// 支付表
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [FreeSql.DataAnnotations.Table(Name = "order_payments")]
    public class OrderPayments : BaseEntity
    {
        /// <summary>
        /// 刷卡费
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "cdp")]
        public decimal Cdp { get { return cdp; } set { cdp = value; } }
        /// <summary>
        /// Backing field for Cdp, the card fee; it starts at 0m, so a payment built without a card
        /// fee writes 0 to the cdp column.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private decimal cdp = default(decimal);

        /// <summary>
        /// 配送费
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "delivery_fee")]
        public decimal DeliveryFee { get { return deliveryFee; } set { deliveryFee = value; } }
        /// <summary>
        /// Backing field for DeliveryFee; like the other money fields it is hidden from the
        /// debugger and is never serialized directly, only through its property.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private decimal deliveryFee = default(decimal);

        /// <summary>
        /// 折扣
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "discount")]
        public decimal Discount { get { return discount; } set { discount = value; } }
        /// <summary>
        /// Backing field for Discount; DiscountTag is a separate string column, so setting one does
        /// not change the other.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private decimal discount = default(decimal);

        /// <summary>
        /// 优惠标签
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "discount_tag", DbType = "varchar(45)")]
        public string DiscountTag { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "notes", DbType = "varchar(245)")]
        public string Notes { get; set; }

        /// <summary>
        /// 操作员ID
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "operator_id", DbType = "int unsigned")]
        public uint? OperatorId { get; set; }

        /// <summary>
        /// 服务员ID
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "server_id", DbType = "int unsigned")]
        public uint? ServerId { get; set; }

        /// <summary>
        /// 工作站
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "station", DbType = "int")]
        public int? Station { get; set; }

        /// <summary>
        /// 终端
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "terminal", DbType = "int")]
        public int Terminal { get; set; }

        /// <summary>
        /// 事务组ID
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "transaction_group_id", DbType = "bigint unsigned")]
        public ulong TransactionGroupId { get; set; }

        /// <summary>
        /// 订单ID
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "order_id", DbType = "int unsigned")]
        public uint OrderId { get; set; }

        /// <summary>
        /// 桌号
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "table_id", DbType = "int unsigned")]
        public uint TableId { get; set; }

        /// <summary>
        /// 分账ID
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "split_id", DbType = "int unsigned")]
        public uint SplitId { get; set; }

        /// <summary>
        /// 交接单Id
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "shift_id", DbType = "int unsigned")]
        public uint ShiftId { get; set; }

        /// <summary>
        /// 支付状态更变方式
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "payment_method", DbType = "smallint")]
        public short PaymentMethod { get; set; }

        /// <summary>
        /// 付款外部系统渠道
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "extral_type", DbType = "smallint")]
        public short ExtralType { get; set; }

        /// <summary>
        /// 三方费
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "service_fee")]
        public decimal? ServiceFee { get; set; }

        /// <summary>
        /// 类型
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "type", DbType = "tinyint unsigned")]
        public byte Type { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "status", DbType = "tinyint")]
        public sbyte Status { get; set; }

        /// <summary>
        /// 税费
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "tax")]
        public decimal Tax { get { return tax; } set { tax = value; } }
        /// <summary>
        /// Backing field for Tax, starting at 0m so an untaxed payment reads and saves as zero.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private decimal tax = default(decimal);

        /// <summary>
        /// 小费
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "tips")]
        public decimal Tips { get { return tips; } set { tips = value; } }
        /// <summary>
        /// Backing field for Tips; the ignored IsOnlineTips flag lives only in JSON and is not
        /// stored next to this value.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private decimal tips = default(decimal);

        /// <summary>
        /// 服务费
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "gratuity")]
        public decimal Gratuity { get { return gratuity; } set { gratuity = value; } }
        /// <summary>
        /// Backing field for Gratuity, which is kept apart from Tips and from the nullable
        /// ServiceFee column.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private decimal gratuity = default(decimal);

        /// <summary>
        /// 消费金额
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "total")]
        public decimal Total { get { return total; } set { total = value; } }
        /// <summary>
        /// Backing field for Total, the amount consumed; it starts at 0m like the other money
        /// fields.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private decimal total = default(decimal);

        /// <summary>
        /// 支付金额
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "paid")]
        public decimal Paid { get { return paid; } set { paid = value; } }
        /// <summary>
        /// Backing field for Paid, the amount tendered; ApprovedAmount is a separate column, so the
        /// two values can differ.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private decimal paid = default(decimal);

        /// <summary>
        /// 找零金额
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "change")]
        public decimal Change { get { return change; } set { change = value; } }
        /// <summary>
        /// Backing field for Change, starting at 0m, so a payment with no change given stores zero
        /// rather than null.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private decimal change = default(decimal);

        /// <summary>
        /// 支付批次ID
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "batch_id")]
        public uint BatchId { get; set; }

        /// <summary>
        /// 授权码
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "auth_code", DbType = "varchar(45)")]
        public string AuthCode { get; set; }

        /// <summary>
        /// 参考号
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "ref_num", DbType = "varchar(45)")]
        public string RefNum { get; set; }

        /// <summary>
        /// Pos给的参考号, 结算查账用
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "ecr_ref_num", DbType = "varchar(45)")]
        public string EcrRefNum { get; set; }

        /// <summary>
        /// 卡号
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "card_num", DbType = "varchar(45)")]
        public string CardNum { get; set; }

        /// <summary>
        /// 卡类型
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "card_type", DbType = "varchar(45)")]
        public string CardType { get; set; }

        /// <summary>
        /// 卡持有人
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "card_holder", DbType = "varchar(45)")]
        public string CardHolder { get; set; }

        /// <summary>
        /// 卡特殊类型
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "card_tag", DbType = "text")]
        public string CardTag { get; set; }

        /// <summary>
        /// 是否归档
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "is_archive", DbType = "tinyint")]
        public sbyte IsArchive { get; set; }

        /// <summary>
        /// 最终授权金额
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "approved_amount")]
        public decimal ApprovedAmount { get; set; }

        /// <summary>
        /// 电子签名
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(Name = "signature", DbType = "varchar(245)")]
        public string Signature { get; set; }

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

        /// <summary>
        /// 是否强制打印
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(IsIgnore = true)]
        public sbyte? IsForceDuplicate { get; set; }

        /// <summary>
        /// 是否线上小费
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(IsIgnore = true)]
        public sbyte? IsOnlineTips { get; set; }
        /// <summary>
        /// 会员Id
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(IsIgnore = true)]
        public uint? LoyaltyID { get; set; }

        /// <summary>
        /// 支付后添加积分
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(IsIgnore = true)]
        public decimal Points { get; set; }

        /// <summary>
        /// 电子签名
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(IsIgnore = true)]
        public string SignatureData { get; set; }

        /// <summary>
        /// 会员ID
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(IsIgnore = true)]
        public string CloudCustomerId { get; set; }

        /// <summary>
        /// 会员ID
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(IsIgnore = true)]
        public string CloudId { get; set; }

        /// <summary>
        /// 手机号
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Column(IsIgnore = true)]
        public string Phone { get; set; }

        /// <summary>
        /// Many-to-one link to OrderLists through this payment's own OrderId. Order stays null
        /// until FreeSql loads it, for example through an Include on the query, while OrderId alone
        /// still holds the key.
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Navigate("OrderId")]
        public OrderLists Order { get; set; }

        /// <summary>
        /// Single GiftCardHistories record matched by this payment's Id against that table's
        /// primary key; it is null when FreeSql has not loaded the relation or finds no match.
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Navigate("Id")]
        public GiftCardHistories GiftCardHistory { get; set; }

        /// <summary>
        /// Collection bound on Id: under FreeSql's one-to-many convention the name refers to a
        /// property on GiftCardHistories, so rows whose Id equals this payment's Id are collected
        /// here, next to the single GiftCardHistory above.
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Navigate("Id")]
        public List<GiftCardHistories> GiftCardHistoryLists { get; set; }

        /// <summary>
        /// One-to-many list of PaymentRefundLists rows whose PaymentId points back at this payment;
        /// a null list means the relation was not loaded.
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Navigate("PaymentId")]
        public List<PaymentRefundLists> RefundLists { get; set; }

        /// <summary>
        /// OrderThirdpartyPayments rows matched the same way, on the child's PaymentId; they are
        /// serialized with the payment once loaded.
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Navigate("PaymentId")]
        public List<OrderThirdpartyPayments> ThirdpartyPayments { get; set; }

        /// <summary>
        /// PaymentVoidLists rows linked through their PaymentId, like refunds and third-party
        /// payments.
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Navigate("PaymentId")]
        public List<PaymentVoidLists> VoidLists { get; set; }

        /// <summary>
        /// TempPrimary makes FreeSql join this payment's Id to OrderPaymentSignatures.TransactionId
        /// instead of that table's primary key. The stored Signature string and the ignored
        /// SignatureData are separate values from this loaded record.
        /// </summary>
        [JsonProperty]
        [FreeSql.DataAnnotations.Navigate("Id", TempPrimary = "TransactionId")]
        public OrderPaymentSignatures SignatureImage { get; set; }
    }
}
