using PrintCore;
using PrinterCore.Models;
using PrinterCore.Printer.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.GlobalCache;
using ralnoTia.Models;

namespace ralnoTia.PrintTemplate
{
    /// <summary>
    /// The layout half of the templates: styleFormats is the layout a template picked, and SetFormat
    /// prints one of its rows for the order. The row's Type says what it prints:
    /// Text (or none): Notes, with {Name}, {Name:format} and {Name.Member} filled from order.Order,
    /// else from the order model; Image, Space, DoubleLine, SingleLine, BarCode, QRCode: the
    /// helpers in BaseTemplate.cs; QRImage: the order's QR payment image; Resend: Notes, on a
    /// resent ticket only; Items: the order's items; the name of a list of the order model
    /// (Payments, OrderRefunds, PaymentVoids, OrderSplitItems, ...): Notes once per entry, filled
    /// from the entry first.
    /// </summary>
    public partial class BaseTemplate
    {
        private const BindingFlags Member = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;

        public SettingPrinterTemplates styleFormats;

        /// <summary>
        /// Prints one layout row. False when the row failed, or when an Items row has no item to
        /// print (on a kitchen or label printer: none routed to it); the kitchen, label and void
        /// templates then drop the whole ticket.
        /// </summary>
        public bool SetFormat(IPrinter p, SettingPrinterFormats f, OrderListModel order, int[] langs)
        {
            try
            {
                switch (string.IsNullOrEmpty(f.Type) ? "text" : f.Type.ToLowerInvariant())
                {
                    case "text": TextFormat(p, Copy(f, Fill(f.Notes, order, null))); break;
                    case "image": ImageFormat(p, f); break;
                    case "space": SpaceFormat(p, f); break;
                    case "doubleline": DoubleLine(p, f); break;
                    case "singleline": SingleLine(p, f); break;
                    case "barcode": BarCode(p, f, order); break;
                    case "qrcode": QRCode(p, f); break;
                    case "qrimage":
                        if (order.QRCode != null) { p.PrintImage(order.QRCode, (StringAlignment)f.Alignment); p.NewRow(); }
                        break;
                    case "resend": if (order.IsResend) TextFormat(p, f); break;
                    case "items": return ItemsFormat(p, f, order, langs);
                    default:
                        if (typeof(OrderListModel).GetProperty(f.Type, Member)?.GetValue(order) is IEnumerable list and not string)
                            foreach (object entry in list) TextFormat(p, Copy(f, Fill(f.Notes, order, entry)));
                        break;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// One row per item: quantity and name (a line per language in langs, the item's own name
        /// where a language has no translation), the price at the right on receipt printers; its
        /// add-ons and notes below, indented. On a kitchen (Type 2) or label (Type 3) printer only
        /// what is routed to it prints: Printer is a comma-separated list of printer ids, an add-on
        /// without one ("0") or of ItemType 4 follows its item, and "-1" never prints.
        /// </summary>
        private bool ItemsFormat(IPrinter p, SettingPrinterFormats f, OrderListModel order, int[] langs)
        {
            var printer = SettingListCache.SettingPrinterLists.Find(x => x.Id == p.PrinterId);
            bool routed = printer != null && (printer.Type == 2 || printer.Type == 3), prices = printer == null || printer.Type == 1, any = false;
            float width = f.Width > 0 && f.Width <= 1 ? f.Width : 1, priceWidth = prices ? 0.25f : 0;
            foreach (OrderItems item in order.Items ?? new List<OrderItems>())
            {
                bool mine = !routed || RoutedTo(item.Printer, p.PrinterId);
                var adds = (item.Additionals ?? new List<OrderItemAdditionals>()).Where(a => a.Printer != "-1" && (!routed
                    || (a.ItemType == 4 || string.IsNullOrEmpty(a.Printer) || a.Printer == "0" ? mine : RoutedTo(a.Printer, p.PrinterId)))).ToList();
                if (!mine && adds.Count == 0) continue;
                any = true;
                Line(p, f, item.Quantity + " " + Names(item.ItemName, item.ItemId, Enum.FormSlug.Types.Item, langs), prices ? item.Total : null, 0, width, priceWidth);
                foreach (OrderItemAdditionals a in adds)
                    Line(p, f, (a.Quantity > 1 ? a.Quantity + " x " : "") + (string.IsNullOrEmpty(a.Tag) ? "" : a.Tag + " ")
                        + Names(a.ItemName, a.ItemId, Enum.FormSlug.Types.Modify, langs), prices && a.Total != 0 ? a.Total : null, 0.05f, width, priceWidth);
                if (!string.IsNullOrEmpty(item.Notes)) Line(p, f, "* " + item.Notes, null, 0.05f, width, priceWidth);
            }
            return any;
        }

        private static bool RoutedTo(string printers, uint printerId) =>
            !string.IsNullOrEmpty(printers) && printers.Split(',').Any(s => s.Trim() == printerId.ToString());

        private static string Names(string name, uint refId, Enum.FormSlug.Types slug, int[] langs) =>
            langs == null || langs.Length == 0 ? name : string.Join("\n", langs.Select(l =>
                CommonCache.LanguageList.Find(x => x.RefId == refId && x.FormSlug == (byte)slug && x.Language == l)?.Name ?? name).Distinct());

        private static void Line(IPrinter p, SettingPrinterFormats f, string text, decimal? price, float indent, float width, float priceWidth)
        {
            p.PrintText(text, Style(f, width - priceWidth - indent, f.Offset + indent, (StringAlignment)f.Alignment));
            if (price != null) p.PrintText(price.Value.ToString("0.00"), Style(f, priceWidth, f.Offset + width - priceWidth, StringAlignment.Far));
            p.NewRow();
        }

        private static TextStyle Style(SettingPrinterFormats f, float width, float offset, StringAlignment alignment) => new TextStyle
        {
            FontSize = (FontSize)f.Fontsize, StringAlignment = alignment, Width = width, Offset = offset, FontStyle = (FontStyle)f.Fontstyle, Height = f.Height
        };

        private static SettingPrinterFormats Copy(SettingPrinterFormats f, string notes) => new SettingPrinterFormats
        {
            Notes = notes, Alignment = f.Alignment, Fontsize = f.Fontsize, Fontstyle = f.Fontstyle, Width = f.Width, Offset = f.Offset, Height = f.Height
        };

        /// <summary>
        /// Fills each {Name[.Member...][:format]} from the list entry, then order.Order, then the
        /// order model; amounts print with two decimals, OrderType and PaymentMethod by name, and
        /// a name found nowhere stays as written.
        /// </summary>
        private static string Fill(string text, OrderListModel order, object entry) =>
            text == null ? null : Regex.Replace(text, @"\{([\w.]+)(?::([^}]*))?\}", m =>
            {
                foreach (object root in new[] { entry, order.Order, order })
                {
                    if (!Lookup(root, m.Groups[1].Value, out object v)) continue;
                    string name = m.Groups[1].Value.Split('.').Last(), format = m.Groups[2].Success ? m.Groups[2].Value : null;
                    if (v != null && name.Equals("OrderType", StringComparison.OrdinalIgnoreCase)) v = System.Enum.ToObject(typeof(Enum.OrderType.Types), v).ToString().Replace("_", " ");
                    if (v != null && name.Equals("PaymentMethod", StringComparison.OrdinalIgnoreCase)) v = System.Enum.ToObject(typeof(Enum.PaymentType.Types), v).ToString().Replace("_", " ");
                    return v is IFormattable x ? x.ToString(format ?? (v is decimal ? "0.00" : null), null) : v?.ToString() ?? "";
                }
                return m.Value;
            });

        /// <summary>Walks a dotted member path; false when a member is missing, a null on the way gives null.</summary>
        private static bool Lookup(object root, string path, out object value)
        {
            value = root;
            if (root == null) return false;
            foreach (string name in path.Split('.'))
            {
                if (value == null) return true;
                PropertyInfo prop = value.GetType().GetProperty(name, Member);
                if (prop == null) return false;
                value = prop.GetValue(value);
            }
            return true;
        }
    }
}
