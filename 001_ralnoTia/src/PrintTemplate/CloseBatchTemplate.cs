/*
 * Prints a settlement batch report on a receipt printer: a header with terminal, date, operator
 * and transaction count, one row per payment in six columns, then a footer of totals and
 * service-charge figures. The constructor does all of the work, so creating an instance prints the
 * report at once. It reads printer settings from the passed object and from the app settings, and
 * reads names and the CDP option from the shared caches. Any failure is caught and logged, which
 * leaves the report unfinished.
 */
using PrinterCore.Printer.Models;
using System;
using System.Configuration;
using System.Drawing;
using System.Linq;
using ralnoTia.Entity.Setting;
using ralnoTia.Entity.Order;
using ralnoTia.Extensions;
using ralnoTia.GlobalCache;
using ralnoTia.Models;
using PrintCore;
using uServe.Utils;

namespace ralnoTia.PrintTemplate
{
    public class CloseBatchTemplate : BaseTemplate
    {
        /// <summary>
        /// Printer settings used for this print. The object itself can be changed: a missing paper
        /// size is written back onto it as 80.
        /// </summary>
        public readonly SettingPrinterLists printer;
        /// <summary>
        /// Printing starts inside the constructor, so the instance is of no use afterwards.
        /// </summary>
        public CloseBatchTemplate(PaymentBatchModel batch, SettingPrinterLists _printer)
        {
            printer = _printer;
            InitialOrder(batch);
        }

