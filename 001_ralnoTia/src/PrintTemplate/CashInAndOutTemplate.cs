/*
 * Prints a payout receipt for one cash history record as soon as the object is constructed. The
 * constructor stores its inputs and then calls PrintReceipt, so creating an instance is the print
 * action. The receipt has a bold title, an optional operator line, and a rule. Then come Pay To,
 * Amount and Note rows, another rule, the print timestamp and a trailing feed, all finished with
 * Finish.
 */
using PrintCore;
using PrinterCore.Printer.Models;
using System;
using System.Drawing;
using System.Linq;
using ralnoTia.Entity.Setting;

namespace ralnoTia.PrintTemplate
{
    public class CashInAndOutTemplate : BaseTemplate
    {
        public readonly SettingPrinterLists printer;
        private readonly SettingCashHistory ReportData;
        private readonly string Operators = null;
        /// <summary>
        /// Printing runs inside the constructor. Any exception from configuration parsing or the
        /// printer escapes from `new`, because nothing here catches it.
        /// </summary>
        public CashInAndOutTemplate(SettingCashHistory reportData, SettingPrinterLists _printer, string operators = null)
        {
            printer = _printer;
            ReportData = reportData;
            Operators = operators;
            PrintReceipt();
        }
        private void PrintReceipt()
        {
            // A non-positive paper size becomes 80 and is written back into the shared settings
            // object, so later users of that object also see 80.
            if (printer.PaperSize <= 0)
            {
                printer.PaperSize = 80;
            }

            IPrinter myPrinter = PrinterFactory.GetPrinter(printer.PrinterName, printer.Model, printer.PaperSize, printer.PaperHeight);
            // The warp fix is optional but must parse as a float when present. "customFont" is
            // required: bool.Parse throws when it is missing or not "true"/"false".
            if (System.Configuration.ConfigurationManager.AppSettings["PrinterContentWarpFix"] != null)
                myPrinter.ContentWarpFix = float.Parse(System.Configuration.ConfigurationManager.AppSettings["PrinterContentWarpFix"]);
            myPrinter.SetCustomFonts(bool.Parse(System.Configuration.ConfigurationManager.AppSettings["customFont"]));
            myPrinter.NewRow();
            myPrinter.NewRow(20);

            myPrinter.PrintText("Payout", PrinterCore.Printer.Models.FontSize.XL, StringAlignment.Center, 1, 0, System.Drawing.FontStyle.Bold);
            myPrinter.NewRow(50);

            // Any() on a string checks for at least one character, so an empty operator string
            // prints no line.
            if ((Operators != null) && (Operators.Any()))
            {
                myPrinter.PrintText(string.Format("Operator:{0}", Operators), PrinterCore.Printer.Models.FontSize.L, StringAlignment.Near, 1, 0);
                myPrinter.NewRow();
            }
            myPrinter.PrintLine(FontSize.S);
            myPrinter.NewRow();

            // The label and its value share one row. The label is printed near-aligned with no row
            // break, then the value far-aligned, and only then NewRow.
            myPrinter.PrintTextNoWrap(string.Format("Pay To:"), FontSize.L, StringAlignment.Near, 1, 0);
            myPrinter.PrintText($"{ReportData.PayTo}", PrinterCore.Printer.Models.FontSize.L, StringAlignment.Far, 0.8F, 0);
            myPrinter.NewRow();

            myPrinter.PrintTextNoWrap(string.Format("Amount:"), FontSize.L, StringAlignment.Near, 1, 0);
            myPrinter.PrintText($"${ReportData.Amount}", PrinterCore.Printer.Models.FontSize.L, StringAlignment.Far, 0.8F, 0);
            myPrinter.NewRow();

            myPrinter.PrintTextNoWrap(string.Format("Note:"), FontSize.L, StringAlignment.Near, 1, 0);
            myPrinter.PrintText($"{ReportData.Notes}", PrinterCore.Printer.Models.FontSize.L, StringAlignment.Far, 0.8F, 0);
            myPrinter.NewRow();

            myPrinter.PrintLine(FontSize.S);
            myPrinter.NewRow();

            // Shows the time of printing, not the record's time, in 24-hour MM/dd/yyyy HH:mm:ss
            // form.
            myPrinter.PrintText($"{System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss")}", PrinterCore.Printer.Models.FontSize.L, StringAlignment.Far, 0.8F, 0);
            myPrinter.NewRow();
            // A blank no-wrap text plus a 50-unit row feed pad the paper end before Finish
            // releases the job.
            myPrinter.PrintTextNoWrap($"      ", FontSize.L, StringAlignment.Near, 1, 0);
            myPrinter.NewRow(50);
            myPrinter.Finish();
        }
    }
}
