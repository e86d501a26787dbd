/*
 * Defines the JSON shapes of an order, its payments and its voided item lines as they are posted
 * to the cloud. Each class is a plain property bag with no logic, and every property carries a
 * JsonProperty attribute, so the wire name stays fixed in camelCase whatever the C# property is
 * called. The three classes are linked only by values: a payment's or a void's OrderId holds an
 * order identifier as a string, and each class has its own Id and CloudId pair. Unset value-type
 * dates and amounts become DateTime.MinValue and 0, while the nullable dates can go out as null.
 */
using System;
using Newtonsoft.Json;

namespace ralnoTia.Sync.Models
{
    /// <summary>
    /// Order header sent to {cloud_base_url}/NewOrder/Orders for one OrderLists row.
    /// </summary>
    public class OrderCloudModel
    {
        /// <summary>Local order id; on a delete the cloud id.</summary>
        [JsonProperty("id")]
        public string Id { get; set; }
        /// <summary>
        /// Kept apart from Id so the local key and the cloud key can travel together; a CloudId
        /// that was never set is written as JSON null.
        /// </summary>
        [JsonProperty("cloudId")]
        public string CloudId { get; set; }
        /// <summary>The order's status; -1 asks the cloud to delete.</summary>
        [JsonProperty("status")]
        public int Status { get; set; }
        /// <summary>
        /// Not nullable, so an order built without a date carries DateTime.MinValue rather than
        /// null; CheckIn and CheckOut below are nullable and may be null.
        /// </summary>
        [JsonProperty("orderDate")]
        public DateTime OrderDate { get; set; }
        [JsonProperty("checkIn")]
        public DateTime? CheckIn { get; set; }
        [JsonProperty("checkOut")]
        public DateTime? CheckOut { get; set; }
        /// <summary>
        /// A string, so leading zeros or non-digit characters in a ticket number survive the trip
        /// unchanged.
        /// </summary>
        [JsonProperty("ticketNum")]
        public string TicketNum { get; set; }
        /// <summary>
        /// All money fields are decimal, so amounts such as 0.1 are held exactly rather than as
        /// binary floating point.
        /// </summary>
        [JsonProperty("subtotal")]
        public decimal Subtotal { get; set; }
        [JsonProperty("tax")]
        public decimal Tax { get; set; }
        [JsonProperty("total")]
        public decimal Total { get; set; }
        [JsonProperty("tips")]
        public decimal Tips { get; set; }
        [JsonProperty("gratuity")]
        public decimal Gratuity { get; set; }
        [JsonProperty("orderDiscount")]
        public decimal OrderDiscount { get; set; }
        [JsonProperty("itemDiscount")]
        public decimal ItemDiscount { get; set; }
        [JsonProperty("serviceFee")]
        public decimal ServiceFee { get; set; }
        [JsonProperty("deliveryFee")]
        public decimal DeliveryFee { get; set; }
        /// <summary>
        /// Notes and PrivateNotes are both part of the payload; nothing in this class keeps
        /// PrivateNotes out of the JSON.
        /// </summary>
        [JsonProperty("notes")]
        public string Notes { get; set; }
        [JsonProperty("privateNotes")]
        public string PrivateNotes { get; set; }
        /// <summary>
        /// OrderType is a short and PaymentStatus below is an sbyte, so PaymentStatus can only hold
        /// values from -128 to 127.
        /// </summary>
        [JsonProperty("orderType")]
        public short OrderType { get; set; }
        [JsonProperty("paymentStatus")]
        public sbyte PaymentStatus { get; set; }
        [JsonProperty("tableTag")]
        public string TableTag { get; set; }
        [JsonProperty("customerTag")]
        public string CustomerTag { get; set; }
        [JsonProperty("customerAddress")]
        public string CustomerAddress { get; set; }
        [JsonProperty("serverTag")]
        public string ServerTag { get; set; }
        [JsonProperty("station")]
        public string Station { get; set; }
        /// <summary>
        /// StationId and ShiftId are uint, so they cannot carry negative values.
        /// </summary>
        [JsonProperty("stationId")]
        public uint StationId { get; set; }
        [JsonProperty("shiftId")]
        public uint ShiftId { get; set; }
        [JsonProperty("merchantId")]
        public string MerchantId { get; set; }
        [JsonProperty("storeId")]
        public string StoreId { get; set; }
        [JsonProperty("idempotencyKey")]
        public string IdempotencyKey { get; set; }
    }