        /// <summary>
        /// Any exception thrown while printing is logged here, and the constructor still returns
        /// normally: it runs on the caller's background task, where nothing else would see it.
        /// </summary>
        private void InitialOrder(PaymentBatchModel batch)
        {
            try
            {
                PrintReceipt(batch);
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }

        private void PrintReceipt(PaymentBatchModel batch)
        {
            // A zero or negative paper size falls back to 80 before it is cast to PaperWidth
            // below.
            if (printer.PaperSize <= 0)
            {
                printer.PaperSize = 80;
            }

            var printerHelper = PrinterFactory.GetPrinter(printer.PrinterName, printer.Model, (PaperWidth)(int)printer.PaperSize, printer.PaperHeight);

            //自定义余白修正
            if (ConfigurationManager.AppSettings["PrinterContentWarpFix"] != null)
                printerHelper.ContentWarpFix = float.Parse(ConfigurationManager.AppSettings["PrinterContentWarpFix"]);

            //是否使能自定义字体
            printerHelper.SetCustomFonts(bool.Parse(ConfigurationManager.AppSettings["customFont"]));

            printerHelper.PrintText("Batch Report", FontSize.LG, StringAlignment.Center, leftIndex: 1, topIndex: 0, style: FontStyle.Bold);
            printerHelper.NewRow(50);

            #region Head

            // A TerminalId of zero or below skips the terminal line; a positive id not found in
            // the cache prints the line with an empty name.
            if (batch.Batch.TerminalId > 0)
            {
                printerHelper.PrintText($"Terminal:{SettingListCache.SettingTerminalLists.Find(t => t.Id == batch.Batch.TerminalId)?.Name}", FontSize.ALL, StringAlignment.Near, leftIndex: 1, topIndex: 0, style: FontStyle.Regular);
                printerHelper.NewRow();
            }
            printerHelper.PrintTextNoWrap($"Settlement Date:{batch.Batch.CreatedAt.ToString("MM/dd/yyyy hh:mm tt")}", FontSize.ALL, StringAlignment.Near, leftIndex: 1, topIndex: 0, style: FontStyle.Regular);
            printerHelper.NewRow();
            // The Operator line is left out when the batch operator id is not in the cache.
            if (OperatorCache.Operator.Find(o => o.Id == batch.Batch.OperatorId) != null)
            {
                printerHelper.PrintText($"Operator:{OperatorCache.Operator.Find(o => o.Id == batch.Batch.OperatorId).Name}", FontSize.ALL, StringAlignment.Near, leftIndex: 1, topIndex: 0, style: FontStyle.Regular);
                printerHelper.NewRow();
            }
            printerHelper.PrintText($"Transactions:{batch.PaymentList.Count()}", FontSize.ALL, StringAlignment.Near, leftIndex: 1, topIndex: 0, style: FontStyle.Regular);
            printerHelper.NewRow();

            printerHelper.PrintDoubleLine();

            printerHelper.NewRow();
            // The fractional offsets 0, 0.25, 0.40, 0.55, 0.68 and 0.85 place the six columns.
            // Payment rows reuse the same values, so a change to one set must be made to the other
            // to keep them aligned.
            printerHelper.PrintText($"Time", FontSize.SM, StringAlignment.Near, leftIndex: 1, topIndex: 0, style: FontStyle.Regular);
            printerHelper.PrintText($"Ref", FontSize.SM, StringAlignment.Near, leftIndex: 1, topIndex: 0.25f, style: FontStyle.Regular);
            printerHelper.PrintText($"Total", FontSize.SM, StringAlignment.Near, leftIndex: 1, topIndex: 0.40f, style: FontStyle.Regular);
            printerHelper.PrintText($"Type", FontSize.SM, StringAlignment.Near, leftIndex: 1, topIndex: 0.55f, style: FontStyle.Regular);
            printerHelper.PrintText($"4 Digits", FontSize.SM, StringAlignment.Near, leftIndex: 1, topIndex: 0.68f, style: FontStyle.Regular);
            printerHelper.PrintText($"OPR", FontSize.SM, StringAlignment.Near, leftIndex: 1, topIndex: 0.85f, style: FontStyle.Regular);
            printerHelper.NewRow();
            printerHelper.PrintDoubleLine();
            printerHelper.NewRow();
            #endregion
            foreach (var payment in batch.PaymentList)
            {
                string operatorName = "";
                // An operator missing from the cache leaves the OPR column blank. Longer names are
                // passed through CutString(8) so they fit the narrow last column.
                if (OperatorCache.Operator.Find(o => o.Id == payment.OperatorId) != null)
                {
                    operatorName = OperatorCache.Operator.Find(o => o.Id == payment.OperatorId).Name;
                    if (operatorName.Length > 8)
                    {
                        operatorName = operatorName.CutString(8);
                    }
                }
                // A null card number becomes an empty string so the interpolation below prints
                // nothing.
                var cardNo = string.IsNullOrEmpty(payment.CardNum) ? "" : payment.CardNum;

                printerHelper.PrintText($"{payment.CreatedAt.ToString("MM/dd hh:mm")}", FontSize.SM, StringAlignment.Near, leftIndex: 1, topIndex: 0, style: FontStyle.Regular);
                //Pay Id
                printerHelper.PrintText($"#{payment.RefNum}[{payment.Terminal}]", FontSize.SM, StringAlignment.Near, leftIndex: 1, topIndex: 0.25f, style: FontStyle.Regular);
                //Total
                printerHelper.PrintText($"${ payment.ApprovedAmount:f2}", FontSize.SM, StringAlignment.Near, leftIndex: 1, topIndex: 0.40f, style: FontStyle.Regular);
                //CardType
                printerHelper.PrintText(payment.CardType.CutString(4), FontSize.SM, StringAlignment.Near, leftIndex: 1, topIndex: 0.55f, style: FontStyle.Regular);
                //Card Number
                printerHelper.PrintText($"{cardNo}", FontSize.SM, StringAlignment.Near, leftIndex: 1, topIndex: 0.68f, style: FontStyle.Regular);
                printerHelper.PrintTextNoWrap(operatorName, FontSize.SM, StringAlignment.Near, leftIndex: 1, topIndex: 0.85f, style: FontStyle.Regular);

                printerHelper.NewRow();
            }

            printerHelper.PrintLine();
            printerHelper.NewRow();
            #region Footer
            // Footer sums run over every payment in the batch. The no-tips sales only count
            // payments with PaymentMethod 1.
            var tips = batch.PaymentList.Sum(payment => payment.Tips);
            var total = batch.PaymentList.Sum(payment => payment.ApprovedAmount);
            // Tips SVC is the tips sum times the batch CdpRate. For example, tips of 20.00 at a
            // rate of 0.035 give 0.70 after rounding away from zero.
            var cdp = batch.PaymentList.Sum(payment => payment.Tips) * batch.CdpRate;
            cdp = Math.Round(cdp, 2, MidpointRounding.AwayFromZero);
            var noTipsSales = batch.PaymentList.Where(p => p.PaymentMethod == 1).Sum(payment => payment.Paid);
            // The CDP option is found by a case-insensitive title match. If it is not cached,
            // setting is null, the access below throws, and the report stops before Finish.
            var setting = SettingListCache.SettingConfigOptions.Find(o => o.Title.ToLower() == "CDP".ToLower());
            //计算SVC
            decimal svc = 0;
            // Only the exact string "true" selects the computed surcharge. Any other value uses
            // the stored Cdp amounts.
            if (setting.Option == "true")
            {
                // Takes the surcharge share out of a surcharge-inclusive amount. For example,
                // sales of 110 with Value "10" give 110 - 110 / 1.1 = 10.
                svc = noTipsSales - (noTipsSales / (1 + decimal.Parse(setting.Value) / 100));
            }
            else
            {
                // Sums the per-payment Cdp already stored on the method 1 payments.
                svc = batch.PaymentList.Where(p => p.PaymentMethod == 1).Sum(payment => payment.Cdp);
            }
            svc = Math.Round(svc, 2, MidpointRounding.AwayFromZero);
            printerHelper.PrintText($"Tips:", FontSize.ALL, StringAlignment.Near, leftIndex: 1, topIndex: 0, style: FontStyle.Regular);
            printerHelper.PrintText($"${tips}", FontSize.ALL, StringAlignment.Far, leftIndex: 1, topIndex: 0, style: FontStyle.Regular);
            printerHelper.NewRow();

            printerHelper.PrintText($"Credit Card (No Tips Include):", FontSize.ALL, StringAlignment.Near, leftIndex: 1, topIndex: 0, style: FontStyle.Regular);
            // This line sums Paid over all payments, not only PaymentMethod 1.
            printerHelper.PrintText($"${batch.PaymentList.Sum(payment => payment.Paid)}", FontSize.ALL, StringAlignment.Far, leftIndex: 1, topIndex: 0, style: FontStyle.Regular);
            printerHelper.NewRow();

            printerHelper.PrintLine();
            printerHelper.NewRow();
            printerHelper.PrintText($"Total:", FontSize.ALL, StringAlignment.Near, leftIndex: 1, topIndex: 0, style: FontStyle.Regular);
            printerHelper.PrintText($"${total}", FontSize.ALL, StringAlignment.Far, leftIndex: 1, topIndex: 0, style: FontStyle.Regular);
            printerHelper.NewRow();

            printerHelper.PrintText($"SVC:", FontSize.ALL, StringAlignment.Near, leftIndex: 1, topIndex: 0, style: FontStyle.Regular);
            printerHelper.PrintText($"${svc}", FontSize.ALL, StringAlignment.Far, leftIndex: 1, topIndex: 0, style: FontStyle.Regular);
            printerHelper.NewRow();

            // The Tips SVC line appears only when the rounded tips surcharge is positive.
            if (cdp > 0)
            {
                printerHelper.PrintText($"Tips SVC:", FontSize.ALL, StringAlignment.Near, leftIndex: 1, topIndex: 0, style: FontStyle.Regular);
                printerHelper.PrintText($"${cdp}", FontSize.ALL, StringAlignment.Far, leftIndex: 1, topIndex: 0, style: FontStyle.Regular);
                printerHelper.NewRow();
            }

            // Subtracts the stored Cdp of all payments plus the tips surcharge, not the svc value
            // printed above. For example, a total of 130 with a Cdp sum of 10 and cdp of 0.70
            // gives 119.30.
            decimal totalNoSvc = Math.Round((total - (batch.PaymentList.Sum(payment => payment.Cdp) + cdp)), 2, MidpointRounding.AwayFromZero);

            printerHelper.PrintText($"Total (No SVC Include):", FontSize.ALL, StringAlignment.Near, leftIndex: 1, topIndex: 0, style: FontStyle.Regular);
            printerHelper.PrintText($"${totalNoSvc}", FontSize.ALL, StringAlignment.Far, leftIndex: 1, topIndex: 0, style: FontStyle.Regular);
            printerHelper.NewRow();

            // Reached only when every step above succeeded. Any earlier exception skips it.
            printerHelper.Finish();
            #endregion

        }
    }
}
