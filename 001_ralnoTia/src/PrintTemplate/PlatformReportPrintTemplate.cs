/*
 * Prints a platform report in which every entry of the report dictionary produces a heading, a row
 * of column labels and a row of amounts. After all entries it prints grand totals for tax, tips,
 * discount, other and total. All printing runs from the constructor, so the fields must be set
 * before InitialOrder starts. A failure in setup or in the date parameters stops the whole print
 * with no error reported. A failure while parsing one entry's amounts only skips that entry and
 * keeps it out of the totals. The gratuityForIndividual setting decides whether gratuity is shown
 * in the Tips column.
 */
using PrintCore;
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.GlobalCache;
using ralnoTia.Models;

namespace ralnoTia.PrintTemplate
{
    public class PlatformReportPrintTemplate : BaseTemplate
    {
        /// <summary>
        /// PrintReceipt writes a default of 80 into PaperSize when the size is unset, so the
        /// caller's settings object keeps that value after printing.
        /// </summary>
        public readonly SettingPrinterLists printer;
        /// <summary>
        /// Optional report filters. Only the keys startDate, endDate, startTime and endTime are
        /// printed, matched without regard to case; other keys are ignored.
        /// </summary>
        private readonly Dictionary<string, string> myParam;

        /// <summary>
        /// Constructing the object prints the report straight away. No separate print call is
        /// needed.
        /// </summary>
        public PlatformReportPrintTemplate(Dictionary<string, object> _report,
            SettingPrinterLists _printer,
            Dictionary<string, string> _myParam = null, List<string> operators = null
            )
        {
            printer = _printer;
            myParam = _myParam;
            InitialOrder(_report);
        }

        /// <summary>
        /// Swallows every exception from PrintReceipt so the constructor never throws. Examples are
        /// a missing customFont setting, an unparsable date or an entry value that is not a
        /// Dictionary&lt;string, decimal&gt;. In those cases the page is partly drawn or not
        /// printed at all, and nothing reports it.
        /// </summary>
        private void InitialOrder(Dictionary<string, object> _report)
        {
            try
            {
                PrintReceipt(_report);
            }
            catch
            {


            }
        }