    /// <summary>
    /// Payment sent to {cloud_base_url}/NewOrder/OrderPayments; OrderId is the order's cloud id.
    /// </summary>
    public class OrderPaymentCloudModel
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("cloudId")]
        public string CloudId { get; set; }
        /// <summary>The payment's status; -1 asks the cloud to delete.</summary>
        [JsonProperty("status")]
        public int Status { get; set; }
        /// <summary>
        /// Holds the order's cloud id, not its local Id, so a payment can only be built once its
        /// order has a cloud id.
        /// </summary>
        [JsonProperty("orderId")]
        public string OrderId { get; set; }
        [JsonProperty("amount")]
        public decimal Amount { get; set; }
        [JsonProperty("tips")]
        public decimal Tips { get; set; }
        [JsonProperty("change")]
        public decimal Change { get; set; }
        [JsonProperty("tax")]
        public decimal Tax { get; set; }
        [JsonProperty("serviceFee")]
        public decimal ServiceFee { get; set; }
        [JsonProperty("deliveryFee")]
        public decimal DeliveryFee { get; set; }
        [JsonProperty("discount")]
        public decimal Discount { get; set; }
        [JsonProperty("gratuity")]
        public decimal Gratuity { get; set; }
        [JsonProperty("cdp")]
        public decimal Cdp { get; set; }
        [JsonProperty("cardNum")]
        public string CardNum { get; set; }
        [JsonProperty("cardType")]
        public string CardType { get; set; }
        [JsonProperty("cardHolder")]
        public string CardHolder { get; set; }
        [JsonProperty("cardTag")]
        public string CardTag { get; set; }
        [JsonProperty("authCode")]
        public string AuthCode { get; set; }
        [JsonProperty("refNum")]
        public string RefNum { get; set; }
        [JsonProperty("ecrRefNum")]
        public string EcrRefNum { get; set; }
        [JsonProperty("paymentMethod")]
        public short PaymentMethod { get; set; }
        /// <summary>
        /// Not nullable, so an unset transaction date goes out as DateTime.MinValue.
        /// </summary>
        [JsonProperty("transactionDate")]
        public DateTime TransactionDate { get; set; }
        [JsonProperty("merchantId")]
        public string MerchantId { get; set; }
        [JsonProperty("storeId")]
        public string StoreId { get; set; }
        [JsonProperty("batchId")]
        public string BatchId { get; set; }
    }

    /// <summary>
    /// Voided item line sent to {cloud_base_url}/NewOrder/OrderVoid.
    /// </summary>
    public class OrderVoidCloudModel
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        /// <summary>
        /// Type is nullable. Unlike the order and payment models, this class has no status field,
        /// so there is no -1 delete signal for void lines.
        /// </summary>
        [JsonProperty("type")]
        public int? Type { get; set; }
        [JsonProperty("orderId")]
        public string OrderId { get; set; }
        [JsonProperty("orderItemId")]
        public string OrderItemId { get; set; }
        [JsonProperty("itemId")]
        public string ItemId { get; set; }
        /// <summary>
        /// A whole number, so fractional quantities cannot be expressed in a void line.
        /// </summary>
        [JsonProperty("quantity")]
        public int Quantity { get; set; }
        [JsonProperty("operatorId")]
        public string OperatorId { get; set; }
        [JsonProperty("notes")]
        public string Notes { get; set; }
        /// <summary>
        /// Both timestamps are nullable here, unlike in ClockInOutCloudModel, where they are plain
        /// DateTime.
        /// </summary>
        [JsonProperty("createdAt")]
        public DateTime? CreatedAt { get; set; }
        [JsonProperty("updatedAt")]
        public DateTime? UpdatedAt { get; set; }
        [JsonProperty("merchantId")]
        public string MerchantId { get; set; }
        [JsonProperty("storeId")]
        public string StoreId { get; set; }
        /// <summary>
        /// Declared last here, but JSON object keys are matched by name, so the position of cloudId
        /// in the output has no effect.
        /// </summary>
        [JsonProperty("cloudId")]
        public string CloudId { get; set; }
    }
}
