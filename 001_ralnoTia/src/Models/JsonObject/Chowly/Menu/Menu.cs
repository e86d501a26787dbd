/*
 * Plain classes for deserializing a menu document. ChowlyMenu holds sections, each section holds
 * subsections and day-of-week availability, each subsection holds items, and items hold
 * customizations. A customization's options can carry customizations of their own, so the tree can
 * nest to any depth. No attributes rename members, so the snake_case property names are the JSON
 * keys.
 */
using System.Collections.Generic;

namespace ralnoTia.Models.JsonObject.Chowly.Menu
{
    /// <summary>
    /// A group of choices; its id is a string, so ids are compared as text.
    /// </summary>
    public class Customization
    {
        public string id { get; set; }
        public string title { get; set; }
        /// <summary>
        /// These counts are non-nullable ints, so a missing key leaves 0.
        /// </summary>
        public int max_permitted { get; set; }
        public int min_permitted { get; set; }
        public List<CustomizationOption> customization_options { get; set; }
    }

    public class CustomizationOption
    {
        public string plu { get; set; }
        public string title { get; set; }
        /// <summary>
        /// Regular and pickup prices are kept as separate decimal values.
        /// </summary>
        public decimal price { get; set; }
        public decimal pickup_price { get; set; }
        /// <summary>
        /// Kept as raw text; nothing here parses it as a date.
        /// </summary>
        public string suspend_until { get; set; }
        /// <summary>
        /// Recursion point: an option may open another level of customizations.
        /// </summary>
        public List<Customization> customizations { get; set; }
    }

    public class Item
    {
        public string title { get; set; }
        public string description { get; set; }
        public decimal price { get; set; }
        public decimal pickup_price { get; set; }
        public string plu { get; set; }
        public string currency_code { get; set; }
        public bool is_alcohol { get; set; }
        /// <summary>
        /// A decimal tax rate per item, stored next to the item's currency code.
        /// </summary>
        public decimal tax_rate { get; set; }
        public string suspend_until { get; set; }
        public string image_url { get; set; }
        public List<Customization> customizations { get; set; }
    }

    public class ChowlyMenu
    {
        public List<Section> sections { get; set; }
    }

    public class Section
    {
        public string id { get; set; }
        public string title { get; set; }
        public string subtitle { get; set; }
        public List<Subsection> subsections { get; set; }
        /// <summary>
        /// Each entry is one day_of_week with its own enabled flag and time periods.
        /// </summary>
        public List<ServiceAvailability> service_availability { get; set; }
    }

    public class ServiceAvailability
    {
        public bool enabled { get; set; }
        public List<TimePeriod> time_periods { get; set; }
        public string day_of_week { get; set; }
    }

    public class Subsection
    {
        public string id { get; set; }
        public string title { get; set; }
        public List<Item> items { get; set; }
    }

    public class TimePeriod
    {
        /// <summary>
        /// Start and end times stay as strings; their format is not checked here.
        /// </summary>
        public string start_time { get; set; }
        public string end_time { get; set; }
    }
}
