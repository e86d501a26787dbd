/*
 * Prints a tips report as soon as the template is constructed: the constructor copies the order
 * and payment lists out of the report data and runs PrintReceipt through InitialOrder, which
 * discards any exception. PrintReceipt lays out a header, one detail row per payment with its tip
 * (plus the order's gratuity when the individual-gratuity option is on), a per-payment-type tips
 * summary with an optional configured reduction, and grand totals for tips and sales. Each pass
 * counts an order's gratuity once by tracking the order ids it has already used.
 */
using PrintCore;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Enum;
using ralnoTia.Extensions;
using ralnoTia.GlobalCache;
using ralnoTia.Models;
using ralnoTia.Models.Report;

namespace ralnoTia.PrintTemplate
{
    public class TipsPrintTemplate : BaseTemplate
    {
        public readonly Entity.Setting.SettingPrinterLists printer;
        private readonly List<OrderPayments> paymentList = null;
        private readonly List<OrderLists> orderList = null;
        private readonly string Operators = null;

        /// <summary>
        /// reportData must be non-null; its OrderList and OrderPayment lists are kept by reference
        /// and read while printing, which finishes before the constructor returns.
        /// </summary>
        public TipsPrintTemplate(ReportSummaryDataModel reportData, Entity.Setting.SettingPrinterLists _printer, string operators = null)
        {
            this.printer = _printer;
            this.Operators = operators;
            this.orderList = reportData.OrderList;
            this.paymentList = reportData.OrderPayment;
            this.InitialOrder();
        }

        /// <summary>
        /// Any exception from PrintReceipt, including a failed parse of the printer settings, is
        /// swallowed, so the caller gets no sign that printing stopped.
        /// </summary>
        private void InitialOrder()
        {
            try
            {
                PrintReceipt();
            }
            catch
            {

            }
        }

