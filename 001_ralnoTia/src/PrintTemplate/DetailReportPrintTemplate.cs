/*
 * Prints a payment detail report on a receipt printer. The constructor stores the printer
 * settings, the optional header parameters and the operator names, then prints right away through
 * InitialOrder. PrintReceipt first writes a title, the operators and any date and time parameters.
 * It then writes one section for each PaymentType.Types value, listing the matching payments in
 * six columns with a subtotal for that section. It ends with grand totals over the whole list and
 * calls Finish on a printer it got from PrinterFactory.
 */
using PrintCore;
using PrinterCore.Printer.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Linq;
using uServe.Utils;
using ralnoTia.Entity.Order;
using ralnoTia.Enum;
using ralnoTia.Extensions;
using ralnoTia.GlobalCache;
using ralnoTia.Models;

namespace ralnoTia.PrintTemplate
{
    public class DetailReportPrintTemplate : BaseTemplate
    {
        #region Print Entity


        /// <summary>
        /// Printer settings used to build the printer. PrintReceipt may write a default PaperSize
        /// back into this shared object.
        /// </summary>
        public readonly Entity.Setting.SettingPrinterLists printer;
        #endregion

        #region Print parameter
        /// <summary>
        /// Only the keys startDate, endDate, startTime and endTime are used, matched without regard
        /// to case, and other keys are ignored. A null dictionary prints no parameter lines.
        /// </summary>
        private readonly Dictionary<String, String> myParam;
        #endregion

        /// <summary>
        /// Names printed comma-joined on one header line. A null or empty list leaves that line
        /// out.
        /// </summary>
        private readonly List<string> Operators = null;


        /// <summary>
        /// Building the object prints the report, so callers make no further call.
        /// </summary>
        public DetailReportPrintTemplate(List<OrderPayments> paymentList, Entity.Setting.SettingPrinterLists _printer, Dictionary<String, String> _myParam = null, List<string> operators = null)
        {
            printer = _printer;
            Operators = operators;
            this.myParam = _myParam;
            InitialOrder(paymentList);
        }


        private void InitialOrder(List<OrderPayments> paymentList)
        {
            // Any exception from printing is caught and dropped, including a bad config value or a
            // date that fails to parse. The constructor never throws from here, and the caller
            // gets no sign of failure.
            try
            {
                PrintReceipt(paymentList);
            }
            catch
            {

            }
        }

