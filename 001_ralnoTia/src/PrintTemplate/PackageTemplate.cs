/*
 * Prints a package ticket for an order using the printer template whose Id matches the printer's
 * FormatId, and the constructor prints right away. When the template's Separate is 0, the whole
 * order prints as one ticket. When it is 1, each item prints on its own ticket that keeps the
 * order, payments, change and paid amount. PrintReceipt builds the printer, applies copies and
 * languages from the template and hands each format entry to the inherited SetFormat. Exceptions
 * are swallowed, so failures print nothing and report nothing.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using ralnoTia.Entity.Order;
using ralnoTia.Extensions;
using ralnoTia.GlobalCache;
using ralnoTia.Models;

namespace ralnoTia.PrintTemplate
{
    public class PackageTemplate : BaseTemplate
    {
        #region Print Entity 
        public readonly Entity.Setting.SettingPrinterLists printer; 
        #endregion

        public PackageTemplate(OrderListModel order, Entity.Setting.SettingPrinterLists _printer)
        { 
            printer = _printer; 
            InitialOrder(order);
        }


        private void InitialOrder(OrderListModel order)
        {
            try
            {
                // styleFormats is the inherited field that PrintReceipt reads, so it must be set
                // first. If no template matches, the next line throws and the catch below ends the
                // job silently.
                styleFormats = GlobalCache.SettingListCache.SettingPrinterTemplates.Find(t =>
                t.Id == printer.FormatId);


                if (styleFormats.Separate == 0)
                {
                    PrintReceipt(order);
                }
                // Separate values other than 0 or 1 print nothing.
                if (styleFormats.Separate == 1)
                {
                    // One holder object is reused, and its Items is replaced by a one-item list
                    // before each print.
                    var _order = new OrderListModel();
                    _order.Order = order.Order;
                    _order.Payments = order.Payments;
                    _order.Change = order.Change;
                    _order.Paid = order.Paid;

                    foreach (var item in order.Items)
                    {
                        _order.Items = new List<OrderItems>
                        {
                            item
                        };
                        PrintReceipt(_order);
                    }
                }
            }
            catch { }
        }


        //打印功能
        private void PrintReceipt(OrderListModel order)
        {
            if (printer.PaperSize <= 0) { printer.PaperSize = 80; }

            var _printer = PrintCore.PrinterFactory.GetPrinter(printer.PrinterName, printer.Model,
                (PrintCore.PaperWidth)printer.PaperSize, printer.PaperHeight);

            if (ConfigurationManager.AppSettings["PrinterContentWarpFix"] != null)
                _printer.ContentWarpFix = float.Parse(ConfigurationManager.AppSettings["PrinterContentWarpFix"]);
            _printer.SetCustomFonts(bool.Parse(ConfigurationManager.AppSettings["customFont"]));

            // 添加打印机标记判断是否重新打印
            _printer.PrinterTitle = printer.Title;
            // Tags the job with the printer's title and id.
            _printer.PrinterId = printer.Id;
            // A Packer above zero sets IsResend on the caller's order object, before the formats
            // are written.
            if (order.Order.Packer > 0)
            {
                order.IsResend = true;
            }
            // Copies is set only for counts above 1 and is cast to short.
            if (styleFormats.Copies > 1) _printer.Copies((short)(styleFormats.Copies));
            // Language is a comma-separated list of integers, for example "1,2" gives [1, 2]. An
            // empty or non-numeric entry, such as from a trailing comma, throws.
            int[] langs = styleFormats.Language.Split(',').Select(int.Parse).ToArray();

            foreach (var t in styleFormats.Formats) SetFormat(_printer, t, order, langs);
            _printer.Finish();


        }
    }
}
