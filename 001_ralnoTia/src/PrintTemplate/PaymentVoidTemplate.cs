/*
 * Prints a voided payment with its own template. The constructor stores the printer and terminal
 * profile, then opens the printer and looks up the voidPayment setting. If that setting is present
 * and enabled, each format record of the chosen template goes through the inherited SetFormat
 * before the job is finished. Any failure reaches the caller as an InvalidOperationException.
 */
using System;
using System.Configuration;
using PrintCore;
using ralnoTia.Entity.Setting;
using ralnoTia.Models;
using ralnoTia.GlobalCache;

namespace ralnoTia.PrintTemplate
{
    public class PaymentVoidTemplate : BaseTemplate
    {
        public readonly SettingPrinterLists printer;
        public readonly SettingTerminalLists terminal;

        public PaymentVoidTemplate(OrderListModel order, SettingPrinterLists _printer, SettingTerminalLists myTerminalProfile)
        {
            printer = _printer;
            terminal = myTerminalProfile;
            // This call must stay after the assignments, because InitialOrder reads printer to
            // open the device.
            InitialOrder(order);
        }

        /// <summary>
        /// Initial order template receipt process
        /// </summary>
        private void InitialOrder(OrderListModel order)
        {

            try
            {
                IPrinter p = PrinterFactory.GetPrinter(printer.PrinterName, printer.Model, (PaperWidth)(int)printer.PaperSize, printer.PaperHeight);
                if (ConfigurationManager.AppSettings["PrinterContentWarpFix"] != null) p.ContentWarpFix = float.Parse(ConfigurationManager.AppSettings["PrinterContentWarpFix"]);
                p.SetCustomFonts(bool.Parse(ConfigurationManager.AppSettings["customFont"]));
                var voidPayment = SettingListCache.SettingConfigOptions.Find(c => c.Title.ToLower() == "voidPayment".ToLower());
                // A missing setting or a Status of 0 means void receipts are off, so nothing is
                // formatted or finished.
                if (voidPayment == null || voidPayment?.Status == 0) return;
                // The setting's Value holds the template id; a non-numeric value throws and ends
                // up in the catch below.
                uint tempateId = uint.Parse(voidPayment.Value);
                styleFormats = SettingListCache.SettingPrinterTemplates.Find(t => t.Id == tempateId);
                foreach (var record in styleFormats.Formats)
                {
                    SetFormat(p, record, order, null);
                }
                p.Finish();

            }
            catch (Exception ex)
            {
                // Only the message is carried over; the caught exception is not attached as the
                // inner exception.
                throw new InvalidOperationException(ex.Message);
            }
        }
    }


}