        private void PrintReceipt(List<OrderPayments> paymentList)
        {
            // A PaperSize of zero or less becomes 80 before the cast to PaperWidth. The value is
            // stored in the settings object, so later users of it also see 80.
            if (printer.PaperSize <= 0) { printer.PaperSize = 80; }

            var _printer = PrintCore.PrinterFactory.GetPrinter(printer.PrinterName, printer.Model,
            (PrintCore.PaperWidth)printer.PaperSize, printer.PaperHeight);

            // ContentWarpFix is set only when the key exists, and a value that is not a float
            // throws. customFont below must exist and parse as a bool, or bool.Parse throws.
            if (ConfigurationManager.AppSettings["PrinterContentWarpFix"] != null)
                _printer.ContentWarpFix = float.Parse(ConfigurationManager.AppSettings["PrinterContentWarpFix"]);
            _printer.SetCustomFonts(bool.Parse(ConfigurationManager.AppSettings["customFont"]));

            // These parsed values are only printed and do not filter which payments appear.
            DateTime? startDate = null;
            DateTime? endDate = null;
            TimeSpan? startTime = null;
            TimeSpan? endTime = null;
            _printer.PrintText("Detail Report", FontSize.Three, StringAlignment.Center, 1, 0, FontStyle.Bold, null);
            _printer.NewRow(50);

            if (Operators != null && Operators.Any())
            {
                _printer.PrintText(string.Format("Operator:{0}", string.Join(", ", Operators.ToArray())), FontSize.One, StringAlignment.Near);
                _printer.NewRow();
            }

            // Keys are compared in lower case, so "StartDate" and "STARTDATE" both match
            // startDate.
            foreach (var a in myParam ?? new Dictionary<String, String>())
            {
                if (a.Key.ToLower() == "startDate".ToLower())
                {
                    // DateTime.Parse follows the current culture. Text it cannot read throws, and
                    // the catch in InitialOrder then abandons the whole report.
                    startDate = DateTime.Parse(a.Value);
                    _printer.PrintText(string.Format("Start Date:{0}", startDate), FontSize.One, StringAlignment.Near);
                    _printer.NewRow();
                }
                else if (a.Key.ToLower() == "endDate".ToLower())
                {
                    endDate = DateTime.Parse(a.Value);
                    _printer.PrintText(string.Format("End Date:{0}", endDate), FontSize.One, StringAlignment.Near);
                    _printer.NewRow();
                }
                else if (a.Key.ToLower() == "startTime".ToLower())
                {
                    startTime = TimeSpan.Parse(a.Value);
                    _printer.PrintText(string.Format("Start Time:{0}", startTime), FontSize.One, StringAlignment.Near);
                    _printer.NewRow();
                }
                else if (a.Key.ToLower() == "endTime".ToLower())
                {
                    endTime = TimeSpan.Parse(a.Value);
                    _printer.PrintText(string.Format("End Time:{0}", endTime), FontSize.One, StringAlignment.Near);
                }
            }

            _printer.PrintLine(FontSize.One);
            _printer.NewRow();

            // Each enum value gets a section, even with no matching payments, in which case it
            // prints only headers and $0 subtotals. Underscores in the name become spaces, so a
            // name like Credit_Card prints as "Credit Card".
            foreach (PaymentType.Types t in System.Enum.GetValues(typeof(PaymentType.Types)))
            {
                // Subtotals restart at zero for each payment type.
                decimal totalTips = 0;
                decimal total2 = 0;

                _printer.PrintText(System.Enum.GetName(typeof(PaymentType.Types), (PaymentType.Types)(t)).Replace("_", " "), FontSize.Two, StringAlignment.Near, 1, 0, FontStyle.Regular);
                _printer.NewRow();

                // The fifth argument positions each heading across the row. Row values below use
                // the same positions except Tips and Total, which use 0.70 and 0.82.
                _printer.PrintText("Time", FontSize.Zero, StringAlignment.Near, 1, 0, FontStyle.Regular);
                _printer.PrintText("Server", FontSize.Zero, StringAlignment.Near, 1, 0.25f, FontStyle.Regular);
                _printer.PrintText("Card", FontSize.Zero, StringAlignment.Near, 1, 0.42f, FontStyle.Regular);
                _printer.PrintText("Amt", FontSize.Zero, StringAlignment.Near, 1, 0.54f, FontStyle.Regular);
                _printer.PrintText("Tips", FontSize.Zero, StringAlignment.Near, 1, 0.72f, FontStyle.Regular);
                _printer.PrintText("Total", FontSize.Zero, StringAlignment.Near, 1, 0.85f, FontStyle.Regular);

                _printer.NewRow();

                // Looked up once per section. Only an option with this title and Status 1 adds
                // gratuity to the Tips column.
                var setting = GlobalCache.SettingListCache.SettingConfigOptions.Find(o => o.Title.ToLower() == "gratuityForIndividual".ToLower());
                foreach (var payment in paymentList)
                {
                    // A failure on one payment skips the rest of that row, which may be partly
                    // printed, and the loop goes on with the next payment.
                    try
                    {
                        // Payments are matched by comparing the integer PaymentMethod with the
                        // enum value. A method with no enum value appears in no section but still
                        // counts in the grand totals at the end.
                        if (payment.PaymentMethod != (int)t) continue;

                        string user = "";
                        // An operator missing from the cache leaves the Server column blank. Names
                        // longer than six characters are shortened with CutString(6).
                        if (OperatorCache.Operator.Find(o => o.Id == payment.OperatorId) != null)
                        {
                            user = OperatorCache.Operator.Find(o => o.Id == payment.OperatorId).Name;
                            if (user.Length > 6)
                            {
                                user = user.CutString(6);
                            }
                        }

                        // Example: with Tips 2 and Gratuity 3, the Tips column shows $5 when the
                        // setting is on and $2 when it is off.
                        var tips = 0M;
                        if (setting != null && setting.Status.GetValueOrDefault() == 1)
                        {
                            tips = payment.Tips + payment.Gratuity;
                        }
                        else {
                            tips = payment.Tips;
                        }

                        var cardNum = string.IsNullOrEmpty(payment.CardNum) ? "" :  payment.CardNum;
                        _printer.PrintText(string.Format("{0}", payment.CreatedAt.ToString("MM/dd HH:mm")), FontSize.Zero, StringAlignment.Near);
                        _printer.PrintText(string.Format("{0}", user), FontSize.Zero, StringAlignment.Near, 1, 0.25f, FontStyle.Regular);
                        _printer.PrintText(string.Format("{0}", cardNum), FontSize.Zero, StringAlignment.Near, 1, 0.42f, FontStyle.Regular);
                        _printer.PrintText(string.Format("${0}", payment.Paid), FontSize.Zero, StringAlignment.Near, 1, 0.54f, FontStyle.Regular);
                        _printer.PrintText(string.Format("${0}", tips), FontSize.Zero, StringAlignment.Near, 1, 0.70f, FontStyle.Regular);
                        // The Total column is Paid + Tips and leaves out gratuity. With Paid 20,
                        // Tips 2 and Gratuity 3 it shows $22, even when the Tips column shows $5.
                        _printer.PrintTextNoWrap(string.Format("${0}", payment.Tips + payment.Paid), FontSize.Zero, StringAlignment.Near, 1, 0.82f, FontStyle.Regular);
                        _printer.NewRow();

                        // totalTips adds up the Tips column as shown, and total2 adds up the Total
                        // column.
                        totalTips += tips;
                        total2 += (payment.Paid) + (payment.Tips);
                    }
                    catch
                    { }
                }

                _printer.NewRow();
                
                // The label is padded to 50 characters and printed without wrapping. The amount is
                // then printed right-aligned on the same row.
                _printer.PrintTextNoWrap(string.Format("Tips:").PadLeft(50), FontSize.Small, StringAlignment.Near);
                _printer.PrintText(string.Format("${0}", totalTips), FontSize.Small, StringAlignment.Far);

                _printer.NewRow();

                _printer.PrintTextNoWrap(string.Format("Total:").PadLeft(50), FontSize.Small, StringAlignment.Near);
                _printer.PrintText(string.Format("${0}", total2), FontSize.Small, StringAlignment.Far);
                _printer.NewRow();
                _printer.PrintLine(FontSize.One);
                _printer.NewRow();
            }
            _printer.PrintDoubleLine(FontSize.One);

            _printer.NewRow();

            // Grand totals cover every payment in the list and use Tips without gratuity. Example:
            // payments of (Paid 10, Tips 1) and (Paid 20, Tips 2) print Tips $3 and Total $33.
            var tip = paymentList.Sum(a => a.Tips);
            var total = paymentList.Sum(a => a.Paid);

            _printer.PrintTextNoWrap(string.Format("Tips:").PadLeft(50),FontSize.Small, StringAlignment.Near);
            _printer.PrintText(string.Format("${0}", tip), FontSize.Small, StringAlignment.Far);

            _printer.NewRow();

            _printer.PrintTextNoWrap(string.Format("Total:").PadLeft(50), FontSize.Small, StringAlignment.Near);
            _printer.PrintText(string.Format("${0}", total + tip), FontSize.Small, StringAlignment.Far);
            _printer.NewRow();

            // Finish ends the print job for this report.
            _printer.Finish();
        }
    }
}
