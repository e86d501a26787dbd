/*
 * Maps one row of the order_lists table through FreeSql attributes and serializes the same object
 * with Newtonsoft.Json. The class opts in to JSON members, so each property here is marked with
 * JsonProperty to appear in the JSON. Column attributes fix each column name and database type.
 * Navigate attributes let FreeSql link the related payments, loyalty member, line items and points
 * logs through their OrderId or LoyaltyId keys. Items is kept out of the table but still travels
 * in JSON alongside the mapped item list.
 */
using System;
using System.Collections.Generic;
using ralnoTia.Entity.Sync;
using Newtonsoft.Json;
using FreeSql.DataAnnotations;

namespace ralnoTia.Entity.Order;

/// <summary>
/// With MemberSerialization.OptIn, a property added later without JsonProperty is left out of
/// serialized output and ignored when deserializing.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
[Table(Name = "order_lists")]
public class OrderLists: BaseEntity
{
    /// <summary>
    /// Status flags are sbyte to match the tinyint columns; the initializer of 0 is what a new
    /// order carries unless it is set before insert.
    /// </summary>
    [JsonProperty]
    [Column(Name = "status", DbType = "tinyint")]
    public sbyte Status { get; set; }=0;
    [JsonProperty]
    [Column(Name = "order_type_with_tax", DbType = "tinyint")]
    public sbyte OrderTypeWithTax { get; set; }=0;
    [JsonProperty]
    [Column(Name = "order_platform_with_tax", DbType = "tinyint")]
    public sbyte OrderPlatformWithTax { get; set; }=0;
    [JsonProperty]
    [Column(Name = "send_status", DbType = "tinyint")]
    public sbyte SendStatus { get; set; }=0;
    [JsonProperty]
    [Column(Name = "payment_status", DbType = "tinyint")]
    public sbyte PaymentStatus { get; set; }=0;

