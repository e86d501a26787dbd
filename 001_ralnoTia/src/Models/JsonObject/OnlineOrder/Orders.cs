/*
 * Newtonsoft.Json bindings for an online order response. Orders is the root and carries the
 * success flag, code, locale and message, and its Data holds a list of Value entries. Each Value
 * holds the money breakdown, the Store, the OrderParams, the DeliveryInfo and one Order, whose
 * Item list holds each line's Option list. Every member is a public field mapped to a JSON key by
 * JsonProperty, so renaming a C# field leaves the key unchanged, while editing a key string
 * changes what binds. Value-type fields missing from the JSON keep their defaults, 0 or
 * DateTime.MinValue.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ralnoTia.Models.JsonObject.OnlineOrder
{
    /// <summary>
    /// Name and value pair. Value is typed object, so Newtonsoft fills it with whatever the token
    /// holds, such as a long, a double, a string or a JObject, and readers must check its runtime
    /// type.
    /// </summary>
    public class List
    {
        [JsonProperty("name")]
        public String Name;

        [JsonProperty("value")]
        public Object Value;
    }

    public class CustomFees
    {
        [JsonProperty("total")]
        public decimal Total;

        /// <summary>
        /// The non-generic class List sits beside System.Collections.Generic.List&lt;T&gt; without
        /// a clash because C# tells types apart by generic arity, so List&lt;List&gt; is a generic
        /// list of the name and value pairs above.
        /// </summary>
        [JsonProperty("list")]
        public List<List> List;
    }

    public class CdpFees
    {
        [JsonProperty("total")]
        public decimal Total;

        /// <summary>
        /// Unlike CustomFees, these entries stay untyped objects, so each one has to be inspected
        /// before use.
        /// </summary>
        [JsonProperty("list")]
        public List<Object> List;
    }

    public class Store
    {
        [JsonProperty("id")]
        public int Id;

        [JsonProperty("store_name")]
        public String StoreName;

        [JsonProperty("address")]
        public String Address;

        [JsonProperty("optional")]
        public String Optional;

        [JsonProperty("city")]
        public String City;

        [JsonProperty("state")]
        public String State;

        /// <summary>
        /// Zipcode is a non-nullable int, so a JSON null under this key fails deserialization
        /// instead of leaving 0.
        /// </summary>
        [JsonProperty("zipcode")]
        public int Zipcode;

        [JsonProperty("phone")]
        public String Phone;
    }

    public class OrderParams
    {
        [JsonProperty("storeId")]
        public String StoreId;

        [JsonProperty("userId")]
        public String UserId;

        [JsonProperty("orderType")]
        public String OrderType;

        [JsonProperty("name")]
        public String Name;

        [JsonProperty("paymentType")]
        public String PaymentType;

        /// <summary>
        /// Zone and Table are nullable, so a missing or null value stays null. Seat and Phone are
        /// not nullable and fall back to 0 when the key is absent.
        /// </summary>
        [JsonProperty("zone")]
        public int? Zone;

        [JsonProperty("table")]
        public int? Table;

        [JsonProperty("seat")]
        public short Seat;

        [JsonProperty("phone")]
        public long Phone;

        /// <summary>
        /// Both schedule times stay raw strings, and nothing in this model parses them.
        /// </summary>
        [JsonProperty("scheduleTime")]
        public String ScheduleTime;

        [JsonProperty("scheduleTimeTZ")]
        public String ScheduleTimeTZ;

        [JsonProperty("notes")]
        public String Notes;

        [JsonProperty("estimate")]
        public String Estimate;
    }

    /// <summary>
    /// A human-readable Text beside a numeric int Value. Duration below has the same shape.
    /// </summary>
    public class Distance
    {
        [JsonProperty("text")]
        public String Text;

        [JsonProperty("value")]
        public int Value;
    }

    public class Duration
    {
        [JsonProperty("text")]
        public String Text;

        [JsonProperty("value")]
        public int Value;
    }

    /// <summary>
    /// Delivery lookup result: phone, user and address ids, origin and destination addresses,
    /// distance, duration and a delivery fee. StoreId is an int here but a string in OrderParams,
    /// so matching the two needs a conversion.
    /// </summary>
    public class DeliveryInfo
    {
        [JsonProperty("phone")]
        public String Phone;

        [JsonProperty("user_address")]
        public String UserAddress;

        [JsonProperty("user_address_id")]
        public int UserAddressId;

        [JsonProperty("user_id")]
        public String UserId;

        [JsonProperty("store_id")]
        public int StoreId;

        /// <summary>
        /// Both address lists have no initializer, so either one is null when its key is absent.
        /// </summary>
        [JsonProperty("destination_addresses")]
        public List<String> DestinationAddresses;

        [JsonProperty("origin_addresses")]
        public List<String> OriginAddresses;

        [JsonProperty("distance")]
        public Distance Distance;

        [JsonProperty("duration")]
        public Duration Duration;

        [JsonProperty("value")]
        public int Value;

        [JsonProperty("delivery_fee")]
        public decimal DeliveryFee;
    }

    /// <summary>
    /// One entry of Data.Values. It holds tax, coupons, custom and cdp fees, subtotal, total, tips,
    /// fees and amount, next to the nested Store, OrderParams, DeliveryInfo and Order. Totals are
    /// kept as received, and nothing here recomputes Total from its parts.
    /// </summary>
    public class Value
    {
        [JsonProperty("tax")]
        public decimal Tax;

        [JsonProperty("taxRates")]
        public decimal TaxRates;

        [JsonProperty("coupons")]
        public List<Object> Coupons;

        [JsonProperty("couponsAmount")]
        public decimal CouponsAmount;

        [JsonProperty("customFees")]
        public CustomFees CustomFees;

        [JsonProperty("cdpFees")]
        public CdpFees CdpFees;

        [JsonProperty("subtotal")]
        public decimal Subtotal;

        [JsonProperty("total")]
        public decimal Total;

        [JsonProperty("store")]
        public Store Store;

        [JsonProperty("orderParams")]
        public OrderParams OrderParams;

        [JsonProperty("deliveryInfo")]
        public DeliveryInfo DeliveryInfo;

        /// <summary>
        /// DeliveryFees is separate from DeliveryInfo.DeliveryFee, and nothing here keeps the two
        /// equal.
        /// </summary>
        [JsonProperty("deliveryFees")]
        public decimal DeliveryFees;

        [JsonProperty("cdp")]
        public decimal Cdp;

        [JsonProperty("tips")]
        public decimal Tips;

        [JsonProperty("fees")]
        public decimal Fees;

        [JsonProperty("feesAmount")]
        public decimal FeesAmount;

        [JsonProperty("amount")]
        public decimal Amount;

        [JsonProperty("orderId")]
        public int OrderId;

        [JsonProperty("order")]
        public Order Order;
    }

    /// <summary>
    /// An option attached to an order line, carrying its own id, parent_id, item id and order id.
    /// RefId is uint?, so a missing or null ref_id stays null.
    /// </summary>
    public class Option
    {
        [JsonProperty("user_id")]
        public String UserId;

        [JsonProperty("store_id")]
        public String StoreId;

        [JsonProperty("parent_id")]
        public int ParentId;

        [JsonProperty("order_id")]
        public int OrderId;

        [JsonProperty("item_id")]
        public int ItemId;

        [JsonProperty("item_type")]
        public sbyte ItemType;

        [JsonProperty("item_name")]
        public String ItemName;

        [JsonProperty("price")]
        public decimal Price;

        [JsonProperty("quantity")]
        public int Quantity;

        [JsonProperty("subtotal")]
        public decimal Subtotal;

        /// <summary>
        /// Both timestamps bind through Newtonsoft's default date handling, which reads ISO 8601
        /// strings. An absent key leaves DateTime.MinValue.
        /// </summary>
        [JsonProperty("updated_at")]
        public DateTime UpdatedAt;

        [JsonProperty("created_at")]
        public DateTime CreatedAt;

        [JsonProperty("id")]
        public int Id;

        [JsonProperty("ref_id")]
        public uint? RefId;
    }

    /// <summary>
    /// One order line with price, quantity, subtotal, tax, tax rate, total, notes and status, plus
    /// its Options list. item_type is an sbyte, so its range is -128 to 127.
    /// </summary>
    public class Item
    {
        [JsonProperty("user_id")]
        public String UserId;

        [JsonProperty("store_id")]
        public String StoreId;

        [JsonProperty("order_id")]
        public int OrderId;

        [JsonProperty("item_id")]
        public int ItemId;

        [JsonProperty("item_name")]
        public String ItemName;

        [JsonProperty("price")]
        public decimal Price;

        [JsonProperty("item_type")]
        public sbyte ItemType;

        [JsonProperty("quantity")]
        public int Quantity;

        [JsonProperty("subtotal")]
        public decimal Subtotal;

        [JsonProperty("tax")]
        public decimal Tax;

        [JsonProperty("tax_rates")]
        public decimal TaxRates;

        [JsonProperty("total")]
        public decimal Total;

        [JsonProperty("notes")]
        public String Notes;

        [JsonProperty("status")]
        public int Status;

        [JsonProperty("updated_at")]
        public DateTime UpdatedAt;

        [JsonProperty("created_at")]
        public DateTime CreatedAt;

        [JsonProperty("id")]
        public int Id;

        [JsonProperty("ref_id")]
        public uint? RefId;

        [JsonProperty("options")]
        public List<Option> Options;
    }

    /// <summary>
    /// The stored order: order and ticket numbers, order type, money fields, phone, delivery
    /// address, payment type and paid flag, transaction id, status, timestamps and its list of
    /// lines.
    /// </summary>
    public class Order
    {
        [JsonProperty("user_id")]
        public String UserId;

        [JsonProperty("store_id")]
        public String StoreId;

        [JsonProperty("order_number")]
        public String OrderNumber;

        [JsonProperty("ticket_number")]
        public String TicketNumber;

        [JsonProperty("order_type")]
        public sbyte OrderType;

        [JsonProperty("subtotal")]
        public decimal Subtotal;

        /// <summary>
        /// Fees is a double, while every other amount in Order is a decimal. C# has no implicit
        /// conversion between the two, so combining Fees with Total needs an explicit cast.
        /// </summary>
        [JsonProperty("fees")]
        public double Fees;

        [JsonProperty("tax")]
        public decimal Tax;

        [JsonProperty("tips")]
        public decimal Tips;

        [JsonProperty("cdp")]
        public decimal Cdp;

        [JsonProperty("total")]
        public decimal Total;

        [JsonProperty("discount")]
        public decimal Discount;

        [JsonProperty("phone")]
        public long Phone;

        [JsonProperty("delivery_fee")]
        public decimal DeliveryFee;

        [JsonProperty("delivery_address")]
        public String DeliveryAddress;

        [JsonProperty("notes")]
        public String Notes;

        [JsonProperty("payment_type")]
        public short PaymentType;

        [JsonProperty("is_paid")]
        public sbyte IsPaid;

        [JsonProperty("transaction_id")]
        public String TransactionId;

        [JsonProperty("details")]
        public String Details;

        [JsonProperty("status")]
        public sbyte Status;

        [JsonProperty("updated_at")]
        public DateTime UpdatedAt;

        [JsonProperty("created_at")]
        public DateTime CreatedAt;

        [JsonProperty("id")]
        public int Id;

        /// <summary>
        /// The JSON key is the singular "item", but it holds the whole list of lines, each with its
        /// own options.
        /// </summary>
        [JsonProperty("item")]
        public List<Item> Item;
    }

    /// <summary>
    /// Wrapper whose values list can hold several Value entries, each carrying one Order.
    /// </summary>
    public class Data
    {
        [JsonProperty("values")]
        public List<Value> Values;
    }

    /// <summary>
    /// Response root. Data has no initializer and stays null when the data key is absent, so check
    /// it before reaching Values.
    /// </summary>
    public class Orders
    {
        [JsonProperty("success")]
        public bool Success;

        [JsonProperty("code")]
        public int Code;

        [JsonProperty("locale")]
        public String Locale;

        [JsonProperty("message")]
        public String Message;

        [JsonProperty("data")]
        public Data Data;
    }
}
