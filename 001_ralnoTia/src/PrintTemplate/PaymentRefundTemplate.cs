/*
 * Prints a refund slip. The template Id comes from the config option titled "refund" and is parsed
 * as uint, and each format entry of that template is passed to SetFormat with null for the
 * languages. Any failure is thrown again as an InvalidOperationException that carries only the
 * message, so the original exception type and stack trace are lost to callers.
 */
using PrintCore;
using System;
using System.Configuration;
using ralnoTia.Entity.Order;
using ralnoTia.GlobalCache;
using ralnoTia.Models;

namespace ralnoTia.PrintTemplate
{
    public class PaymentRefundTemplate : BaseTemplate
    {
        #region Print Entity


        public readonly Entity.Setting.SettingPrinterLists printer;

        public readonly Entity.Setting.SettingTerminalLists terminal;
        #endregion


        public PaymentRefundTemplate(OrderListModel order,
            Entity.Setting.SettingPrinterLists _printer, Entity.Setting.SettingTerminalLists myTerminalProfile)
        {
            printer = _printer;
            terminal = myTerminalProfile;
            InitialOrder(order);
        }


        private void InitialOrder(OrderListModel order)
        {
            try
            {
                // PaperSize passes straight to the cast here with no default.
                var _printer = PrintCore.PrinterFactory.GetPrinter(printer.PrinterName, printer.Model,
                (PrintCore.PaperWidth)printer.PaperSize, printer.PaperHeight);

                if (ConfigurationManager.AppSettings["PrinterContentWarpFix"] != null)
                    _printer.ContentWarpFix = float.Parse(ConfigurationManager.AppSettings["PrinterContentWarpFix"]);
                _printer.SetCustomFonts(bool.Parse(ConfigurationManager.AppSettings["customFont"]));

                // A missing "refund" option fails on .Value. A negative or non-numeric value fails
                // in uint.Parse. Either one ends up as an InvalidOperationException.
                var tempateId = uint.Parse(GlobalCache.SettingListCache.SettingConfigOptions.Find(c => c.Title.ToLower() == "refund".ToLower()).Value);

                styleFormats = GlobalCache.SettingListCache.SettingPrinterTemplates.Find(t =>
                    t.Id == tempateId);

                // A template Id that matches nothing makes styleFormats null, and this loop then
                // throws.
                foreach (var t in styleFormats.Formats)
                {
                    // Null is passed where the other templates pass the parsed language list.
                    SetFormat(_printer, t, order, null);
                }

                _printer.Finish();
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(ex.Message);
            }

        }
    }
}