        private void PrintReceipt(Dictionary<string, object> _report)
        {
            // Find returns null when no option has this title. The null is handled below as the
            // "off" case.
            var newIfForVariableOfTips = SettingListCache.SettingConfigOptions.Find(o => o.Title.ToLower() == "gratuityForIndividual".ToLower());
            // A zero or negative paper size falls back to 80 before it is cast to PaperWidth.
            if (printer.PaperSize <= 0)
            {
                printer.PaperSize = 80;
            }
            decimal tax = 0;
            decimal tips = 0;
            decimal disSum = 0;
            decimal otherSum = 0;
            decimal totalSum = 0;
            DateTime? startDate = null;
            DateTime? endDate = null;
            TimeSpan? startTime = null;
            TimeSpan? endTime = null;
            IPrinter printDocument = PrinterFactory.GetPrinter(printer.PrinterName, printer.Model, (PaperWidth)printer.PaperSize, printer.PaperHeight);
            // The optional wrap correction is parsed with the current culture. A malformed value
            // throws, and the report is abandoned.
            if (ConfigurationManager.AppSettings["PrinterContentWarpFix"] != null)
                printDocument.ContentWarpFix = float.Parse(ConfigurationManager.AppSettings["PrinterContentWarpFix"]);
            // customFont must be present and hold "true" or "false". Otherwise bool.Parse throws
            // and nothing is printed.
            printDocument.SetCustomFonts(bool.Parse(ConfigurationManager.AppSettings["customFont"]));
            printDocument.PrintTextNoWrap("Platform Report", PrinterCore.Printer.Models.FontSize.FontChinese, StringAlignment.Center, 1, 0, FontStyle.Bold);
            printDocument.NewRow(50);
            printDocument.PrintTextNoWrap(string.Format("Date:{0}", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss")), PrinterCore.Printer.Models.FontSize.FontUSmall, StringAlignment.Near, 1);
            printDocument.NewRow();
            printDocument.PrintLine();
            printDocument.NewRow();
            if (myParam != null)
            {
                // Filters print in the dictionary's enumeration order. The parsed values are only
                // displayed and never filter the report data. A value that fails to parse aborts
                // the whole report.
                foreach (KeyValuePair<string, string> kvp in myParam)
                {
                    if (kvp.Key.ToLower() == "startDate".ToLower())
                    {
                        startDate = DateTime.Parse(kvp.Value);
                        printDocument.PrintTextNoWrap(string.Format("Start Date:{0}", startDate), PrinterCore.Printer.Models.FontSize.FontUSmall, StringAlignment.Near, 1);
                        printDocument.NewRow();
                    }
                    else if (kvp.Key.ToLower() == "endDate".ToLower())
                    {
                        endDate = DateTime.Parse(kvp.Value);
                        printDocument.PrintTextNoWrap(string.Format("End Date:{0}", endDate), PrinterCore.Printer.Models.FontSize.FontUSmall, StringAlignment.Near, 1);
                        printDocument.NewRow();

                    }
                    else if (kvp.Key.ToLower() == "startTime".ToLower())
                    {
                        startTime = TimeSpan.Parse(kvp.Value);
                        printDocument.PrintTextNoWrap(string.Format("Start Time:{0}", startTime), PrinterCore.Printer.Models.FontSize.FontUSmall, StringAlignment.Near, 1);
                        printDocument.NewRow();
                    }
                    else if (kvp.Key.ToLower() == "endTime".ToLower())
                    {
                        endTime = TimeSpan.Parse(kvp.Value);
                        printDocument.PrintTextNoWrap(string.Format("End Time:{0}", endTime), PrinterCore.Printer.Models.FontSize.FontUSmall, StringAlignment.Near, 1);
                    }
                    else
                    {

                    }
                }

            }
            printDocument.PrintLine();
            printDocument.NewRow();
            // Each key is printed as a section heading, followed by one labelled row of amounts.
            foreach (var dic in _report)
            {
                printDocument.PrintText(dic.Key, PrinterCore.Printer.Models.FontSize.SmallSize, StringAlignment.Near, 1);
                printDocument.NewRow(30);
                printDocument.PrintTextNoWrap("Subtotal", PrinterCore.Printer.Models.FontSize.Size11, StringAlignment.Near, 1);
                // The header offsets 0.18, 0.34, 0.52, 0.65 and 0.78 must match the value row
                // below so the columns line up.
                printDocument.PrintTextNoWrap("Tax", PrinterCore.Printer.Models.FontSize.Size11, StringAlignment.Near, 1, 0.18f);
                printDocument.PrintTextNoWrap("Discount", PrinterCore.Printer.Models.FontSize.Size11, StringAlignment.Near, 1, 0.34f);
                printDocument.PrintTextNoWrap("Other", PrinterCore.Printer.Models.FontSize.Size11, StringAlignment.Near, 1, 0.52f);
                printDocument.PrintTextNoWrap("Tips", PrinterCore.Printer.Models.FontSize.Size11, StringAlignment.Near, 1, 0.65f);
                printDocument.PrintTextNoWrap("Total", PrinterCore.Printer.Models.FontSize.Size11, StringAlignment.Near, 1, 0.78f);
                printDocument.NewRow();
                // This cast sits outside the inner try. A value of any other type escapes to
                // InitialOrder and ends the report after this entry's headers.
                Dictionary<string, decimal> dicVal = (Dictionary<string, decimal>)dic.Value;
                try
                {
                    decimal tip = 0;
                    decimal total = 0;
                    // Each amount is read by key. A missing key throws KeyNotFoundException, which
                    // is caught below, so the entry keeps its headers but prints no amounts and
                    // adds nothing to the totals.
                    decimal orgTip = decimal.Parse(dicVal["gratuity"].ToString());
                    decimal sub = decimal.Parse(dicVal["subTotal"].ToString());
                    decimal tx = decimal.Parse(dicVal["taxTotal"].ToString());
                    // Discount combines order-level and item-level discounts. "Other" combines
                    // service fees and delivery fees.
                    decimal disc = decimal.Parse(dicVal["orderDiscountTotal"].ToString()) + decimal.Parse(dicVal["itemDiscountTotal"].ToString());
                    decimal sur = decimal.Parse(dicVal["serviceFeeTotal"].ToString());
                    decimal del = decimal.Parse(dicVal["deliveryFeeTotal"].ToString());
                    decimal oth = sur + del;

                    // Only the Tips column depends on this setting; the total is the same either
                    // way. Example: sub 100, tax 8, other 5, gratuity 10, paymentTips 2, discount
                    // 3. With the setting on, tip is 12 and total is 122. With it off, tip is 2
                    // and total is still 100+8+5+2+10-3 = 122.
                    if (newIfForVariableOfTips != null && newIfForVariableOfTips.Status == 1)
                    {
                        tip = orgTip + decimal.Parse(dicVal["paymentTips"].ToString());
                        total = sub + tx + oth + tip - disc;
                    }
                    else
                    {
                        tip = decimal.Parse(dicVal["paymentTips"].ToString());
                        total = sub + tx + oth + tip + orgTip - disc;
                    }

                    printDocument.PrintTextNoWrap(string.Concat("$", sub.ToString()), PrinterCore.Printer.Models.FontSize.Size11, StringAlignment.Near, 1);
                    printDocument.PrintTextNoWrap(string.Concat("$", tx.ToString()), PrinterCore.Printer.Models.FontSize.Size11, StringAlignment.Near, 1, 0.18f);
                    // The discount is stored as a positive sum and shown with a leading minus
                    // sign.
                    printDocument.PrintTextNoWrap(string.Concat("-$", disc.ToString()), PrinterCore.Printer.Models.FontSize.Size11, StringAlignment.Near, 1, 0.34f);
                    printDocument.PrintTextNoWrap(string.Concat("$", oth.ToString()), PrinterCore.Printer.Models.FontSize.Size11, StringAlignment.Near, 1, 0.52f);
                    printDocument.PrintTextNoWrap(string.Concat("$", tip.ToString()), PrinterCore.Printer.Models.FontSize.Size11, StringAlignment.Near, 1, 0.65f);
                    printDocument.PrintTextNoWrap(string.Concat("$", total.ToString()), PrinterCore.Printer.Models.FontSize.Size11, StringAlignment.Near, 1, 0.78f);
                    printDocument.NewRow();
                    printDocument.PrintLine();
                    printDocument.NewRow();
                    // The grand totals are updated only after every read and print for the entry
                    // has succeeded.
                    tax += tx;
                    tips += tip;
                    disSum += disc;
                    otherSum += oth;
                    totalSum += total;
                }
                catch (Exception ex)
                {
                    // Only the message goes to debug output; the loop moves on to the next entry.
                    Debug.WriteLine(ex.Message);
                }
            }

            // The grand totals have the label on the left and the amount right-aligned on the same
            // row. No subtotal line is printed.
            printDocument.PrintTextNoWrap($"Tax", PrinterCore.Printer.Models.FontSize.FontNormal, StringAlignment.Near, 1);
            printDocument.PrintText(string.Concat("$", tax.ToString()), PrinterCore.Printer.Models.FontSize.FontNormal, StringAlignment.Far, 1);
            printDocument.NewRow();
            printDocument.PrintTextNoWrap($"Tips", PrinterCore.Printer.Models.FontSize.FontNormal, StringAlignment.Near, 1);
            printDocument.PrintText(string.Concat("$", tips.ToString()), PrinterCore.Printer.Models.FontSize.FontNormal, StringAlignment.Far, 1);
            printDocument.NewRow();
            printDocument.PrintTextNoWrap($"Discount", PrinterCore.Printer.Models.FontSize.FontNormal, StringAlignment.Near, 1);
            printDocument.PrintText(string.Concat("-$", disSum.ToString()), PrinterCore.Printer.Models.FontSize.FontNormal, StringAlignment.Far, 1);
            printDocument.NewRow();
            printDocument.PrintTextNoWrap($"Other", PrinterCore.Printer.Models.FontSize.FontNormal, StringAlignment.Near, 1);
            printDocument.PrintText(string.Concat("$", otherSum.ToString()), PrinterCore.Printer.Models.FontSize.FontNormal, StringAlignment.Far, 1);
            printDocument.NewRow();
            printDocument.PrintTextNoWrap($"Total", PrinterCore.Printer.Models.FontSize.FontNormal, StringAlignment.Near, 1);
            printDocument.PrintText(string.Concat("$", totalSum.ToString()), PrinterCore.Printer.Models.FontSize.FontNormal, StringAlignment.Far, 1);
            printDocument.NewRow();
            printDocument.Finish();
        }
    }
}
