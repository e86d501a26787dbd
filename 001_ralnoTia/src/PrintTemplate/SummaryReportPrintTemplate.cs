/*
 * Prints an end-of-period summary report on a receipt printer from data that a
 * ReportSummaryDataModel already holds. The constructor copies that data into read-only fields and
 * then calls PrintReceipt, so creating the object is itself the print and there is no separate
 * print call. PrintReceipt reads feature switches from the global setting cache and sums paid
 * orders (Status 1) and payments whose Status is not -1. It then writes sections from top to
 * bottom: header and filters, a sales summary whose layout depends on two for-Individual switches,
 * refunds, the taxable split, payment types, cash on hand, order types, menu types, station and
 * virtual payments, product types, departments and gift cards. Optional pipe-separated filters in
 * the request decide which order types and which blocks appear, and active order types and virtual
 * credits are read straight from the database.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Linq;
using PrintCore;
using PrinterCore.Printer.Models;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.GlobalCache;
using ralnoTia.Models.Report;

namespace ralnoTia.PrintTemplate
{
    /// <summary>
    /// Each instance lives for one print: all inputs are captured in the constructor and used up by
    /// a single PrintReceipt pass, and the collections are only read after that.
    /// </summary>
    public class SummaryReportPrintTemplate : BaseTemplate
    {
        /// <summary>
        /// Target printer settings; PrintReceipt reads the name, model, paper size and height from
        /// it, and sets PaperSize to 80 when it is zero or negative.
        /// </summary>
        public readonly SettingPrinterLists printer;
        /// <summary>
        /// Request options; may be null, in which case every myParam?. test below sees empty
        /// filters and dates, so no filter applies and no date or time line prints.
        /// </summary>
        private readonly ReportSummaryModel myParam;
        /// <summary>
        /// The lists below are taken from reportData as given and only summed here; this template
        /// applies no date filtering of its own, since the parsed dates are only echoed in the
        /// header.
        /// </summary>
        private readonly List<GiftCardHistories> giftCardList;
        private readonly List<OrderLists> orderList;
        private readonly List<OrderPayments> orderPaymentList;
        /// <summary>
        /// Payments that carry a Station id, read only by the Payment By Station block.
        /// </summary>
        private readonly List<OrderPayments> stationPaymentList;
        /// <summary>
        /// Read only by the Gift Card block, where only entries whose Type is 2 count toward the
        /// per-payment-type rows.
        /// </summary>
        private readonly List<OrderPayments> giftCardPaymentList;
        private readonly List<OrderItems> orderItems;
        /// <summary>
        /// Cash history entries; in Cash On Hand, Type 1 entries are added to Total Cash Collected
        /// and Type 3 entries are subtracted.
        /// </summary>
        private readonly List<SettingCashHistory> cashPayoutList;
        /// <summary>
        /// Operator names printed comma-joined on one header line; null or an empty list leaves
        /// that line out.
        /// </summary>
        private readonly List<string> Operators = null;
        private readonly int VoidOrderCount = 0;
        /// <summary>
        /// Printed as-is on the Void Order line, which only the layout with both gratuity and
        /// delivery fee per individual shows.
        /// </summary>
        private readonly decimal VoidOrderAmount = 0;
        /// <summary>
        /// Users listed, in list order, in the per-user menu type block; each gets its own heading.
        /// </summary>
        private readonly List<Entity.User.UserList> userList;
        /// <summary>
        /// When non-null its Name prints as a Station line in the header; null means no station
        /// line.
        /// </summary>
        private readonly SettingStationLists Station = null;
        /// <summary>
        /// Items grouped by menu type; each key's Title heads a block and its list is summed per
        /// menu category in both Menu Type sections.
        /// </summary>
        private readonly Dictionary<SettingMenuType, List<OrderItems>> menuTypes;
        /// <summary>
        /// Precomputed refund total, printed unchanged in the Refund section and not added into any
        /// other figure.
        /// </summary>
        private readonly decimal Refund = 0;
        /// <summary>
        /// Two-level map: each outer key is printed as a heading and each inner pair is a label and
        /// an amount; every inner amount adds into Tip Out Total.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, decimal>> Department;
        /// <summary>
        /// Copies every list and total from reportData, which must not be null, before printing;
        /// all the assignments have to come before the PrintReceipt call because it reads these
        /// fields. _myParam and operators are optional and may be null.
        /// </summary>
        public SummaryReportPrintTemplate(ReportSummaryDataModel reportData, SettingPrinterLists _printer, ReportSummaryModel _myParam = null, List<string> operators = null)
        {
            printer = _printer;
            myParam = _myParam;
            giftCardList = reportData.GiftCardHistory;
            orderList = reportData.OrderList;
            orderPaymentList = reportData.OrderPayment;
            orderItems = reportData.OrderItem;
            giftCardPaymentList = reportData.GiftCardPayment;
            cashPayoutList = reportData.CashPayout;
            Operators = operators;
            VoidOrderCount = reportData.VoidOrderCount;
            stationPaymentList = reportData.StationPayment;
            Station = reportData.Station;
            menuTypes = reportData.MenuTypes;
            userList = reportData.UserList;
            VoidOrderAmount = reportData.VoidOrderAmount;
            Refund = reportData.Refund;
            Department = reportData.Department;
            // Printing happens inside the constructor, so any exception from the printer, the
            // configuration, parsing or the database comes out of the constructor call.
            PrintReceipt();
        }

        /// <summary>
        /// Computes every total and lays out the report in one pass; sections appear on paper in
        /// code order. Some locals set early (normalPayments, cashTotalCDP, salesAmount) are read
        /// by later sections, so the code that fills them has to stay above the code that uses
        /// them.
        /// </summary>
        private void PrintReceipt()
        {
            // A paper size of zero or less counts as unset and becomes 80 before the printer is
            // created, since the size is cast to PaperWidth below.
            if (printer.PaperSize <= 0)
            {
                printer.PaperSize = 80;
            }
            var unpaidCount = 0;
            var unpaidAmount = 0m;
            decimal subtotal = 0;
            decimal discount = 0;
            decimal serviceFee = 0;
            decimal deliveryFee = 0;
            decimal orderDiscount = 0;
            decimal itemDiscount = 0;
            decimal netSales = 0;
            decimal taxTotal = 0;
            decimal totalTips = 0;
            decimal totalGratuity = 0;
            decimal totalCdp = 0;
            decimal grandTotal = 0;
            decimal taxAmount = 0;
            decimal goTogoSales = 0;
            decimal taxableSales = 0;
            decimal untaxableSales = 0;
            decimal cardTotal = 0;
            decimal salesAmount = 0;
            DateTime? startDate = null;
            DateTime? endDate = null;
            TimeSpan? startTime = null;
            TimeSpan? endTime = null;
            List<uint> typeFilter = null;
            List<string> blockFilter = null;
            var isShowCashOnHand = false;
            var isShowDeliveryFee = false;
            var isShowGratuity = false;
            // typeFilter is a pipe-separated list of order type Ids, e.g. "1|4" becomes [1, 4];
            // uint.Parse throws on any empty or non-numeric token, so "1||4" or a trailing pipe
            // stops the whole print. A null list means every order type is shown.
            if (!string.IsNullOrEmpty(myParam?.typeFilter))
            {
                typeFilter = myParam.typeFilter.Split('|').Select(n => uint.Parse(n)).ToList();
            }
            // blockFilter names the optional blocks to print, e.g. "cash_on_hand|department";
            // while it stays null every optional block prints, and once set only the named ones
            // do. The Select returns each string unchanged, so names are compared exactly as
            // given, case included.
            if (!string.IsNullOrEmpty(myParam?.blockFilter))
            {
                blockFilter = myParam.blockFilter.Split('|').Select(n => n.ToString()).ToList();
            }
            // Each switch is turned on only when a setting with that exact Title exists and has
            // Status 1; when the setting is missing, ?. yields null, which is not equal to 1, so
            // the switch stays off.
            if (GlobalCache.SettingListCache.SettingConfigOptions.Find(s => s.Title == "isCashOnHand")?.Status == 1)
            {
                isShowCashOnHand = true;
            }
            // deliveryfeeforindividual and gratuityforindividual together choose which one of the
            // four summary layouts below runs.
            if (GlobalCache.SettingListCache.SettingConfigOptions.Find(s => s.Title == "deliveryfeeforindividual")?.Status == 1)
            {
                isShowDeliveryFee = true;
            }
            if (GlobalCache.SettingListCache.SettingConfigOptions.Find(s => s.Title == "gratuityforindividual")?.Status == 1)
            {
                isShowGratuity = true;
            }
            // normalPayments gathers every payment whose Status is not -1 from all orders in
            // orderList, whatever the order's own status; it feeds the tips CDP sum, the Payment
            // Type table, the Order Type totals and the Virtual Payment block.
            var normalPayments = new List<OrderPayments>();
            foreach (var n in orderList)
            {
                // An order counts as unpaid when its Status is not 1 but is zero or higher;
                // negative statuses are left out. For example, orders with status 0 and 2 and
                // totals 20 and 15 give unpaidCount 2 and unpaidAmount 35, while a -1 order adds
                // nothing.
                if (n.Status != 1 && n.Status >= 0)
                {
                    unpaidCount++;
                    unpaidAmount += n.Total;
                }

                // Orders without payments are skipped only for payment collection; the unpaid test
                // above has already run for them.
                if (n.Payments == null || !n.Payments.Any())
                {
                    continue;
                }

                foreach (var p in n.Payments)
                {
                    if (p.Status == -1)
                    {
                        continue;
                    }

                    normalPayments.Add(p);
                }
            }
            // cdpRate is the Value of the setting whose Title is CDP in any letter case; the Find
            // result is used directly, so that setting has to exist. An empty Value skips the tips
            // surcharge and leaves totalCdp at 0.
            var cdpRate = GlobalCache.SettingListCache.SettingConfigOptions.Find(o => o.Title.ToLower() == "CDP".ToLower()).Value;
            if (!string.IsNullOrEmpty(cdpRate))
            {
                // totalCdp applies the CDP percentage to the tips on cash payments: cash tips of
                // 12.50 at a rate of 3 give 12.50 × 0.03 = 0.375, rounded away from zero to 0.38.
                // decimal.Parse throws if Value is non-empty but not a number.
                totalCdp = normalPayments.Where(t => t.PaymentMethod == (int)Enum.PaymentType.Types.Cash).Sum(t => t.Tips * (decimal.Parse(cdpRate) / 100));
                totalCdp = Math.Round(totalCdp, 2, MidpointRounding.AwayFromZero);
            }

            // The printer is created only after the work above, so a bad filter or setting fails
            // before any output starts; PaperSize goes through int to the PaperWidth enum.
            IPrinter devPrint = PrintCore.PrinterFactory.GetPrinter(printer.PrinterName, printer.Model, (PrintCore.PaperWidth)(int)printer.PaperSize, printer.PaperHeight);
            // PrinterContentWarpFix is optional, but customFont is required: Boolean.Parse throws
            // when the key is missing (null) or holds anything other than true or false.
            if (ConfigurationManager.AppSettings["PrinterContentWarpFix"] != null) devPrint.ContentWarpFix = float.Parse(ConfigurationManager.AppSettings["PrinterContentWarpFix"]);
            devPrint.SetCustomFonts(Boolean.Parse(ConfigurationManager.AppSettings["customFont"]));
            // Print store information
            devPrint.PrintText(StoreCache.name, FontSize.Bold18);
            devPrint.NewRow();
            devPrint.PrintText(StoreCache.address, FontSize.Bold18);
            devPrint.NewRow();
            devPrint.PrintText(StoreCache.option, FontSize.Bold18);
            devPrint.NewRow();
            devPrint.PrintText(StoreCache.telphone, FontSize.Bold18);
            devPrint.NewRow();
            //Print Title
            devPrint.NewRow();
            devPrint.PrintText("Summary Report", FontSize.Bold24);
            devPrint.NewRow(50);
            // The for-Individual line lists Gratuity, Delivery Fee or both joined by a slash, e.g.
            // "Gratuity/Delivery Fee for Individual", and is left out when neither switch is on.
            var infoTitle = new List<string>();
            if (isShowGratuity)
            {
                infoTitle.Add("Gratuity");
            }
            if (isShowDeliveryFee)
            {
                infoTitle.Add("Delivery Fee");
            }
            if (infoTitle != null && infoTitle.Any())
            {
                devPrint.PrintText(string.Format("{0} for Individual", string.Join("/", infoTitle.ToArray())), FontSize.Regular, alignment: StringAlignment.Near);
                devPrint.NewRow();
            }

            if (Operators != null && Operators.Any())
            {
                devPrint.PrintText(string.Format("Operator:{0}", string.Join(", ", Operators.ToArray())), FontSize.Regular, alignment: StringAlignment.Near);
                devPrint.NewRow();
            }

            if (Station != null)
            {
                devPrint.PrintText(string.Format("Station:{0}", Station.Name), FontSize.Regular, alignment: StringAlignment.Near);
                devPrint.NewRow();
            }
            // Dates and times are parsed with DateTime.Parse and TimeSpan.Parse under the current
            // culture, so a value that does not parse throws and stops the print; the parsed
            // values are only echoed in the header in their default string form and filter no data
            // here.
            if (!string.IsNullOrEmpty(myParam?.startDate))
            {
                startDate = DateTime.Parse(myParam.startDate);
                devPrint.PrintText(string.Format("Start Date:{0}", startDate), FontSize.Regular, alignment: StringAlignment.Near);
                devPrint.NewRow();
            }
            if (!string.IsNullOrEmpty(myParam?.endDate))
            {
                endDate = DateTime.Parse(myParam.endDate);
                devPrint.PrintText(string.Format("End Date:{0}", endDate), FontSize.Regular, alignment: StringAlignment.Near);
                devPrint.NewRow();
            }
            if (!string.IsNullOrEmpty(myParam?.startTime))
            {
                startTime = TimeSpan.Parse(myParam.startTime);
                devPrint.PrintText(string.Format("Start Time:{0}", startTime), FontSize.Regular, alignment: StringAlignment.Near);
                devPrint.NewRow();
            }
            if (!string.IsNullOrEmpty(myParam?.endTime))
            {
                endTime = TimeSpan.Parse(myParam.endTime);
                devPrint.PrintText(string.Format("End Time:{0}", endTime), FontSize.Regular, alignment: StringAlignment.Near);
                devPrint.NewRow();
            }
            devPrint.PrintLine(FontSize.Bold18);
            devPrint.NewRow();
            //Summary

            serviceFee = orderList.Where(o => o.Status == 1).Sum(t => t.ServiceFee);
            // Every summary figure sums only orders with Status 1, so unpaid and voided orders
            // show up only in the Unpaid line.
            deliveryFee = orderList.Where(o => o.Status == 1).Sum(t => t.DeliveryFee);
            orderDiscount = orderList.Where(o => o.Status == 1).Sum(t => t.OrderDiscount);
            itemDiscount = orderList.Where(o => o.Status == 1).Sum(t => t.ItemDiscount);
            discount = orderDiscount + itemDiscount;
            // subtotal adds ItemDiscount back onto each order's Subtotal, and netSales later
            // subtracts both discounts. With Subtotal 90, ItemDiscount 10 and OrderDiscount 5,
            // subtotal is 100, discount 15 and netSales 85.
            subtotal = orderList.Where(o => o.Status == 1).Sum(t => t.Subtotal + t.ItemDiscount);
            // Reading t.Items throws if a paid order has a null Items list. The message then goes
            // to the console and the report keeps printing with whichever of taxAmount,
            // taxableSales and untaxableSales were assigned before the throw; the rest stay 0.
            try
            {
                taxAmount = orderList.Where(o => o.Status == 1).Sum(t => t.Tax);
                // An item counts as taxable when its Tax is above 0 and as non-taxable when it is
                // exactly 0; an item with negative Tax falls in neither total.
                taxableSales = orderList.Where(o => o.Status == 1).Sum(t => t.Items.Where(o => o.Tax > 0).Sum(i => i.Total));
                untaxableSales = orderList.Where(o => o.Status == 1).Sum(t => t.Items.Where(o => o.Tax == 0).Sum(i => i.Total));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            // Same CDP setting as above; its Option chooses how the cash CDP figure is derived.
            var cdp = GlobalCache.SettingListCache.SettingConfigOptions.Find(o => o.Title.ToLower() == "CDP".ToLower());
            decimal cashTotalCDP;
            // With Option exactly "true" (lowercase), the CDP share is backed out of the paid cash
            // total: cash paid 104 at rate 4 gives 104 − 104 / 1.04 = 4.00, rounded away from zero
            // to two places.
            if (cdp.Option == "true")
            {
                var cashTotal = orderPaymentList.Where(o => o.PaymentMethod == (int)Enum.PaymentType.Types.Cash).Where(o => o.Status == 1).Sum(t => t.Paid);
                cashTotalCDP = cashTotal - (cashTotal / (1 + decimal.Parse(cdp.Value) / 100));
                cashTotalCDP = Math.Round(cashTotalCDP, 2, MidpointRounding.AwayFromZero);

                // In the same mode the Cdp values stored on paid non-cash payments are summed into
                // cardTotal and added onto subtotal, so they also raise netSales; cardTotal is the
                // amount printed as Cash Discount in the layout where both switches are on.
                var otherTotal = orderPaymentList.Where(o => o.PaymentMethod != (int)Enum.PaymentType.Types.Cash).Where(o => o.Status == 1).Sum(t => t.Cdp);
                cardTotal += otherTotal;
                subtotal += cardTotal;
            }
            else
            {
                // Otherwise the cash CDP figure is the sum of the Cdp stored on paid cash
                // payments, and cardTotal stays 0.
                cashTotalCDP = orderPaymentList.Where(o => o.Status == 1).Where(p => p.PaymentMethod == (int)Enum.PaymentType.Types.Cash).Sum(t => t.Cdp);
            }
            // Tips and gratuity come from the paid orders, not from the payments, so they can
            // differ from the tip columns printed later from normalPayments.
            totalTips = orderList.Where(o => o.Status == 1).Sum(t => t.Tips);
            totalGratuity = orderList.Where(o => o.Status == 1).Sum(t => t.Gratuity);
            // Exactly one of the four blocks below runs, one per combination of the two switches.
            // Items reported per individual move out of Other Sales into Tips Total: both on gives
            // Other Sales = service fee and Tips = tips + gratuity + delivery fee; gratuity only
            // gives Other Sales = service + delivery fee; delivery only gives Other Sales =
            // service + gratuity; neither puts all three fees in Other Sales.
            if (isShowGratuity && isShowDeliveryFee)
            {
                netSales = subtotal - discount;
                devPrint.PrintTextNoWrap(string.Format("Net Sales"), FontSize.Regular, alignment: StringAlignment.Near);
                devPrint.PrintText("$" + netSales.ToString(), FontSize.Regular, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.NewRow(3);
                // Each detail line is a Near label from PrintTextNoWrap followed by a Far amount
                // on the same row and then NewRow; the rest of the report uses the same pairing.
                devPrint.PrintTextNoWrap(string.Format("Subtotal:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText("$" + subtotal.ToString(), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintTextNoWrap(string.Format("Discount:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText("$" + discount.ToString(), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintTextNoWrap(string.Format("--Item Discount:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText("$" + itemDiscount.ToString(), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintTextNoWrap(string.Format("--Order Discount:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText("$" + orderDiscount.ToString(), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintTextNoWrap(string.Format("--Cash Discount:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                // The Cash Discount line shows cardTotal, which is non-zero only when the CDP
                // Option is "true".
                devPrint.PrintText("$" + cardTotal.ToString(), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintTextNoWrap(string.Format("Void Order:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText("$" + VoidOrderAmount.ToString(), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();

                devPrint.PrintLine(FontSize.Bold18);
                devPrint.NewRow();
                // Other Sales here is the service fee alone, because both gratuity and delivery
                // fee are reported under Tips Total in this layout.
                goTogoSales = serviceFee;
                devPrint.PrintTextNoWrap(string.Format("Other Sales"), FontSize.Bold18, alignment: StringAlignment.Near);
                devPrint.PrintText("$" + goTogoSales.ToString(), FontSize.Bold18, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.NewRow(3);
                devPrint.PrintTextNoWrap(string.Format("Service Fee:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText("$" + serviceFee.ToString(), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintLine(FontSize.Bold18);
                devPrint.NewRow();
                // Tax Total and the Tax Sales line below both print the same taxAmount.
                taxTotal = taxAmount;
                devPrint.PrintTextNoWrap(string.Format("Tax Total"), FontSize.Bold18, alignment: StringAlignment.Near);
                devPrint.PrintText("$" + taxTotal.ToString(), FontSize.Bold18, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.NewRow(3);
                devPrint.PrintTextNoWrap(string.Format("Tax Sales:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText("$" + taxAmount.ToString(), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintLine(FontSize.Bold18);
                devPrint.NewRow();
                // The CDP section prints only when cashTotalCDP is non-zero; the second line adds
                // the tips-based totalCdp when that is positive, e.g. 4.00 + 0.38 = 4.38.
                if (cashTotalCDP != decimal.Zero)
                {
                    devPrint.PrintTextNoWrap(string.Format("CDP"), FontSize.Bold18, alignment: StringAlignment.Near);
                    devPrint.PrintText("$" + cashTotalCDP.ToString(), FontSize.Bold18, alignment: StringAlignment.Far);
                    devPrint.NewRow();
                    if (totalCdp > decimal.Zero)
                    {
                        devPrint.PrintTextNoWrap(string.Format("CDP(w. Tip's CDP)"), FontSize.Bold18, alignment: StringAlignment.Near);
                        devPrint.PrintText("$" + (totalCdp + cashTotalCDP).ToString(), FontSize.Bold18, alignment: StringAlignment.Far);
                        devPrint.NewRow();
                    }
                    devPrint.PrintLine(FontSize.Bold18);
                    devPrint.NewRow();
                }

                // In this layout Tips Total is tips + gratuity + delivery fee, since the delivery
                // fee switch is on here: 30 + 20 + 10 = 60.
                var allTipOut = totalTips + totalGratuity;


                if (isShowDeliveryFee)
                {
                    allTipOut += deliveryFee;
                }
                devPrint.PrintTextNoWrap(string.Format("Tips Total"), FontSize.Bold18, alignment: StringAlignment.Near);
                devPrint.PrintText("$" + allTipOut.ToString(), FontSize.Bold18, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.NewRow(3);
                devPrint.PrintTextNoWrap(string.Format("Gratuity:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText("$" + totalGratuity.ToString(), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintTextNoWrap(string.Format("Tips:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText("$" + totalTips.ToString(), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                if (isShowDeliveryFee)
                {
                    devPrint.PrintTextNoWrap(string.Format("Delivery Fee:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                    devPrint.PrintText("$" + deliveryFee.ToString(), FontSize.Small, alignment: StringAlignment.Far);
                    devPrint.NewRow();
                }
                devPrint.PrintLine(FontSize.Bold18);
                devPrint.NewRow();
                // grandTotal = netSales + taxTotal + goTogoSales; with netSales 85, tax 7.65 and
                // Other Sales 5 it is 97.65. Tips and CDP are not part of it.
                grandTotal = netSales + taxTotal + goTogoSales;

                devPrint.PrintTextNoWrap(string.Format("Unpaid:"), FontSize.Bold18, alignment: StringAlignment.Near);
                // Only this layout prints the unpaid order count, in a middle column next to the
                // unpaid amount.
                devPrint.PrintText(string.Format("{0}", unpaidCount), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.50f);
                devPrint.PrintText(string.Format("${0}", unpaidAmount), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintLine(FontSize.Bold18);
                devPrint.NewRow();
                devPrint.PrintTextNoWrap(string.Format("Grand Total"), FontSize.Bold18, alignment: StringAlignment.Near);
                devPrint.PrintText("$" + grandTotal.ToString(), FontSize.Bold18, alignment: StringAlignment.Far);
                devPrint.NewRow();
                // Grand Total With CDP appears only when Option is not "true" and the cash CDP is
                // non-zero; it adds cashTotalCDP onto grandTotal, e.g. 97.65 + 4.00 = 101.65.
                if (cdp.Option != "true")
                {
                    if (cashTotalCDP != decimal.Zero)
                    {
                        devPrint.PrintTextNoWrap(string.Format("Grand Total With CDP"), FontSize.Bold18, alignment: StringAlignment.Near);
                        devPrint.PrintText("$" + (grandTotal + cashTotalCDP).ToString(), FontSize.Bold18, alignment: StringAlignment.Far);
                        devPrint.NewRow();
                    }
                }
                devPrint.NewRow(3);
                devPrint.PrintTextNoWrap(string.Format("Net Sales:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText("$" + netSales.ToString(), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintTextNoWrap(string.Format("Tax Total:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText("$" + taxTotal.ToString(), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintTextNoWrap(string.Format("Other Sales"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText("$" + goTogoSales.ToString(), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintLine(FontSize.Bold18);
                devPrint.NewRow();
            }

            // Gratuity per individual: Unpaid prints first, the delivery fee joins the service fee
            // under Other Sales, Tips Total is tips + gratuity, and there is no Cash Discount or
            // Void Order line.
            if (isShowGratuity && !isShowDeliveryFee)
            {
                netSales = subtotal - discount;
                devPrint.PrintTextNoWrap(string.Format("Unpaid:"), FontSize.Bold18, alignment: StringAlignment.Near);
                devPrint.PrintText(string.Format("${0}", unpaidAmount), FontSize.Bold18, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintTextNoWrap(string.Format("Net Sales"), FontSize.Bold18, alignment: StringAlignment.Near);
                devPrint.PrintText("$" + netSales.ToString(), FontSize.Bold18, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.NewRow(3);
                devPrint.PrintTextNoWrap(string.Format("Subtotal:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText("$" + subtotal.ToString(), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintTextNoWrap(string.Format("Discount:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText("$" + discount.ToString(), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintTextNoWrap(string.Format("--Item Discount:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText("$" + itemDiscount.ToString(), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintTextNoWrap(string.Format("--Order Discount:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText("$" + orderDiscount.ToString(), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintLine(FontSize.Bold18);
                devPrint.NewRow();
                // goTogoSales = serviceFee + deliveryFee, e.g. 5 + 10 = 15, so the delivery fee
                // counts toward Grand Total here.
                goTogoSales = serviceFee + deliveryFee;
                devPrint.PrintTextNoWrap(string.Format("Other Sales"), FontSize.Bold18, alignment: StringAlignment.Near);
                devPrint.PrintText("$" + goTogoSales.ToString(), FontSize.Bold18, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.NewRow(3);
                devPrint.PrintTextNoWrap(string.Format("Service Fee:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText("$" + serviceFee.ToString(), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintTextNoWrap(string.Format("Delivery Fee:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText("$" + deliveryFee.ToString(), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();

                devPrint.PrintLine(FontSize.Bold18);
                devPrint.NewRow();
                taxTotal = taxAmount;
                devPrint.PrintTextNoWrap(string.Format("Tax Total"), FontSize.Bold18, alignment: StringAlignment.Near);
                devPrint.PrintText("$" + taxTotal.ToString(), FontSize.Bold18, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.NewRow(3);
                devPrint.PrintTextNoWrap(string.Format("Tax Sales:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText("$" + taxAmount.ToString(), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintLine(FontSize.Bold18);
                devPrint.NewRow();
                // This layout shows the cash CDP line without the tips-based CDP line and without
                // Grand Total With CDP.
                if (cashTotalCDP != decimal.Zero)
                {
                    devPrint.PrintTextNoWrap(string.Format("CDP"), FontSize.Bold18, alignment: StringAlignment.Near);
                    devPrint.PrintText("$" + cashTotalCDP.ToString(), FontSize.Bold18, alignment: StringAlignment.Far);
                    devPrint.NewRow();
                    devPrint.PrintLine(FontSize.Bold18);
                    devPrint.NewRow();
                }
                var allTipOut = totalTips + totalGratuity;

                devPrint.PrintTextNoWrap(string.Format("Tips Total"), FontSize.Bold18, alignment: StringAlignment.Near);
                devPrint.PrintText("$" + allTipOut.ToString(), FontSize.Bold18, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.NewRow(3);
                devPrint.PrintTextNoWrap(string.Format("Gratuity:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText("$" + totalGratuity.ToString(), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintTextNoWrap(string.Format("Tips:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText("$" + totalTips.ToString(), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                if (isShowDeliveryFee)
                {
                    devPrint.PrintTextNoWrap(string.Format("Delivery Fee:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                    devPrint.PrintText("$" + deliveryFee.ToString(), FontSize.Small, alignment: StringAlignment.Far);
                    devPrint.NewRow();
                }
                devPrint.PrintLine(FontSize.Bold18);
                devPrint.NewRow();
                grandTotal = netSales + taxTotal + goTogoSales;

                devPrint.PrintTextNoWrap(string.Format("Unpaid:"), FontSize.Bold18, alignment: StringAlignment.Near);
                // This layout prints the unpaid amount only, without the order count.
                devPrint.PrintText(string.Format("${0}", unpaidAmount), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintLine(FontSize.Bold18);
                devPrint.NewRow();
                devPrint.PrintTextNoWrap(string.Format("Grand Total"), FontSize.Bold18, alignment: StringAlignment.Near);
                devPrint.PrintText("$" + grandTotal.ToString(), FontSize.Bold18, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.NewRow(3);
                devPrint.PrintTextNoWrap(string.Format("Net Sales:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText("$" + netSales.ToString(), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintTextNoWrap(string.Format("Tax Total:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText("$" + taxTotal.ToString(), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintTextNoWrap(string.Format("Other Sales"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText("$" + goTogoSales.ToString(), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintLine(FontSize.Bold18);
                devPrint.NewRow();
            }

            // Delivery fee per individual: gratuity moves into Other Sales beside the service fee,
            // and the delivery fee joins tips under Tips Total.
            if (isShowGratuity == false && isShowDeliveryFee)
            {
                netSales = subtotal - discount;
                devPrint.PrintTextNoWrap(string.Format("Net Sales"), FontSize.Bold18, alignment: StringAlignment.Near);
                devPrint.PrintText(string.Format("${0}", netSales), FontSize.Bold18, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.NewRow(3);
                devPrint.PrintTextNoWrap(string.Format("Subtotal:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText(string.Format("${0}", subtotal), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintTextNoWrap(string.Format("Discount:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText(string.Format("${0}", discount), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintTextNoWrap(string.Format("--Item Discount:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText(string.Format("${0}", itemDiscount), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintTextNoWrap(string.Format("--Order Discount:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText(string.Format("${0}", orderDiscount), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                if (!isShowDeliveryFee)
                {
                    devPrint.PrintTextNoWrap(string.Format("Delivery Fee:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                    devPrint.PrintText(string.Format("${0}", deliveryFee), FontSize.Small, alignment: StringAlignment.Far);
                    devPrint.NewRow();
                }
                devPrint.PrintLine(FontSize.Bold18);
                devPrint.NewRow();
                // goTogoSales = serviceFee + totalGratuity, e.g. 5 + 20 = 25, so gratuity counts
                // toward Grand Total in this layout.
                goTogoSales = serviceFee + totalGratuity;
                devPrint.PrintTextNoWrap(string.Format("Other Sales"), FontSize.Bold18, alignment: StringAlignment.Near);
                devPrint.PrintText(string.Format("${0}", goTogoSales), FontSize.Bold18, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.NewRow(3);
                devPrint.PrintTextNoWrap(string.Format("Service Fee:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText(string.Format("${0}", serviceFee), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintTextNoWrap(string.Format("Gratuity:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText(string.Format("${0}", totalGratuity), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintLine(FontSize.Bold18);
                devPrint.NewRow();
                taxTotal = taxAmount;
                devPrint.PrintTextNoWrap(string.Format("Tax Total"), FontSize.Bold18, alignment: StringAlignment.Near);
                devPrint.PrintText(string.Format("${0}", taxTotal), FontSize.Bold18, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.NewRow(3);
                devPrint.PrintTextNoWrap(string.Format("Tax Sales:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText(string.Format("${0}", taxAmount), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintLine(FontSize.Bold18);
                devPrint.NewRow();
                if (cashTotalCDP != decimal.Zero)
                {
                    devPrint.PrintTextNoWrap(string.Format("CDP"), FontSize.Bold18, alignment: StringAlignment.Near);
                    devPrint.PrintText(string.Format("${0}", cashTotalCDP), FontSize.Bold18, alignment: StringAlignment.Far);
                    devPrint.NewRow();
                    devPrint.PrintLine(FontSize.Bold18);
                    devPrint.NewRow();
                }
                // Tips Total = tips + delivery fee, e.g. 30 + 10 = 40.
                var allTipOut = totalTips;
                if (isShowDeliveryFee)
                {
                    allTipOut += deliveryFee;
                }
                devPrint.PrintTextNoWrap(string.Format("Tips Total"), FontSize.Bold18, alignment: StringAlignment.Near);
                devPrint.PrintText(string.Format("${0}", allTipOut), FontSize.Bold18, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.NewRow(3);
                devPrint.PrintTextNoWrap(string.Format("Tips:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText(string.Format("${0}", totalTips), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                if (isShowDeliveryFee)
                {
                    devPrint.PrintTextNoWrap(string.Format("Delivery Fee:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                    devPrint.PrintText(string.Format("${0}", deliveryFee), FontSize.Small, alignment: StringAlignment.Far);
                    devPrint.NewRow();
                }

                devPrint.PrintLine(FontSize.Bold18);
                devPrint.NewRow();
                grandTotal = netSales + taxTotal + goTogoSales;

                devPrint.PrintTextNoWrap(string.Format("Unpaid:"), FontSize.Bold18, alignment: StringAlignment.Near);
                devPrint.PrintText(string.Format("${0}", unpaidAmount), FontSize.Bold18, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintLine(FontSize.Bold18);
                devPrint.NewRow();
                devPrint.PrintTextNoWrap(string.Format("Grand Total"), FontSize.Bold18, alignment: StringAlignment.Near);
                devPrint.PrintText(string.Format("${0}", grandTotal), FontSize.Bold18, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.NewRow(3);
                devPrint.PrintTextNoWrap(string.Format("Net Sales:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText(string.Format("${0}", netSales), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintTextNoWrap(string.Format("Tax Total:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText(string.Format("${0}", taxTotal), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintTextNoWrap(string.Format("Other Sales"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText(string.Format("${0}", goTogoSales), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintLine(FontSize.Bold18);
                devPrint.NewRow();
            }

            // Neither switch on: all three fees sit under Other Sales and Tips Total is tips
            // alone.
            if (isShowGratuity == false && isShowDeliveryFee == false)
            {
                netSales = subtotal - discount;
                devPrint.PrintTextNoWrap(string.Format("Net Sales"), FontSize.Bold18, alignment: StringAlignment.Near);
                devPrint.PrintText(string.Format("${0}", netSales), FontSize.Bold18, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.NewRow(3);
                devPrint.PrintTextNoWrap(string.Format("Subtotal:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText(string.Format("${0}", subtotal), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintTextNoWrap(string.Format("Discount:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText(string.Format("${0}", discount), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintTextNoWrap(string.Format("--Item Discount:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText(string.Format("${0}", itemDiscount), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintTextNoWrap(string.Format("--Order Discount:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText(string.Format("${0}", orderDiscount), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintLine(FontSize.Bold18);
                devPrint.NewRow();
                // goTogoSales = serviceFee + deliveryFee + totalGratuity, e.g. 5 + 10 + 20 = 35,
                // and the grand total then includes all three.
                goTogoSales = serviceFee + deliveryFee + totalGratuity;
                devPrint.PrintTextNoWrap(string.Format("Other Sales"), FontSize.Bold18, alignment: StringAlignment.Near);
                devPrint.PrintText(string.Format("${0}", goTogoSales), FontSize.Bold18, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.NewRow(3);
                devPrint.PrintTextNoWrap(string.Format("Service Fee:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText(string.Format("${0}", serviceFee), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintTextNoWrap(string.Format("Delivery Fee:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText(string.Format("${0}", deliveryFee), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintTextNoWrap(string.Format("Gratuity:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText(string.Format("${0}", totalGratuity), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintLine(FontSize.Bold18);
                devPrint.NewRow();
                taxTotal = taxAmount;
                devPrint.PrintTextNoWrap(string.Format("Tax Total"), FontSize.Bold18, alignment: StringAlignment.Near);
                devPrint.PrintText(string.Format("${0}", taxTotal), FontSize.Bold18, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.NewRow(3);
                devPrint.PrintTextNoWrap(string.Format("Tax Sales:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText(string.Format("${0}", taxAmount), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintLine(FontSize.Bold18);
                devPrint.NewRow();
                if (cashTotalCDP != decimal.Zero)
                {
                    devPrint.PrintTextNoWrap(string.Format("CDP:"), FontSize.Bold18, alignment: StringAlignment.Near);
                    devPrint.PrintText(string.Format("${0}", cashTotalCDP), FontSize.Bold18, alignment: StringAlignment.Far);
                    devPrint.NewRow();
                    devPrint.PrintLine(FontSize.Bold18);
                    devPrint.NewRow();
                }

                var allTipOut = totalTips;

                devPrint.PrintTextNoWrap(string.Format("Tips Total"), FontSize.Bold18, alignment: StringAlignment.Near);
                devPrint.PrintText(string.Format("${0}", allTipOut), FontSize.Bold18, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.NewRow(3);
                devPrint.PrintTextNoWrap(string.Format("Tips:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText(string.Format("${0}", totalTips), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                if (isShowDeliveryFee)
                {
                    devPrint.PrintTextNoWrap(string.Format("Delivery Fee:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                    devPrint.PrintText(string.Format("${0}", deliveryFee), FontSize.Small, alignment: StringAlignment.Far);
                    devPrint.NewRow();
                }

                devPrint.PrintLine(FontSize.Bold18);
                devPrint.NewRow();
                grandTotal = netSales + taxTotal + goTogoSales;

                devPrint.PrintTextNoWrap(string.Format("Unpaid:"), FontSize.Bold18, alignment: StringAlignment.Near);
                devPrint.PrintText(string.Format("${0}", unpaidAmount), FontSize.Bold18, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintLine(FontSize.Bold18);
                devPrint.NewRow();
                devPrint.PrintTextNoWrap(string.Format("Grand Total"), FontSize.Bold18, alignment: StringAlignment.Near);
                devPrint.PrintText(string.Format("${0}", grandTotal), FontSize.Bold18, alignment: StringAlignment.Far);
                devPrint.NewRow();

                devPrint.NewRow(3);
                devPrint.PrintTextNoWrap(string.Format("Net Sales:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText(string.Format("${0}", netSales), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                // Unlike the other layouts, the closing breakdown here lists Other Sales before
                // Tax Total.
                devPrint.PrintTextNoWrap(string.Format("Other Sales:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText(string.Format("${0}", goTogoSales), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintTextNoWrap(string.Format("Tax Total:"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
                devPrint.PrintText(string.Format("${0}", taxTotal), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintLine(FontSize.Bold18);
                devPrint.NewRow();
            }
            //Refund
            devPrint.PrintTextNoWrap(string.Format("Refund"), FontSize.Bold18, alignment: StringAlignment.Near);
            // Refund prints after whichever summary layout ran, whatever the switches.
            devPrint.PrintText(string.Format("${0}", Refund), FontSize.Small, alignment: StringAlignment.Far);
            devPrint.NewRow();
            devPrint.PrintLine(FontSize.Bold18);
            devPrint.NewRow();
            // Taxable & None-Taxable Sales
            devPrint.PrintText("Taxable & None-Taxable Sales", FontSize.Bold18, alignment: StringAlignment.Near);
            devPrint.NewRow();
            devPrint.NewRow(3);
            // These sums come from the try block above; they add item Total, so tax itself is not
            // in them, and each stays 0 if that block threw before reaching it.
            devPrint.PrintTextNoWrap(string.Format("Taxable Sales"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
            devPrint.PrintText(string.Format("${0}", taxableSales), FontSize.Small, alignment: StringAlignment.Far);
            devPrint.NewRow();
            devPrint.PrintTextNoWrap(string.Format("None-Taxable Sales"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.03f);
            devPrint.PrintText(string.Format("${0}", untaxableSales), FontSize.Small, alignment: StringAlignment.Far);
            devPrint.NewRow();
            devPrint.PrintLine(FontSize.Bold18);
            devPrint.NewRow();

            // Payment Type
            devPrint.PrintText("Payment Type", FontSize.Bold18, alignment: StringAlignment.Near);
            devPrint.NewRow();
            devPrint.NewRow(3);
            // The same column offsets are used on every data row below, so the amounts line up
            // under the Sales and Tips headings.
            devPrint.PrintTextNoWrap(string.Format("Sales"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.26f);
            devPrint.PrintTextNoWrap(string.Format("Tips"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.55f);
            devPrint.PrintTextNoWrap(string.Format("Total"), FontSize.Small, alignment: StringAlignment.Far);
            devPrint.NewRow();
            // One row per PaymentType enum value, built from normalPayments: Sales sums Paid, Tips
            // sums Tips, and Total is both. Two payments of a type paying 40 and 60 with tips 5
            // and 0 print 100, 5 and 105.
            foreach (int aType in System.Enum.GetValues(typeof(Enum.PaymentType.Types)))
            {
                decimal aTotalTips = 0;
                decimal aTotalAmount = 0;
                foreach (var payment in normalPayments)
                {
                    if (payment.PaymentMethod != aType)
                    {
                        continue;
                    }
                    aTotalTips += payment.Tips;
                    aTotalAmount += payment.Paid;
                }
                // salesAmount is captured for the value 3 before the zero test, so it is set even
                // when that type's amount is 0; the Gift Card block prints it as Sales.
                if (aType == 3)
                {
                    salesAmount = aTotalAmount;
                }
                // Types with no paid amount are left out, even when they carry tips.
                if (aTotalAmount == decimal.Zero)
                {
                    continue;
                }
                // The enum name prints with underscores turned into spaces, so Credit_Card appears
                // as Credit Card.
                devPrint.PrintTextNoWrap(System.Enum.GetName(typeof(Enum.PaymentType.Types), aType).Replace("_", " "), FontSize.Small, alignment: StringAlignment.Near);
                devPrint.PrintTextNoWrap(string.Format("{0}", aTotalAmount), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.26f);
                devPrint.PrintTextNoWrap(string.Format("{0}", aTotalTips), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.55f);
                devPrint.PrintTextNoWrap(string.Format("{0}", aTotalAmount + aTotalTips), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
            }
            devPrint.PrintLine(FontSize.Bold18);
            devPrint.NewRow();

            // totalCash sums Paid + Tips over orderPaymentList entries whose method value is 2,
            // with no status filter, while cashTip sums the tips of every payment method.
            var totalCash = orderPaymentList.Where(o => o.PaymentMethod == 2).Sum(o => o.Paid + o.Tips);
            var cashTip = orderPaymentList.Sum(o => o.Tips);
            var cashOtherTip = orderPaymentList.Where(o => o.PaymentMethod == (int)Enum.PaymentType.Types.Cash).Sum(o => o.Tips);
            var cashGratuity = orderList.Where(g => g.Status == 1).Sum(o => o.Gratuity);
            var cashDeliveryFee = orderList.Where(g => g.Status == 1).Sum(o => o.DeliveryFee);
            // Worked through: totalCash 500, all tips 40, gratuity 20, delivery fee 10, Type 1
            // entries 100 and Type 3 entries 30 give 500 − 40 − 20 − 10 + 100 − 30 = 500.
            var cashpayout = cashPayoutList.Where(c => c.Type == 3).Sum(c => c.Amount);
            var cashcapital = cashPayoutList.Where(c => c.Type == 1).Sum(c => c.Amount);
            var TotalCashCollected = totalCash - cashTip - cashGratuity - cashDeliveryFee + cashcapital - cashpayout;
            // With the isCashOnHand setting on, a negative result prints as 0; otherwise negatives
            // print as they are. The figure is computed even when the Cash On Hand block is
            // filtered out.
            if (isShowCashOnHand)
                TotalCashCollected = TotalCashCollected < 0 ? 0 : TotalCashCollected;

            //Cash on hand
            if (blockFilter == null || blockFilter.Contains("cash_on_hand"))
            {
                devPrint.PrintText("Cash On Hand", FontSize.Bold18, alignment: StringAlignment.Near);
                devPrint.NewRow(30);

                // Fixed labels here and in the Gift Card block are padded to 30 characters and
                // followed by a NUL character before printing.
                devPrint.PrintTextNoWrap(string.Format(String.Format("{0}", "Cash In").PadRight(30) + "\0"), FontSize.Small, alignment: StringAlignment.Near);
                devPrint.PrintText(string.Format("${0}", cashcapital), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintTextNoWrap(string.Format(String.Format("{0}", "Cash Payout").PadRight(30) + "\0"), FontSize.Small, alignment: StringAlignment.Near);
                devPrint.PrintText(string.Format("${0}", cashpayout), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintTextNoWrap(string.Format(String.Format("{0}", "Total Cash Collected").PadRight(30) + "\0"), FontSize.Small, alignment: StringAlignment.Near);
                devPrint.PrintText(string.Format("${0}", TotalCashCollected), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                devPrint.PrintLine(FontSize.Bold18);
                devPrint.NewRow();
            }

            // Order Type
            devPrint.PrintText("Order Type", FontSize.Bold18, alignment: StringAlignment.Near);
            devPrint.NewRow(30);
            devPrint.PrintTextNoWrap(string.Format("Net(VAT)"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.25f);
            devPrint.PrintTextNoWrap(string.Format("Tips"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.58f);
            devPrint.PrintTextNoWrap(string.Format("Total"), FontSize.Small, alignment: StringAlignment.Far);
            devPrint.NewRow();
            // Active order types are read from the database on every print. Each type's Id maps to
            // the paid orders whose OrderType equals its Scope; Dictionary.Add throws if two rows
            // share an Id, while types sharing a Scope each get the same orders.
            var orderTypes = MySqlORM.DB.Select<SystemOrderType>().Where(t => t.Status == 1).ToList();
            Dictionary<uint, List<OrderLists>> types = new Dictionary<uint, List<OrderLists>>();
            foreach (var orderType in orderTypes)
            {
                var items = orderList.Where(o => o.OrderType == orderType.Scope).Where(o => o.Status == 1).ToList();
                types.Add(orderType.Id, items);
            }
            foreach (var result in types)
            {
                // typeFilter is matched against the order type Id, which is the dictionary key,
                // not against Scope.
                if (typeFilter != null && !typeFilter.Contains(result.Key))
                {
                    continue;
                }
                decimal total = 0;
                decimal tax = 0;
                decimal tip = 0;
                decimal fee = 0;
                // For each order, fee sums Paid and tip sums Tips over that order's entries in
                // normalPayments, and total adds both.
                foreach (var order in result.Value)
                {
                    total += normalPayments.Where(p => p.OrderId == order.Id).Sum(p => p.Paid + p.Tips);
                    tax += order.Tax;
                    fee += normalPayments.Where(p => p.OrderId == order.Id).Sum(p => p.Paid);
                    tip += normalPayments.Where(p => p.OrderId == order.Id).Sum(p => p.Tips);
                }

                var title = "Null";
                // The printed title comes from SystemCache.SystemOrderType, not from the database
                // rows above, so each listed type must also be in that cache under the same Id.
                title = SystemCache.SystemOrderType.Find(t => t.Id == result.Key).Title;
                // Types whose payments total 0 are left out, which also hides types that have paid
                // orders but no payments in normalPayments.
                if (total == decimal.Zero)
                {
                    continue;
                }
                devPrint.PrintTextNoWrap(string.Format("{0}", title), FontSize.Small, alignment: StringAlignment.Near);
                devPrint.PrintTextNoWrap(string.Format("${0}", (fee)), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.25f);
                devPrint.PrintTextNoWrap(string.Format("${0}", (tip)), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.58f);
                devPrint.PrintTextNoWrap(string.Format("${0}", total), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
            }


            // Togo From Dine in sums Total over every item in orderItems with Togo above 0,
            // whatever the order's status or the type filter, and prints even when it is 0.
            var totalGogogo = orderItems.Where(i => i.Togo > 0).Sum(t => t.Total);
            devPrint.PrintTextNoWrap(string.Format("Togo From Dine in"), FontSize.Small, alignment: StringAlignment.Near);
            devPrint.PrintTextNoWrap(string.Format("${0}", totalGogogo), FontSize.Small, alignment: StringAlignment.Far);
            devPrint.NewRow();
            devPrint.PrintLine(FontSize.Bold18);
            devPrint.NewRow();


            //Menu Type
            if (blockFilter == null || blockFilter.Contains("menu_type"))
            {
                // For each menu type, every cached category gets a row with the summed Total of
                // that type's items that are mapped to the category through MenuCategoriesToItems
                // and whose MenuType equals the key Id; rows of 0 are skipped. An item mapped to
                // two categories is counted in both.
                devPrint.PrintText("Menu Type", FontSize.Bold18, alignment: StringAlignment.Near);
                devPrint.NewRow(30);
                foreach (var myMenuType in menuTypes)
                {
                    devPrint.PrintText(myMenuType.Key.Title, FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.05f);
                    devPrint.NewRow();
                    var categories = MenuListCache.MenuCategories;
                    foreach (var category in categories)
                    {
                        var ct = MenuListCache.MenuCategoriesToItems.Where(c => c.CategoryId == category.Id).Select(c => c.ItemId).ToList();
                        var categoryTotal = myMenuType.Value.Where(m => ct.Contains(m.ItemId)).Where(m => m.MenuType == myMenuType.Key.Id).Sum(m => m.Total);
                        if (categoryTotal == 0)
                        {
                            continue;
                        }
                        devPrint.PrintTextNoWrap(string.Format("{0}", category.Name), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.1f);
                        devPrint.PrintTextNoWrap(string.Format("${0}", categoryTotal), FontSize.Small, alignment: StringAlignment.Far);
                        devPrint.NewRow();
                    }
                }
                devPrint.PrintLine(FontSize.Bold18);
                devPrint.NewRow();
            }

            // Each user gets the same menu-type breakdown, narrowed to items whose OperatorId
            // matches the user's Id; the user heading and the Menu Type label print even when
            // every category is 0.
            if (blockFilter == null || blockFilter.Contains("menu_type_user"))
            {
                //User Menu Type
                foreach (var user in userList)
                {
                    devPrint.PrintText(user.Name, FontSize.Small, alignment: StringAlignment.Near);
                    devPrint.NewRow(30);
                    devPrint.PrintText("Menu Type", FontSize.Small, alignment: StringAlignment.Near);
                    devPrint.NewRow(30);
                    foreach (var myMenuType in menuTypes)
                    {
                        devPrint.PrintText(myMenuType.Key.Title, FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.05f);
                        devPrint.NewRow();
                        var categories = MenuListCache.MenuCategories;
                        foreach (var category in categories)
                        {
                            var ct = MenuListCache.MenuCategoriesToItems.Where(c => c.CategoryId == category.Id).Select(c => c.ItemId).ToList();
                            var categoryTotal = myMenuType.Value.Where(m => ct.Contains(m.ItemId)).Where(m => m.MenuType == myMenuType.Key.Id).Where(m => m.OperatorId == user.Id).Sum(m => m.Total);
                            if (categoryTotal == 0)
                            {
                                continue;
                            }
                            devPrint.PrintTextNoWrap(string.Format("{0}", category.Name), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.1f);
                            devPrint.PrintTextNoWrap(string.Format("${0}", categoryTotal), FontSize.Small, alignment: StringAlignment.Far);
                            devPrint.NewRow();
                        }
                    }
                    devPrint.PrintLine(FontSize.Bold18);
                    devPrint.NewRow();
                }
            }

            // Stations come from the settings cache, and a station is skipped when its Paid plus
            // Tips across stationPaymentList is 0 or less. For each station shown, every
            // PaymentType value gets a row, zeros included, and the Total row adds them up.
            if (blockFilter == null || blockFilter.Contains("payment_by_station"))
            {

                devPrint.PrintText("Payment By Station", FontSize.Bold18, alignment: StringAlignment.Near);
                devPrint.NewRow(30);
                foreach (var station in SettingListCache.SettingStationLists)
                {
                    var totalPayment = stationPaymentList.Where(p => p.Station == station.Id).Sum(p => p.Paid + p.Tips);
                    if (totalPayment <= 0)
                    {
                        continue;
                    }
                    decimal total = 0;
                    devPrint.PrintText(station.Name, FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.05f);
                    devPrint.NewRow();
                    foreach (var aType in System.Enum.GetValues(typeof(Enum.PaymentType.Types)))
                    {
                        devPrint.PrintTextNoWrap(string.Format("{0}", System.Enum.GetName(typeof(Enum.PaymentType.Types), aType).Replace("_", " ")), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.1f);
                        // (int)aType unboxes the enum value so it can be compared with
                        // PaymentMethod; no status filter applies to station payments.
                        var paymentTotal = stationPaymentList.Where(p => p.Station == station.Id).Where(p => p.PaymentMethod == (int)aType).Sum(p => p.Paid + p.Tips);
                        total += paymentTotal;
                        devPrint.PrintTextNoWrap(string.Format("${0}", paymentTotal), FontSize.Small, alignment: StringAlignment.Far);
                        devPrint.NewRow();

                    }
                    devPrint.PrintTextNoWrap(string.Format("{0}", "Total"), FontSize.Small, alignment: StringAlignment.Near);
                    devPrint.PrintText(string.Format("${0}", total), FontSize.Small, alignment: StringAlignment.Far);
                    devPrint.NewRow();
                    devPrint.PrintLine(FontSize.Bold18);
                    devPrint.NewRow();
                }
                devPrint.NewRow();
            }
            // Virtual credits are read from the database each time, and the block prints only when
            // at least one active row exists.
            var virtualCredits = MySqlORM.DB.Select<SettingVirtualCredit>().Where(t => t.Status == 1).ToList();
            // The heading total covers all credit-card payments in normalPayments with Status 1,
            // while each row counts only those whose ExtralType equals that credit's Id, so
            // payments without a matching credit are in the heading but in no row.
            var creditPayment = normalPayments.Where(p => p.PaymentMethod == (int)Enum.PaymentType.Types.Credit_Card).Where(p => p.Status == 1).Sum(p => p.Paid + p.Tips);
            if (virtualCredits.Any())
            {
                devPrint.PrintText("Virtual Payment", FontSize.Bold18, alignment: StringAlignment.Near);
                devPrint.PrintText(string.Format("${0}", creditPayment), FontSize.Bold18, alignment: StringAlignment.Far);
                devPrint.NewRow(30);
                foreach (var result in virtualCredits)
                {
                    decimal resultTotal = 0;
                    resultTotal += normalPayments.Where(p => p.ExtralType == result.Id).Where(p => p.PaymentMethod == (int)Enum.PaymentType.Types.Credit_Card).Where(p => p.Status == 1).Sum(p => p.Paid + p.Tips);

                    if (resultTotal <= decimal.Zero)
                    {
                        continue;
                    }
                    devPrint.PrintTextNoWrap(string.Format("{0}", result.Title), FontSize.Small, alignment: StringAlignment.Near);
                    devPrint.PrintText(string.Format("${0}", resultTotal), FontSize.Small, alignment: StringAlignment.Far);
                    devPrint.NewRow();
                }
                devPrint.PrintLine(FontSize.Bold18);
                devPrint.NewRow();
            }
            //Product type
            var productTypes = GlobalCache.SettingListCache.SettingMenuType;
            // With blockFilter null this block prints even when there are no menu types, showing
            // only its heading; with a filter set it needs both the product_type entry and at
            // least one menu type.
            if (blockFilter == null || (blockFilter.Contains("product_type") && productTypes.Any()))
            {
                devPrint.PrintText("Product Type", FontSize.Bold18, alignment: StringAlignment.Near);
                devPrint.NewRow(30);

                // orderItemsTwo keeps only items whose OrderId belongs to an order in orderList,
                // of any status, grouped in the order of orderList.
                List<OrderItems> orderItemsTwo = new List<OrderItems>();
                foreach (var order in orderList)
                {
                    var items = orderItems.Where(o => o.OrderId == order.Id).ToList();
                    if (items.Any())
                    {
                        foreach (var item in items)
                        {
                            orderItemsTwo.Add(item);
                        }
                    }
                }

                if (productTypes.Any())
                {
                    devPrint.PrintTextNoWrap(string.Format("QTY"), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.5f);
                    devPrint.PrintTextNoWrap(string.Format("Total"), FontSize.Small, alignment: StringAlignment.Far);
                    devPrint.NewRow();
                }
                foreach (var productType in productTypes)
                {
                    devPrint.PrintTextNoWrap(productType.Title, FontSize.Small, alignment: StringAlignment.Near);
                    // Each row shows the summed Quantity and the summed Total + Tax of items with
                    // that menu type, the money in fixed-point format; items of 10 with 0.80 tax
                    // and 5 with 0.40 tax print 16.20 under a two-decimal culture.
                    decimal itemTotal = orderItemsTwo.Where(i => i.MenuType == productType.Id).Sum(a => a.Total + a.Tax);
                    decimal allItemTotal = orderItemsTwo.Where(o => o.MenuType == productType.Id).Sum(a => a.Total);
                    decimal allItemTax = orderItemsTwo.Where(o => o.MenuType == productType.Id).Sum(a => a.Tax);
                    int allItemQty = orderItemsTwo.Where(o => o.MenuType == productType.Id).Sum(t => t.Quantity);
                    devPrint.PrintText(string.Format("{0}", allItemQty), FontSize.Small, alignment: StringAlignment.Near, yOffset: 0.5f);
                    devPrint.PrintText(string.Format("${0:F}", itemTotal), FontSize.Small, alignment: StringAlignment.Far);
                    devPrint.NewRow();
                }
                devPrint.PrintLine(FontSize.Bold18);
                devPrint.NewRow();
            }

            // Each non-empty outer group prints as a heading followed by its label and amount
            // rows; deptTotal sums every inner amount and prints as Tip Out Total, showing $0 when
            // Department is null or empty.
            if (blockFilter == null || blockFilter.Contains("department"))
            {
                decimal deptTotal = 0;
                devPrint.PrintText("Department", FontSize.Bold18, alignment: StringAlignment.Near);
                devPrint.NewRow(30);
                if (Department != null && Department.Any())
                {
                    foreach (var aDepartmentFirst in Department)
                    {
                        if (aDepartmentFirst.Value == null || !aDepartmentFirst.Value.Any())
                        {
                            continue;
                        }
                        devPrint.PrintTextNoWrap(aDepartmentFirst.Key, FontSize.Small, alignment: StringAlignment.Near);
                        devPrint.NewRow();
                        foreach (var aDepartmentSecond in aDepartmentFirst.Value)
                        {
                            deptTotal += aDepartmentSecond.Value;
                            devPrint.PrintTextNoWrap(aDepartmentSecond.Key, FontSize.Small, alignment: StringAlignment.Near);
                            // Inner amounts print through ToString without a $ sign, unlike the
                            // Tip Out Total line.
                            devPrint.PrintText(aDepartmentSecond.Value.ToString(), FontSize.Small, alignment: StringAlignment.Far);
                            devPrint.NewRow();
                        }
                    }
                }

                devPrint.PrintText("Tip Out Total", FontSize.Small, alignment: StringAlignment.Near);
                devPrint.PrintText(string.Format("${0}", deptTotal), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow(30);
            }
            //Store Credit
            if (blockFilter == null || blockFilter.Contains("gift_card"))
            {
                devPrint.PrintText("Gift Card", FontSize.Bold18, alignment: StringAlignment.Near);
                devPrint.NewRow(30);
                int newCard = 0;
                decimal addValue = 0;
                decimal deposit = 0;
                decimal recovery = 0;
                // Only gift card history rows with Status 1 count: New Card is the number of Type
                // 0 rows, Add Value sums Amount over Type 2 rows, and Deposit sums Price over
                // those same Type 2 rows.
                newCard = giftCardList.Where(g => g.Type == 0).Where(g => g.Status == 1).Count();
                addValue = giftCardList.Where(g => g.Type == 2).Where(g => g.Status == 1).Sum(g => g.Amount);
                recovery = giftCardList.Where(g => g.Type == 1).Where(g => g.Status == 1).Sum(g => g.Amount);
                deposit = giftCardList.Where(g => g.Type == 2).Where(g => g.Status == 1).Sum(g => g.Price);

                devPrint.PrintTextNoWrap(string.Format(String.Format("{0}", "New Card").PadRight(30) + "\0"), FontSize.Small, alignment: StringAlignment.Near);
                devPrint.PrintText(newCard.ToString(), FontSize.Small, alignment: StringAlignment.Far);
                devPrint.NewRow();
                // Add Value and Deposit print only when positive; New Card prints even when it is
                // 0.
                if (addValue > decimal.Zero)
                {
                    devPrint.PrintTextNoWrap(string.Format(String.Format("{0}", "Add Value").PadRight(30) + "\0"), FontSize.Small, alignment: StringAlignment.Near);
                    devPrint.PrintText(string.Format("${0}", addValue), FontSize.Small, alignment: StringAlignment.Far);
                    devPrint.NewRow();
                }
                if (deposit > decimal.Zero)
                {
                    devPrint.PrintTextNoWrap(string.Format(String.Format("{0}", "Deposit").PadRight(30) + "\0"), FontSize.Small, alignment: StringAlignment.Near);
                    devPrint.PrintText(string.Format("${0}", deposit), FontSize.Small, alignment: StringAlignment.Far);
                    devPrint.NewRow();
                }
                // Gift card payments are split by PaymentType value, counting only payments whose
                // own Type is 2 and summing Paid; types that sum to 0 are skipped, and rows get a
                // -- prefix.
                foreach (int aType in System.Enum.GetValues(typeof(Enum.PaymentType.Types)))
                {
                    decimal totalAmount = 0;
                    foreach (var aPayment in giftCardPaymentList)
                    {
                        if (aPayment.PaymentMethod != aType || aPayment.Type != 2)
                        {
                            continue;
                        }
                        totalAmount += aPayment.Paid;
                    }
                    if (totalAmount == decimal.Zero)
                    {
                        continue;
                    }
                    devPrint.PrintTextNoWrap(string.Format("--{0}", System.Enum.GetName(typeof(Enum.PaymentType.Types), aType).Replace("_", " ")), FontSize.Small, alignment: StringAlignment.Near);
                    devPrint.PrintTextNoWrap(string.Format("{0}", totalAmount), FontSize.Small, alignment: StringAlignment.Far);
                    devPrint.NewRow();

                }
                // salesAmount was set in the Payment Type table for the value 3 and prints here as
                // Sales only when it is positive.
                if (salesAmount > decimal.Zero)
                {
                    devPrint.PrintTextNoWrap(string.Format(String.Format("{0}", "Sales").PadRight(30) + "\0"), FontSize.Small, alignment: StringAlignment.Near);
                    devPrint.PrintText(string.Format("${0}", salesAmount), FontSize.Small, alignment: StringAlignment.Far);
                    devPrint.NewRow();
                }
                devPrint.PrintLine(FontSize.Bold18);
                devPrint.NewRow();
            }
            // The footer stamps the local time of printing as MM/dd/yyyy HH:mm:ss.
            devPrint.PrintText(string.Format("{0}", DateTime.Now.ToString(@"MM/dd/yyyy HH:mm:ss")), FontSize.Bold18, alignment: StringAlignment.Far);
            devPrint.NewRow();
            // Finish is the last call on devPrint, so every section has to be written before it.
            devPrint.Finish();
        }
    }
}