    /// <summary>
    /// Money amounts use decimal so sums of fees, tax and tips keep exact cents; each starts at 0
    /// rather than null because these properties are not nullable.
    /// </summary>
    [JsonProperty]
    [Column(Name = "cdp")]
    public decimal Cdp { get; set; }=0;
    /// <summary>
    /// CheckIn and CheckOut are nullable and may hold no value, while OrderDate is a non-nullable
    /// DateTime and stays DateTime.MinValue if never assigned.
    /// </summary>
    [JsonProperty]
    [Column(Name = "check_in", DbType = "datetime")]
    public DateTime? CheckIn { get; set; }
    [JsonProperty]
    [Column(Name = "order_date", DbType = "datetime")]
    public DateTime OrderDate { get; set; }
    [JsonProperty]
    [Column(Name = "check_out", DbType = "datetime")]
    public DateTime? CheckOut { get; set; }
    /// <summary>
    /// A nullable uint lets the unsigned id column hold NULL when no customer id is set;
    /// non-nullable ids such as OperatorId, StationId and ShiftId default to 0 instead.
    /// </summary>
    [JsonProperty]
    [Column(Name = "customer_id", DbType = "int unsigned")]
    public uint? CustomerId { get; set; }
    [JsonProperty]
    [Column(Name = "customer_tag", DbType = "varchar(45)")]
    public string CustomerTag { get; set; }
    [JsonProperty]
    [Column(Name = "customer_address", DbType = "varchar(245)")]
    public string CustomerAddress { get; set; }
    [JsonProperty]
    [Column(Name = "duty_free", DbType = "tinyint")]
    public sbyte DutyFree { get; set; }=0;
    [JsonProperty]
    [Column(Name = "loyalty_id", DbType = "int unsigned")]
    public uint? LoyaltyId { get; set; }
    [JsonProperty]
    [Column(Name = "notes")]
    public string Notes { get; set; }
    [JsonProperty]
    [Column(Name = "private_notes")]
    public string PrivateNotes { get; set; }
    [JsonProperty]
    [Column(Name = "operator_id",DbType ="int unsigned")]
    public uint OperatorId { get; set; }
    [JsonProperty]
    [Column(Name = "driver",DbType = "int")]
    public ulong Driver { get; set; }
    /// <summary>
    /// OrderType and Seats use Int16 to fit the smallint columns, so only values from -32768 to
    /// 32767 can be assigned.
    /// </summary>
    [JsonProperty]
    [Column(Name = "order_type",DbType = "smallint")]
    public Int16 OrderType { get; set; }
    [JsonProperty]
    [Column(Name = "platform", DbType = "int unsigned")]
    public uint? Platform { get; set; }
    [JsonProperty]
    [Column(Name = "seats",DbType = "smallint")]
    public Int16 Seats { get; set; }
    [JsonProperty]
    [Column(Name = "server_tag", DbType = "varchar(45)")]
    public string ServerTag { get; set; }
    [JsonProperty]
    [Column(Name = "order_discount_name", DbType = "varchar(45)")]
    public string OrderDiscountName { get; set; }
    [JsonProperty]
    [Column(Name = "delivery_fee")]
    public decimal DeliveryFee { get; set; }=0;
    [JsonProperty]
    [Column(Name = "service_fee")]
    public decimal ServiceFee { get; set; }=0;
    [JsonProperty]
    [Column(Name="subtotal")]
    public decimal Subtotal { get; set; }=0;
    [JsonProperty]
    [Column(Name = "table_id", DbType = "int unsigned")]
    public uint? TableId { get; set; }
    [JsonProperty]
    [Column(Name = "table_tag", DbType = "varchar(45)")]
    public string TableTag { get; set; }
    [JsonProperty]
    [Column(Name = "estimate",DbType ="varchar(245)")]
    public string Estimate { get; set; }
    [JsonProperty]
    [Column(Name = "zone",DbType = "int")]
    public int? Zone { get; set; }
    [JsonProperty]
    [Column(Name = "tax")]
    public decimal Tax { get; set; }=0;
    [JsonProperty]
    [Column(Name = "tax_name", DbType = "varchar(45)")]
    public string TaxName { get; set; }
    [JsonProperty]
    [Column(Name = "ticket_num", DbType = "varchar(45)")]
    public string TicketNum { get; set; }
    [JsonProperty]
    [Column(Name = "tips")]
    public decimal Tips { get; set; }=0;
    [JsonProperty]
    [Column(Name = "gratuity")]
    public decimal Gratuity { get; set; }=0;
    [JsonProperty]
    [Column(Name = "is_manual_gratuity", DbType = "tinyint")]
    public sbyte IsManualGratuity { get; set; }=0;
    [JsonProperty]
    [Column(Name="total")]
    public decimal Total { get; set; }=0;
    [JsonProperty]
    [Column(Name = "order_discount")]
    public decimal OrderDiscount { get; set; }=0;
    [JsonProperty]
    [Column(Name = "order_discount_tag", DbType = "varchar(245)")]
    public string OrderDiscountTag { get; set; }
    [JsonProperty]
    [Column(Name = "item_discount")]
    public decimal ItemDiscount { get; set; }=0;
    [JsonProperty]
    [Column(Name = "station", DbType = "varchar(45)")]
    public string Station { get; set; }
    [JsonProperty]
    [Column(Name = "station_id", DbType = "int unsigned")]
    public uint StationId { get; set; }
    [JsonProperty]
    [Column(Name = "shift_id", DbType = "int unsigned")]
    public uint ShiftId { get; set; }
    [JsonProperty]
    [Column(Name = "checklist", DbType = "tinyint")]
    public sbyte Checklist { get; set; }
    [JsonProperty]
    [Column(Name = "is_split", DbType = "tinyint")]
    public sbyte IsSplit { get; set; }=0;
    [JsonProperty]
    [Column(Name = "is_pickup", DbType = "tinyint")]
    public sbyte IsPickup { get; set; }=0;
    [JsonProperty]
    [Column(Name = "is_syncronized", DbType = "tinyint")]
    public sbyte IsSyncronized { get; set; }
    [JsonProperty]
    [Column(Name = "is_daldetro_syncronized", DbType = "tinyint")]
    public sbyte IsDaldetroSyncronized { get; set; }
    [JsonProperty]
    [Column(Name = "is_archive", DbType = "tinyint")]
    public sbyte IsArchive { get; set; }
    [JsonProperty]
    [Column(Name = "selected", DbType = "tinyint")]
    public sbyte Selected { get; set; }
    [JsonProperty]
    [Column(Name = "print", DbType = "tinyint")]
    public sbyte Print { get; set; }=0;
    [JsonProperty]
    [Column(Name = "packer", DbType = "tinyint")]
    public sbyte Packer { get; set; }=0;
    /// <summary>
    /// Locked is stored as text of up to 20 characters rather than as a flag byte, and a new order
    /// starts with the string "0".
    /// </summary>
    [JsonProperty]
    [Column(Name = "locked", DbType = "varchar(20)")]
    public string Locked { get; set; }="0";
    /// <summary>
    /// CanInsert and CanUpdate are false, so FreeSql leaves created_at out of INSERT and UPDATE
    /// statements; the value is only read back from the database, and setting it in code does not
    /// change the row.
    /// </summary>
    [JsonProperty]
    [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
    public DateTime CreatedAt { get; set; }
    /// <summary>
    /// updated_at follows the same insert and update rule, and it is nullable so a NULL column
    /// reads back as null; the Items list below is marked IsIgnore, so the mapper never reads or
    /// writes it and only code or JSON fills it.
    /// </summary>
    [JsonProperty]
    [Column(Name = "updated_at", DbType = "timestamp", CanUpdate = false, CanInsert = false)]
    public DateTime? UpdatedAt { get; set; }
    /// <summary>
    ///     商品项结构
    /// </summary>
    [Column(IsIgnore = true)]
    [JsonProperty]
    public List<OrderItems> Items { get; set; }

    /// <summary>
    ///     外卖单/拼桌单支付总表
    /// </summary>
    [JsonProperty]
    [Navigate(nameof(OrderPayments.OrderId))]
    public OrderPayments OrderPayment { get; set; }
    /// <summary>
    ///     会员
    /// </summary>
    [JsonProperty]
    [Navigate(nameof(LoyaltyCustomers.LoyaltyId))]
    public LoyaltyCustomers Loyalty { get; set; }
    /// <summary>
    ///     支付明细
    /// </summary>
    [JsonProperty]
    [Navigate(nameof(OrderPayments.OrderId))]
    public List<OrderPayments> Payments { get; set; }
    /// <summary>
    /// OrderItemList is the mapped list of OrderItems rows whose OrderId matches this order,
    /// separate from Items; OrderPayment and Payments both navigate on OrderPayments.OrderId, one
    /// as a single record and the other as the full list.
    /// </summary>
    [JsonProperty]
    [Navigate(nameof(OrderItems.OrderId))]
    public List<OrderItems> OrderItemList { get; set;}
    /// <summary>
    /// PointList links LoyaltyPointsLogs rows by their OrderId; as a navigation it adds no column
    /// to order_lists.
    /// </summary>
    [JsonProperty]
    [Navigate(nameof(LoyaltyPointsLogs.OrderId))]
    public List<LoyaltyPointsLogs> PointList { get; set; }
}