        private void PrintReceipt()
        {
            // A non-positive paper size falls back to 80 and is written back onto the passed
            // printer settings object before being cast to PaperWidth.
            if (printer.PaperSize <= 0) printer.PaperSize = 80;
            var _print = PrinterFactory.GetPrinter(
                printer.PrinterName,
                printer.Model,
                (PaperWidth)(int)printer.PaperSize,
                printer.PaperHeight
                );

            // PrinterContentWarpFix is optional but must parse as a float when present; customFont
            // on the next line is required, since bool.Parse throws on a missing or non-boolean
            // value and that ends the whole print silently.
            if (ConfigurationManager.AppSettings["PrinterContentWarpFix"] != null)
                _print.ContentWarpFix = float.Parse(ConfigurationManager.AppSettings["PrinterContentWarpFix"]);

            _print.SetCustomFonts(bool.Parse(ConfigurationManager.AppSettings["customFont"]));

            _print.PrintText("Tips Report", PrinterCore.Printer.Models.FontSize.Title, StringAlignment.Center, 1, 0, System.Drawing.FontStyle.Bold);
            _print.NewRow(50);

            //print operator
            if (this.Operators != null)
            {
                _print.PrintText(string.Format("Operator:{0}", Operators), PrinterCore.Printer.Models.FontSize.Small, StringAlignment.Near, 1, 0);
                _print.NewRow();
            }

            // The date is the local time of printing, not of any payment.
            _print.PrintText(string.Format("Date:{0}", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss")), PrinterCore.Printer.Models.FontSize.Small, StringAlignment.Near, 1, 0);
            _print.NewRow();

            _print.PrintDoubleLine();
            _print.NewRow();

            // Column headers; each trailing offset is reused by the detail rows so values sit
            // under their heading, except Tips, whose values start at 0.82.
            _print.PrintText("Time", PrinterCore.Printer.Models.FontSize.Micro, StringAlignment.Near, 1, 0, System.Drawing.FontStyle.Regular);
            _print.PrintText("Server", PrinterCore.Printer.Models.FontSize.Micro, StringAlignment.Near, 1, 0.25f, System.Drawing.FontStyle.Regular);
            _print.PrintText("Ticket", PrinterCore.Printer.Models.FontSize.Micro, StringAlignment.Near, 1, 0.4f, System.Drawing.FontStyle.Regular);
            _print.PrintText("Type", PrinterCore.Printer.Models.FontSize.Micro, StringAlignment.Near, 1, 0.52f, System.Drawing.FontStyle.Regular);
            _print.PrintText("Amount", PrinterCore.Printer.Models.FontSize.Micro, StringAlignment.Near, 1, 0.65f, System.Drawing.FontStyle.Regular);
            _print.PrintText("Tips", PrinterCore.Printer.Models.FontSize.Micro, StringAlignment.Near, 1, 0.85f, System.Drawing.FontStyle.Regular);
            _print.NewRow();

            _print.PrintDoubleLine();
            _print.NewRow();

            // Gratuity joins the tips only when the gratuityForIndividual option is found (title
            // compared case-insensitively) and its status is Option_ON; without it, tips print
            // alone.
            var SettingConfigOptions = SettingListCache.SettingConfigOptions.Find(o => o.Title.ToLower() == "gratuityForIndividual".ToLower());
            try
            {
                // Order ids whose gratuity is already printed; only an order's first payment
                // carries it, so gratuity 5 split over payments tipping 2 and 3 prints 7 then 3
                // with the option on.
                var orders = new List<ulong>();
                foreach (var payment in paymentList)
                {
                    try
                    {
                        decimal gratuity = 0;
                        var _order = orderList.Find(p => p.Id == payment.OrderId);
                        if (_order != null && !orders.Contains(_order.Id))
                        {
                            gratuity = _order.Gratuity;
                            orders.Add(_order.Id);
                        }

                        string operatorName = "";
                        // The Server column stays empty when the payment's operator is not in the
                        // operator cache; names longer than 8 characters go through CutString(8)
                        // to fit the column.
                        if (GlobalCache.OperatorCache.Operator.Find(o => o.Id == payment.OperatorId) != null)
                        {
                            operatorName = GlobalCache.OperatorCache.Operator.Find(o => o.Id == payment.OperatorId).Name;
                            if (operatorName.Length > 8)
                            {
                                operatorName = operatorName.CutString(8);
                            }
                        }

                        decimal _tips = 0;
                        _tips = payment.Tips;
                        if (SettingConfigOptions != null && SettingConfigOptions.Status == (int)ConfigStatus.Option_ON)
                        {
                            _tips += gratuity;
                        }

                        _print.PrintText(payment.CreatedAt.ToString("MM/dd HH:mm"), PrinterCore.Printer.Models.FontSize.Micro, StringAlignment.Near, 1, 0);
                        _print.PrintText(operatorName, PrinterCore.Printer.Models.FontSize.Micro, StringAlignment.Near, 1, 0.25f);

                        // The ticket number comes from a database query per payment rather than
                        // from orderList; any failure in this lookup lands in the per-row catch.
                        var order = MySqlORM.DB.Select<OrderLists>().Where(o => o.Id == payment.OrderId).ToOne();
                        _print.PrintText(order.TicketNum.ToString(), PrinterCore.Printer.Models.FontSize.Micro, StringAlignment.Near, 1, 0.4f);

                        // The Type column shows the PaymentType.Types name up to its first
                        // underscore, so a name such as A_B prints A.
                        _print.PrintText(string.Format("{0:G}", ((PaymentType.Types)payment.PaymentMethod).ToString().Split('_')[0]), PrinterCore.Printer.Models.FontSize.Micro, StringAlignment.Near, 1, 0.52f);

                        _print.PrintText(string.Format("${0}", payment.Paid), PrinterCore.Printer.Models.FontSize.Micro, StringAlignment.Near, 1, 0.65f);

                        _print.PrintTextNoWrap(string.Format("${0}", _tips), PrinterCore.Printer.Models.FontSize.Micro, StringAlignment.Near, 1, 0.82f);

                        _print.NewRow();
                    }
                    catch (Exception ex)
                    {
                        // A failing payment row is only written to debug output and the loop moves
                        // on to the next payment.
                        Debug.WriteLine(ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers failures of the loop itself, such as a null paymentList, after which
                // printing continues with the summary.
                Debug.WriteLine(ex.Message);
            }

            _print.PrintLine();
            _print.NewRow();

            //tips
            List<ulong> orders1 = new List<ulong>();
            // Walks every PaymentType.Types value as an int; orders1 is shared across all types,
            // so an order paid by two methods has its gratuity counted only under the type
            // enumerated first.
            foreach (int myCode in System.Enum.GetValues(typeof(PaymentType.Types)))
            {
                String kv = System.Enum.GetName(typeof(PaymentType.Types), myCode);

                decimal _tips = 0;
                decimal gratuity = 0;
                // Sums this type's tips across its payments and collects gratuity once for each
                // order no earlier type has claimed.
                var _payments = paymentList.Where(t => t.PaymentMethod == myCode).ToList();
                foreach (var tip in _payments)
                {
                    _tips += tip.Tips;
                    var _order = orderList.Find(p => p.Id == tip.OrderId);
                    if (_order != null && !orders1.Contains(_order.Id))
                    {
                        gratuity += _order.Gratuity;
                        orders1.Add(_order.Id);
                    }
                }

                if (SettingConfigOptions != null && SettingConfigOptions.Status == (int)ConfigStatus.Option_ON)
                    _tips += gratuity;

                // Types whose total is not positive print nothing; labels are the enum name with
                // underscores turned into spaces, padded left to 50 characters.
                if (_tips > 0)
                {
                    _print.PrintTextNoWrap(string.Format("{0} Tips:", kv.Replace('_', ' ')).PadLeft(50), PrinterCore.Printer.Models.FontSize.Tiny, StringAlignment.Near, 1, 0);
                    _print.PrintText("$" + _tips.ToString("F2"), PrinterCore.Printer.Models.FontSize.Tiny, StringAlignment.Far, 1, 0);
                    _print.NewRow();
                }

                // When tipsReduce is set, an Adjust line shows the total minus itself times the
                // number HelperFunctions.GetNum returns for the setting; if that were 0.1, 50.00
                // would print as 45.00. The reduced value is printed only and feeds no later
                // total.
                if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["tipsReduce"]))
                {
                    if (_tips > 0)
                    {
                        _tips = _tips - (_tips * HelperFunctions.GetNum(ConfigurationManager.AppSettings["tipsReduce"], '%'));

                        _print.PrintTextNoWrap(string.Format("{0} Tips Adjust:", kv.Replace('_', ' ')).PadLeft(50), PrinterCore.Printer.Models.FontSize.Tiny, StringAlignment.Near, 1, 0);
                        _print.PrintText("$" + _tips.ToString("F2"), PrinterCore.Printer.Models.FontSize.Tiny, StringAlignment.Far, 1, 0);
                        _print.NewRow();
                    }
                }
            }

            _print.PrintLine();
            _print.NewRow();

            // With payments paid 100 and 50 tipping 5 and 3 on one order with gratuity 10, the
            // option on gives Tips Total 18 and Sales Total 140 + 18 = 158; off gives 8 and 148,
            // since gratuity is always subtracted from sales.
            decimal _total = 0, _gratuity = 0;
            // Gratuity is summed over the orders that have at least one payment in paymentList.
            _gratuity = orderList.Where(a => paymentList.Exists(p => p.OrderId == a.Id)).Sum(a => a.Gratuity);

            _total = paymentList.Sum(a => a.Tips);
            if (SettingConfigOptions != null && SettingConfigOptions.Status == (int)ConfigStatus.Option_ON)
            {
                _total += _gratuity;
            }

            decimal _sales = 0;
            _sales = paymentList.Sum(a => a.Paid);
            _sales -= _gratuity;

            _print.PrintTextNoWrap(string.Format("Tips Total:").PadLeft(50), PrinterCore.Printer.Models.FontSize.Tiny, StringAlignment.Near, 1, 0);
            // Both totals use the default decimal format rather than F2, so they print with
            // whatever scale the summed values carry.
            _print.PrintText("$" + _total.ToString(), PrinterCore.Printer.Models.FontSize.Tiny, StringAlignment.Far, 1, 0);
            _print.NewRow();

            _print.PrintTextNoWrap(string.Format("Sales Total:").PadLeft(50), PrinterCore.Printer.Models.FontSize.Tiny, StringAlignment.Near, 1, 0);
            _print.PrintText("$" + (_sales + _total).ToString(), PrinterCore.Printer.Models.FontSize.Tiny, StringAlignment.Far, 1, 0);
            _print.NewRow();

            // Finish is the final call, made once every row is laid out.
            _print.Finish();
        }
    }
}
