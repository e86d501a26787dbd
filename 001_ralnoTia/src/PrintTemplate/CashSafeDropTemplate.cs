/*
 * Prints a safe-drop receipt for one cash history record from inside the constructor, in the same
 * construct-and-print pattern as the payout receipt. The header adds store name, phone and address
 * from GlobalCache.StoreCache, plus an optional store option line. It also adds a station name
 * looked up in the cached station list and an optional operator. The body is one Cash row with the
 * record reference and amount between two rules, followed by the print timestamp and a trailing
 * feed. Exceptions from settings parsing or the printer are not caught and escape the constructor.
 */
using PrintCore;
using PrinterCore.Printer.Models;
using System;
using System.Drawing;
using System.Linq;
using ralnoTia.Entity.Setting;

namespace ralnoTia.PrintTemplate
{
    public class CashSafeDropTemplate : BaseTemplate
    {
        public readonly SettingPrinterLists printer;
        private readonly SettingCashHistory ReportData;
        private readonly string Operators = null;
        public CashSafeDropTemplate(SettingCashHistory reportData, SettingPrinterLists _printer, string operators = null)
        {
            printer = _printer;
            ReportData = reportData;
            Operators = operators;
            PrintReceipt();
        }
        private void PrintReceipt()
        {
            // A non-positive paper size is replaced by 80 and stored back on the shared settings
            // object.
            if (printer.PaperSize <= 0)
            {
                printer.PaperSize = 80;
            }

            IPrinter myPrinter = PrinterFactory.GetPrinter(printer.PrinterName, printer.Model, printer.PaperSize, printer.PaperHeight);
            if (System.Configuration.ConfigurationManager.AppSettings["PrinterContentWarpFix"] != null)
                myPrinter.ContentWarpFix = float.Parse(System.Configuration.ConfigurationManager.AppSettings["PrinterContentWarpFix"]);
            // bool.Parse throws when "customFont" is absent or not a boolean, which aborts the
            // receipt before anything prints.
            myPrinter.SetCustomFonts(bool.Parse(System.Configuration.ConfigurationManager.AppSettings["customFont"]));
            myPrinter.NewRow();
            myPrinter.NewRow(20);

            myPrinter.PrintText("Safe Drop", PrinterCore.Printer.Models.FontSize.XL, StringAlignment.Center, 1, 0, System.Drawing.FontStyle.Bold);
            myPrinter.NewRow(50);

            // Name, phone and address lines always print, even when the cached values are empty;
            // only the option line is conditional.
            myPrinter.PrintText($"{ralnoTia.GlobalCache.StoreCache.name}", PrinterCore.Printer.Models.FontSize.L, StringAlignment.Center);
            myPrinter.NewRow();
            myPrinter.PrintText($"PH:{ralnoTia.GlobalCache.StoreCache.telphone}", PrinterCore.Printer.Models.FontSize.L, StringAlignment.Center);
            myPrinter.NewRow();
            myPrinter.PrintText($"{ralnoTia.GlobalCache.StoreCache.address}", PrinterCore.Printer.Models.FontSize.L, StringAlignment.Center);
            myPrinter.NewRow();
            if (!string.IsNullOrEmpty(ralnoTia.GlobalCache.StoreCache.option))
            {
                myPrinter.PrintText($"{ralnoTia.GlobalCache.StoreCache.option}", PrinterCore.Printer.Models.FontSize.L, StringAlignment.Center);
                myPrinter.NewRow();
            }
            // A StationId of 0 means no station line. A non-zero id with no matching cached
            // station also prints nothing, because the lookup is checked before its Name is read.
            if (ReportData.StationId != 0)
            {
                if (GlobalCache.SettingListCache.SettingStationLists.Find(p => p.Id == ReportData.StationId) != null)
                {
                    var stationName = GlobalCache.SettingListCache.SettingStationLists.Find(p => p.Id == ReportData.StationId).Name;
                    myPrinter.PrintText($"Station:{stationName}", PrinterCore.Printer.Models.FontSize.L, StringAlignment.Near);
                    myPrinter.NewRow();
                }
            }
            // The line is skipped for a null or empty operator string.
            if ((Operators != null) && (Operators.Any()))
            {
                myPrinter.PrintText(string.Format("Operator:{0}", Operators), PrinterCore.Printer.Models.FontSize.L, StringAlignment.Near);
                myPrinter.NewRow();
            }

            myPrinter.PrintLine(FontSize.S);

            myPrinter.NewRow();

            // Three pieces share one row before NewRow: the "Cash:" label near-aligned, "Ref#"
            // plus the record Id centred, and the dollar amount far-aligned.
            myPrinter.PrintTextNoWrap(string.Format("Cash:"), FontSize.L, StringAlignment.Near, 1, 0);
            myPrinter.PrintText($"Ref#{ReportData.Id}", PrinterCore.Printer.Models.FontSize.L, StringAlignment.Center, 0.95F);
            myPrinter.PrintText($"${ReportData.Amount}", PrinterCore.Printer.Models.FontSize.L, StringAlignment.Far, 0.95F);

            myPrinter.NewRow();
            myPrinter.PrintLine(FontSize.S);
            myPrinter.NewRow();

            // The timestamp is taken at print time in 24-hour MM/dd/yyyy HH:mm:ss form.
            myPrinter.PrintText($"{System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss")}", PrinterCore.Printer.Models.FontSize.L, StringAlignment.Far, 0.95F);
            myPrinter.NewRow();
            myPrinter.PrintTextNoWrap($"      ", FontSize.L, StringAlignment.Near, 1, 0);
            myPrinter.NewRow(50);
            myPrinter.Finish();
        }
    }
}
