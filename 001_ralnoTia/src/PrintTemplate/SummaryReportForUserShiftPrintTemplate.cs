/*
 * Prints a summary report for a user shift from the order payments in the report data. It shows an
 * optional operator line, then total sales, the cash, credit and EBT portions and the tax. Next
 * comes one line per payment with its reference number, approved amount and time, followed by a
 * signature line and the print time. As in the other templates, the printing runs inside the
 * constructor.
 */
using PrintCore;
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using uServeRetail.Models.Report;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;

namespace ralnoTia.PrintTemplate
{
    public class SummaryReportForUserShiftPrintTemplate : BaseTemplate
    {
        /// <summary>
        /// When the paper size is unset, PrintReceipt writes a default of 76 into this object.
        /// </summary>
        public readonly SettingPrinterLists printer;
        private readonly List<SettingCashHistory> orderList;
        /// <summary>
        /// Every amount on the report is summed from this list. It must not be null, or the Sum
        /// calls throw and the constructor fails.
        /// </summary>
        private readonly List<OrderPayments> paymentList;
        /// <summary>
        /// Printed as given. Null or empty means the operator line is left out.
        /// </summary>
        private readonly string Operators = null;
        /// <summary>
        /// The fields are set first because PrintReceipt, called last, reads all of them.
        /// </summary>
        public SummaryReportForUserShiftPrintTemplate(ReportShiftModel reportData, SettingPrinterLists _printer,string operators = null)
        {
            printer = _printer;
            orderList = reportData.CashHistory;
            paymentList = reportData.OrderPayments;
            Operators = operators;
            PrintReceipt();
        }

        private void PrintReceipt()
        {
            if (printer.PaperSize <= 0)
            {
                // This template's default width is 76, while the receipt templates use 80.
                printer.PaperSize = 76;
            }
            IPrinter printDocument = PrinterFactory.GetPrinter(printer.PrinterName, printer.Model, (PaperWidth)printer.PaperSize, printer.PaperHeight);
            if (ConfigurationManager.AppSettings["PrinterContentWarpFix"] != null)
                printDocument.ContentWarpFix = float.Parse(ConfigurationManager.AppSettings["PrinterContentWarpFix"]);
            printDocument.SetCustomFonts(bool.Parse(ConfigurationManager.AppSettings["customFont"]));
            printDocument.NewRow();
            printDocument.NewRow(20);
            printDocument.PrintText("Summary Report", PrinterCore.Printer.Models.FontSize.FontLarge, StringAlignment.Center, 1, 0, FontStyle.Bold);
            printDocument.NewRow(50);
            // Any() on a string is LINQ over its characters, so it is true for any non-empty
            // string.
            if (Operators != null && Operators.Any())
            {
                printDocument.PrintText(string.Format("Operator:{0}", Operators), PrinterCore.Printer.Models.FontSize.FontUSmall, StringAlignment.Near, 1);
                printDocument.NewRow();
            }                       
            printDocument.PrintLine();
            printDocument.NewRow();
            // Total sales is the sum of Paid over all payments, whatever the method.
            decimal sales = paymentList.Sum(p => p.Paid);
            printDocument.PrintTextNoWrap(string.Format("Total sales:"), PrinterCore.Printer.Models.FontSize.FontSmall, StringAlignment.Near, 1);
            printDocument.PrintText(string.Format("${0}", sales), PrinterCore.Printer.Models.FontSize.FontSmall, StringAlignment.Far, 1);
            printDocument.NewRow();
            // Cash, credit and EBT are filtered sums of Paid. A payment with any other method
            // counts in total sales only. Example: cash 20, credit 30 and a gift payment of 10
            // show total 60, cash 20, credit 30 and EBT 0.
            decimal cash = paymentList.FindAll(p => p.PaymentMethod == (int)PaymentMethod.CASH).Sum(p => p.Paid);
            printDocument.PrintTextNoWrap(string.Format("Cash:"), PrinterCore.Printer.Models.FontSize.FontSmall, StringAlignment.Near, 1);
            printDocument.PrintText(string.Format("${0}", cash), PrinterCore.Printer.Models.FontSize.FontSmall, StringAlignment.Far, 1);
            printDocument.NewRow();
            decimal card = paymentList.FindAll(p => p.PaymentMethod == (int)PaymentMethod.CREDIT).Sum(p => p.Paid);
            printDocument.PrintTextNoWrap(string.Format("Credit:"), PrinterCore.Printer.Models.FontSize.FontSmall, StringAlignment.Near, 1);
            printDocument.PrintText(string.Format("${0}", card), PrinterCore.Printer.Models.FontSize.FontSmall, StringAlignment.Far, 1);
            printDocument.NewRow();
            decimal ebt = paymentList.FindAll(p => p.PaymentMethod == (int)PaymentMethod.EBT).Sum(p => p.Paid);
            printDocument.PrintTextNoWrap(string.Format("EBT:"), PrinterCore.Printer.Models.FontSize.FontSmall, StringAlignment.Near, 1);
            printDocument.PrintText(string.Format("${0}", ebt), PrinterCore.Printer.Models.FontSize.FontSmall, StringAlignment.Far, 1);
            printDocument.NewRow();
            // Tax is summed from the payments, not from orders.
            decimal tax = paymentList.Sum(p => p.Tax);
            printDocument.PrintTextNoWrap(string.Format("Tax:"), PrinterCore.Printer.Models.FontSize.FontSmall, StringAlignment.Near, 1);
            printDocument.PrintText(string.Format("${0}", tax), PrinterCore.Printer.Models.FontSize.FontSmall, StringAlignment.Far, 1);
            printDocument.NewRow();
            printDocument.PrintLine();
            printDocument.NewRow();
            // Each payment row shows ApprovedAmount rather than Paid, so these lines may not add
            // up to the total sales above.
            foreach (OrderPayments item in paymentList)
            {
                printDocument.PrintTextNoWrap(string.Format("#{0}", item.RefNum), PrinterCore.Printer.Models.FontSize.FontSmall, StringAlignment.Near, 1);
                printDocument.PrintText(string.Format("${0} {1}", item.ApprovedAmount, item.CreatedAt.ToString("HH:mm:ss")), PrinterCore.Printer.Models.FontSize.FontSmall, StringAlignment.Far, 1);
                printDocument.NewRow();
            }
            printDocument.PrintLine();
            printDocument.NewRow(50);
            printDocument.PrintTextNoWrap(string.Format("{0}", "Sign:_____________________", StringAlignment.Far, 1));
            printDocument.NewRow();
            // The print time comes from the local clock, not from the report data.
            printDocument.PrintText(string.Format("{0}", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss")), PrinterCore.Printer.Models.FontSize.FontSmall, StringAlignment.Far, 1);
            printDocument.NewRow();
            // A blank line in a medium font and a 50-unit row add trailing space before the page
            // is finished.
            printDocument.PrintTextNoWrap(string.Format("      "), PrinterCore.Printer.Models.FontSize.FontMedium, StringAlignment.Near, 1);
            printDocument.NewRow(50);
            printDocument.Finish();
        }

    }
}
