/*
 * Classes for deserializing an order message with Newtonsoft. The root Chowly object carries
 * identifiers and timestamps, a payload with the customer and the money details, and a mapping
 * list of line items. Each line item points to an item, modifiers and PLU codes. Every
 * JsonProperty name equals its property name, so the binding is exact. This Item is a different
 * class from the menu's Item of the same name.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ralnoTia.Models.JsonObject.Chowly.Order
{
    /// <summary>
    /// Every customer field, address included, is a plain string with no validation.
    /// </summary>
    public class Customer
    {
        [JsonProperty("name")]
        public string name { get; set; }
        [JsonProperty("phone")]
        public string phone { get; set; }
        [JsonProperty("email")]
        public string email { get; set; }
        [JsonProperty("address1")]
        public string address1 { get; set; }
        [JsonProperty("address2")]
        public string address2 { get; set; }
        [JsonProperty("city")]
        public string city { get; set; }
        [JsonProperty("state")]
        public string state { get; set; }
        [JsonProperty("zip")]
        public string zip { get; set; }
        [JsonProperty("special_instructions")]
        public string special_instructions { get; set; }
    }

    /// <summary>
    /// One discount line; amounts are decimal, so no binary rounding occurs.
    /// </summary>
    public class Discount
    {
        [JsonProperty("amount")]
        public decimal amount { get; set; }
        [JsonProperty("description")]
        public string description { get; set; }
    }

    public class Info
    {
        [JsonProperty("id")]
        public string id { get; set; }
        [JsonProperty("add_utensils")]
        public bool add_utensils { get; set; }
        /// <summary>
        /// These are non-nullable DateTime values: a missing key leaves DateTime.MinValue, and a
        /// JSON null fails deserialization.
        /// </summary>
        [JsonProperty("expected_at")]
        public DateTime expected_at { get; set; }
        [JsonProperty("future_at")]
        public DateTime future_at { get; set; }
        /// <summary>
        /// is_future marks whether future_at applies; future_at is filled either way.
        /// </summary>
        [JsonProperty("is_future")]
        public bool is_future { get; set; }
        [JsonProperty("pickup_instructions")]
        public string pickup_instructions { get; set; }
        [JsonProperty("service_type")]
        public string service_type { get; set; }
        [JsonProperty("marketplace_managed_delivery")]
        public bool marketplace_managed_delivery { get; set; }
        /// <summary>
        /// Typed string, unlike the bool tip flag below, so callers must compare its text.
        /// </summary>
        [JsonProperty("payment_is_cash")]
        public string payment_is_cash { get; set; }
        [JsonProperty("tip_payment_is_cash")]
        public bool tip_payment_is_cash { get; set; }
        /// <summary>
        /// Subtotal, delivery charge, sales tax, tip and total arrive as separate values; nothing
        /// here recomputes total from them.
        /// </summary>
        [JsonProperty("subtotal")]
        public decimal subtotal { get; set; }
        [JsonProperty("delivery_charge")]
        public decimal delivery_charge { get; set; }
        [JsonProperty("sales_tax")]
        public decimal sales_tax { get; set; }
        [JsonProperty("tax_remitted")]
        public bool tax_remitted { get; set; }
        [JsonProperty("tax_exempt")]
        public bool tax_exempt { get; set; }
        [JsonProperty("tip")]
        public decimal tip { get; set; }
        [JsonProperty("total")]
        public decimal total { get; set; }
        /// <summary>
        /// May be empty or null when the order has no discounts.
        /// </summary>
        [JsonProperty("discounts")]
        public List<Discount> discounts { get; set; }
    }

    /// <summary>
    /// POS identifiers for the ordered item, plus alternative PLU codes in plus.
    /// </summary>
    public class Item
    {
        [JsonProperty("external_title")]
        public string external_title { get; set; }
        [JsonProperty("pos_id")]
        public string pos_id { get; set; }
        [JsonProperty("pos_portion")]
        public string pos_portion { get; set; }
        [JsonProperty("pos_size")]
        public string pos_size { get; set; }
        [JsonProperty("plus")]
        public List<Plu> plus { get; set; }
    }

    /// <summary>
    /// One order line, joining the POS item, its modifiers, notes, price and quantity.
    /// </summary>
    public class Mapping
    {
        [JsonProperty("item")]
        public Item item { get; set; }
        [JsonProperty("mods")]
        public List<Mod> mods { get; set; }
        [JsonProperty("notes")]
        public string notes { get; set; }
        /// <summary>
        /// Notes come both as one string and as a list; neither is derived from the other here.
        /// </summary>
        [JsonProperty("notes_array")]
        public List<string> notes_array { get; set; }
        [JsonProperty("customer_name")]
        public string customer_name { get; set; }
        /// <summary>
        /// Set for lines sold by title rather than by POS id.
        /// </summary>
        [JsonProperty("open_item")]
        public OpenItem open_item { get; set; }
        [JsonProperty("price")]
        public decimal price { get; set; }
        /// <summary>
        /// An int count, so a line reaches its extended amount as price × quantity, e.g. 2 × 4.50 =
        /// 9.00.
        /// </summary>
        [JsonProperty("quantity")]
        public int quantity { get; set; }
    }

    /// <summary>
    /// A modifier on a line, with its own price and PLU list.
    /// </summary>
    public class Mod
    {
        [JsonProperty("external_title")]
        public string external_title { get; set; }
        [JsonProperty("pos_id")]
        public string pos_id { get; set; }
        [JsonProperty("pos_portion")]
        public string pos_portion { get; set; }
        [JsonProperty("price")]
        public decimal price { get; set; }
        [JsonProperty("plus")]
        public List<Plu> plus { get; set; }
    }

    public class OpenItem
    {
        [JsonProperty("title")]
        public string title { get; set; }
    }

    public class Payload
    {
        [JsonProperty("customer")]
        public Customer customer { get; set; }
        [JsonProperty("info")]
        public Info info { get; set; }
    }

    /// <summary>
    /// One PLU code split into POS id, portion and size.
    /// </summary>
    public class Plu
    {
        [JsonProperty("pos_id")]
        public string pos_id { get; set; }
        [JsonProperty("pos_portion")]
        public string pos_portion { get; set; }
        [JsonProperty("pos_size")]
        public string pos_size { get; set; }
    }

    /// <summary>
    /// Root object of the order message.
    /// </summary>
    public class Chowly
    {
        [JsonProperty("uuid")]
        public string uuid { get; set; }
        [JsonProperty("ticket_created_at")]
        public DateTime ticket_created_at { get; set; }
        /// <summary>
        /// Also non-nullable, so an order that was never cancelled reads DateTime.MinValue when the
        /// key is absent.
        /// </summary>
        [JsonProperty("ticket_cancelled_at")]
        public DateTime ticket_cancelled_at { get; set; }
        /// <summary>
        /// Platform and partner ids are ints, while store_id is text.
        /// </summary>
        [JsonProperty("platform_id")]
        public int platform_id { get; set; }
        [JsonProperty("platform_name")]
        public string platform_name { get; set; }
        [JsonProperty("partner_id")]
        public int partner_id { get; set; }
        [JsonProperty("partner_name")]
        public string partner_name { get; set; }
        [JsonProperty("store_id")]
        public string store_id { get; set; }
        [JsonProperty("payload")]
        public Payload payload { get; set; }
        /// <summary>
        /// Kept as a string, unlike the DateTime ticket timestamps.
        /// </summary>
        [JsonProperty("received")]
        public string received { get; set; }
        [JsonProperty("mapping")]
        public List<Mapping> mapping { get; set; }
    }
}
