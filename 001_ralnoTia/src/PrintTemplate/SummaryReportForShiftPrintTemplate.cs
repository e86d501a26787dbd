/*
 * Builds and prints a shift summary receipt as soon as the template is constructed. The
 * constructor copies cash-history entries, order payments, the operator text and the manual cash
 * amount from the report model, then calls PrintReceipt. PrintReceipt sums payments by payment
 * method and cash-history entries by type, and writes each total as a label plus right-aligned
 * amount. It also derives an expected cash figure, then adds a signature line and the print time.
 */
using PrintCore;
using PrinterCore;
using PrinterCore.Printer;
using PrinterCore.Printer.Models;
using System;
using System.Configuration;
using System.Drawing;
using System.Linq;
using System.Collections.Generic;
using ralnoTia.Entity.Setting;
using ralnoTia.Entity.Order;
using uServeRetail.Models.Report;
namespace ralnoTia.PrintTemplate
{
    public class SummaryReportForShiftPrintTemplate : BaseTemplate
    {
        public readonly SettingPrinterLists printer;
        /// <summary>
        /// Cash-history entries, not orders; grouped by Type into start amount (1), payout (3) and
        /// safe drop (4).
        /// </summary>
        private readonly List<SettingCashHistory> orderList;
        private readonly List<OrderPayments> paymentList;
        private readonly string Operators = null;
        private decimal ManualCash = 0m; // 添加手动现金金额字段

        public SummaryReportForShiftPrintTemplate(ReportShiftModel reportData, SettingPrinterLists _printer, string operators = null)
        {
            printer = _printer;
            orderList = reportData.CashHistory;
            paymentList = reportData.OrderPayments;
            Operators = operators;
            ManualCash = reportData.ManualCash; // 初始化手动现金金额
            // Printing happens inside the constructor, so every field must already be assigned
            // above this call.
            PrintReceipt();
        }

        private void PrintReceipt()
        {
            // A non-positive paper size is replaced with 76 on the caller's settings object
            // itself, so the change stays after printing.
            if (printer.PaperSize <= 0)
            {
                printer.PaperSize = 76;
            }
            var p = PrintCore.PrinterFactory.GetPrinter(printer.PrinterName, printer.Model, (PaperWidth)(int)printer.PaperSize, printer.PaperHeight);
            if (ConfigurationManager.AppSettings["PrinterContentWarpFix"] != null) p.ContentWarpFix = float.Parse(ConfigurationManager.AppSettings["PrinterContentWarpFix"]);
            // The customFont setting must exist and parse as a boolean, or bool.Parse throws and
            // nothing prints.
            p.SetCustomFonts(bool.Parse(ConfigurationManager.AppSettings["customFont"]));
            p.NewRow();
            p.NewRow(20);
            p.PrintText("Summary Report", FontSize.font20, StringAlignment.Center, 1, 0, FontStyle.Bold);
            p.NewRow(50);
            if (this.Operators != null && this.Operators.Any())
            {
                p.PrintText($"Operator:{this.Operators}", FontSize.font10);
                p.NewRow();
            }
            p.PrintLine(FontSize.font10);
            p.NewRow();
            // The start-amount row is printed only when at least one Type 1 entry exists; the same
            // list is reused for the expected-cash total.
            var c = orderList.FindAll(p => p.Type == 1);
            if(c.Any()){
                p.PrintTextNoWrap($"Start Amount In Cash:");
                p.PrintText($"${orderList.FindAll(p => p.Type == 1).Sum(a => a.Amount)}", FontSize.font13, StringAlignment.Far);
                p.NewRow();
            }
            // Sums every payment whatever its method, so the Cash, Credit and EBT rows below need
            // not add up to this total when other methods occur.
            var totalsales = paymentList.Sum(p => p.Paid);
            p.PrintTextNoWrap($"Total sales:");
            p.PrintText($"${totalsales}", FontSize.font13, StringAlignment.Far);
            p.NewRow();
            var cashSales = paymentList.FindAll(p => p.PaymentMethod == 2).Sum(p => p.Paid);
            p.PrintTextNoWrap($"Cash:");
            p.PrintText($"${cashSales}", FontSize.font13, StringAlignment.Far);
            p.NewRow();

            var creditsales = paymentList.FindAll(p => p.PaymentMethod == 1).Sum(p => p.Paid);
            p.PrintTextNoWrap($"Credit:");
            p.PrintText($"${creditsales}", FontSize.font13, StringAlignment.Far);
            p.NewRow();

            var ebtSales = paymentList.FindAll(p => p.PaymentMethod == 8).Sum(p => p.Paid);
            p.PrintTextNoWrap($"EBT:");
            p.PrintText($"${ebtSales}", FontSize.font13, StringAlignment.Far);
            p.NewRow();

            var cashPayout = orderList.FindAll(p => p.Type == 3).Sum(p => p.Amount);
            p.PrintTextNoWrap($"Cash Payout:");
            p.PrintText($"${cashPayout}", FontSize.font13, StringAlignment.Far);
            p.NewRow();
            var cashSafe = orderList.FindAll(p => p.Type == 4).Sum(p => p.Amount);
            p.PrintTextNoWrap($"Cash Safe Drop:");
            p.PrintText($"${cashSafe}", FontSize.font13, StringAlignment.Far);
            p.NewRow();

            var TotalTax = paymentList.Sum(p => p.Tax);
            p.PrintTextNoWrap($"Tax:");
            p.PrintText($"${TotalTax}", FontSize.font13, StringAlignment.Far);
            p.NewRow();
            // 现金预期 = 付现方式金额 + 上班入柜现金 - 支出 - 存柜
            var cashExpected = paymentList.FindAll(p => p.PaymentMethod == 2).Sum(p => p.Paid);
            cashExpected += c.Sum(c => c.Amount);
            cashExpected -= cashPayout;
            cashExpected -= cashSafe;
            p.PrintTextNoWrap($"Cash Expected:");
            p.PrintText($"${cashExpected}", FontSize.font13, StringAlignment.Far);
            p.NewRow();
            
            // 只有当手动现金金额大于0时才显示接收现金信息
            if (ManualCash > 0)
            {
                p.PrintTextNoWrap($"Cash Received:");
                p.PrintText($"${ManualCash}", FontSize.font13, StringAlignment.Far);
                p.NewRow();
            }
            
            p.PrintLine(FontSize.font10);
            p.NewRow(50);
            p.PrintTextNoWrap("Sign:_____________________", FontSize.font10);
            p.NewRow();
            // Uses the local machine clock at print time, not any time from the report data.
            p.PrintText($"{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss")}", FontSize.font13, StringAlignment.Far);
            p.NewRow();
            // Prints a whitespace-only row, which with the feed after it adds blank space at the
            // end of the receipt.
            p.PrintTextNoWrap($"      ", FontSize.font14, StringAlignment.Near);

            p.NewRow(50);
            p.Finish();
        }
    }
}
