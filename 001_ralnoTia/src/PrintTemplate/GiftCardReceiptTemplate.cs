/*
 * Prints a gift card receipt from one gift card history record as soon as the object is
 * constructed. InitialOrder looks up the print template for the printer's FormatId into
 * styleFormats, then PrintReceipt builds the printer. It prints the card number, payment id,
 * current time, amount, an optional card price and the balance before Finish ends the job. Any
 * exception in either step is caught and discarded, so nothing prints and the caller is not told.
 */
using PrinterCore.Printer.Models;
using System;
using System.Configuration;
using System.Drawing;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Setting;
using ralnoTia.GlobalCache;

namespace ralnoTia.PrintTemplate
{
    public class GiftCardReceiptTemplate : BaseTemplate
    {
        public readonly SettingPrinterLists printer;
        public GiftCardReceiptTemplate(GiftCardHistories receipt, SettingPrinterLists _printer)
        {
            printer = _printer;
            InitialOrder(receipt);
        }

        private void InitialOrder(GiftCardHistories receipt)
        {
            try
            {
                styleFormats = SettingListCache.SettingPrinterTemplates.Find(t => t.Id == printer.FormatId);

                PrintReceipt(receipt);
            }
            catch
            {
            }
        }

        private void PrintReceipt(GiftCardHistories receipt)
        {
            // A zero or negative paper size is set to 80 on the settings object before the printer
            // is built.
            if (printer.PaperSize <= 0)
            {
                printer.PaperSize = 80;
            }
            var printerObj = PrintCore.PrinterFactory.GetPrinter(printer.PrinterName, printer.Model, (PrintCore.PaperWidth)printer.PaperSize, printer.PaperHeight);
            if (ConfigurationManager.AppSettings["PrinterContentWarpFix"] != null)
                printerObj.ContentWarpFix = float.Parse(ConfigurationManager.AppSettings["PrinterContentWarpFix"]);

            // customFont must be present and parse as a bool; otherwise the exception ends the
            // receipt unprinted.
            printerObj.SetCustomFonts(bool.Parse(ConfigurationManager.AppSettings["customFont"]));
            printerObj.PrintText($"Gift Card", FontSize._20, StringAlignment.Center, 1f, 0, FontStyle.Bold);
            printerObj.NewRow(50);
            printerObj.PrintText($"Card Number:{receipt.Card}", FontSize._10, StringAlignment.Near, 1, 0, FontStyle.Regular);
            printerObj.NewRow();
            printerObj.PrintText($"Payment ID:{receipt.PaymentId}", FontSize._10, StringAlignment.Near, 1, 0, FontStyle.Regular);
            printerObj.NewRow();
            // The date printed is the moment of printing, not a time taken from the record.
            printerObj.PrintText($"Date:{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss")}", FontSize._10, StringAlignment.Near, 1, 0, FontStyle.Regular);
            printerObj.NewRow();
            printerObj.PrintDoubleLine();
            printerObj.NewRow();

            printerObj.PrintText($"Amount:{receipt.Amount}", FontSize._10, StringAlignment.Near, 1, 0, FontStyle.Regular);
            printerObj.NewRow();
            // Card Price appears only when positive; a zero or negative price leaves the line out.
            if (receipt.Price > 0)
            {
                printerObj.PrintText($"Card Price:{receipt.Price}", FontSize._10, StringAlignment.Near, 1, 0, FontStyle.Regular);
                printerObj.NewRow();
            }

            printerObj.PrintText($"Balance:{receipt.Balance}", FontSize._10, StringAlignment.Near, 1, 0, FontStyle.Regular);
            printerObj.NewRow();

            printerObj.Finish();
        }
    }
}
