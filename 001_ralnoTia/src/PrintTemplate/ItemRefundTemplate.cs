/*
 * Prints an item refund ticket during construction. It gets a printer, applies optional app-config
 * settings, renders each format of the cached "Item Refund" template through SetFormat, and then
 * calls Finish. Any failure is rethrown as InvalidOperationException with only the original
 * message.
 */
using System;
using System.Configuration;
using ralnoTia.Entity.Setting;
using ralnoTia.GlobalCache;
using ralnoTia.Models;
using PrintCore;

namespace ralnoTia.PrintTemplate
{
    public class ItemRefundTemplate : BaseTemplate
    {
        public readonly SettingPrinterLists printer;
        public readonly SettingTerminalLists terminal;

        public ItemRefundTemplate(OrderListModel order, SettingPrinterLists _printer)
        {
            printer = _printer;
            InitialOrder(order);
        }

        private void InitialOrder(OrderListModel order)
        {
            try
            {
                var p = PrinterFactory.GetPrinter(printer.PrinterName, printer.Model, (PaperWidth)(int)(printer.PaperSize), printer.PaperHeight);
                //自訂整體偏移量
                if (ConfigurationManager.AppSettings["PrinterContentWarpFix"] != null)
                    p.ContentWarpFix = float.Parse(ConfigurationManager.AppSettings["PrinterContentWarpFix"]);
                // The customFont key must hold true or false; a missing or other value throws, and
                // the error is rewrapped.
                p.SetCustomFonts(Boolean.Parse(ConfigurationManager.AppSettings["customFont"]));

                // Find returns null when no title matches, and the loop then throws; a template
                // with a null Title also throws.
                styleFormats = SettingListCache.SettingPrinterTemplates.Find(c => c.Title.ToLower() == "Item Refund".ToLower());

                foreach (var formatModel in styleFormats.Formats)
                {
                    SetFormat(p, formatModel, order, null);
                }
                p.Finish();
            }
            catch (Exception e)
            {
                throw new System.InvalidOperationException(e.Message);
            }
        }
    }
}
