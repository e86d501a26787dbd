/*
 * Prints a delivery fee report for a list of orders as soon as the object is constructed: the
 * constructor stores the printer settings, operator ids and date range, then InitialOrder runs
 * PrintReceipt and logs any exception. PrintReceipt builds a printer from the settings and prints
 * a title. For each operator id that matches a cached driver, it prints a table of that driver's
 * orders with per-driver totals of credit, cash, delivery fees and tips. Fees and tips also add
 * into report-wide totals, printed at the end with the print time before Finish ends the job.
 */
using PrinterCore.Printer.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Linq;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Entity.User;
using ralnoTia.Extensions;
using ralnoTia.GlobalCache;
using uServe.Utils;

namespace ralnoTia.PrintTemplate
{
    public class DriverReportPrintTemplate : BaseTemplate
    {
        /// <summary>
        /// Settings for the target printer; PrintReceipt may write a default paper size back into
        /// this object.
        /// </summary>
        public readonly SettingPrinterLists printer;
        /// <summary>
        /// Both dates are only printed in the header; orders in the list are not filtered by this
        /// range here.
        /// </summary>
        public DateTime startDate { get; set; }
        public DateTime endDate { get; set; }

        /// <summary>
        /// Driver ids to report on; sections print in this list's order, and a repeated id prints
        /// its section twice and counts its orders twice in the grand totals.
        /// </summary>
        readonly List<ulong> operators = null;
        /// <summary>
        /// A missing startDate or endDate prints as today's range, as the route's defaults.
        /// </summary>
        public DriverReportPrintTemplate(List<OrderLists> orderList, SettingPrinterLists _printer, List<ulong> operators = null, DateTime? startDate = null, DateTime? endDate = null)
        {
            printer = _printer;
            this.operators = operators;
            this.startDate = startDate ?? DateTime.Now.Date;
            // The default end is the last second of today: midnight tomorrow minus one second
            // gives 23:59:59.
            this.endDate = endDate ?? DateTime.Now.Date.AddDays(1).AddSeconds(-1);
            // Printing runs inside the constructor, so creating the object is what sends the
            // report.
            InitialOrder(orderList);
        }

        private void InitialOrder(List<OrderLists> orderList)
        {
            // Any failure while printing is logged; the caller's background task has no one to tell.
            try
            {
                PrintReceipt(orderList);
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }

        private void PrintReceipt(List<OrderLists> orderList)
        {
            // A zero or negative paper size is replaced with 80 on the settings object before the
            // printer is created.
            if (printer.PaperSize <= 0)
            {
                printer.PaperSize = 80;
            }
            var printerObj = PrintCore.PrinterFactory.GetPrinter(printer.PrinterName, printer.Model, (PrintCore.PaperWidth)printer.PaperSize, printer.PaperHeight);
            // The optional PrinterContentWarpFix setting, when present, must parse as a float, or
            // the exception is logged and nothing prints.
            if (ConfigurationManager.AppSettings["PrinterContentWarpFix"] != null)
                printerObj.ContentWarpFix = float.Parse(ConfigurationManager.AppSettings["PrinterContentWarpFix"]);
            // The customFont app setting must exist and parse as a bool, or this throws and the
            // whole report is dropped.
            printerObj.SetCustomFonts(bool.Parse(ConfigurationManager.AppSettings["customFont"]));

            printerObj.PrintText($"Delivery Fee Report", FontSize._14, StringAlignment.Center, 1f, 0, FontStyle.Bold);
            printerObj.NewRow(50);

            // A null or empty operator list prints only the title and then finishes.
            if (operators != null && operators.Any())
            {
                // Header dates use a 12-hour clock with AM/PM, unlike the 24-hour times on order
                // rows and on the print date.
                printerObj.PrintText($"Start Date:{startDate.ToString("MM/dd/yyyy hh:mm tt")}", FontSize._10, StringAlignment.Near, 1, 0, FontStyle.Regular);
                printerObj.NewRow();
                printerObj.PrintText($"End Date:{endDate.ToString("MM/dd/yyyy hh:mm tt")}", FontSize._10, StringAlignment.Near, 1, 0, FontStyle.Regular);
                printerObj.NewRow();
                printerObj.PrintDoubleLine();
                printerObj.NewRow();
                // Report-wide sums across all operators; the per-driver counters below restart for
                // each operator.
                decimal total = 0;
                decimal totalTips = 0;
                foreach (var user in operators)
                {
                    // An id with no cached driver is skipped entirely, so its orders add to no
                    // total.
                    var driver = DriverCache.Driver.Find(p => p.Id == user) ;
                    if (driver == null) continue;

                    printerObj.PrintText($"Operator:{driver.Name}", FontSize._10, StringAlignment.Near, 1, 0, FontStyle.Regular);
                    printerObj.NewRow();
                    printerObj.PrintDoubleLine();
                    printerObj.NewRow();
                    
                    // Headings use the same horizontal offsets as the row cells below (0, 0.25,
                    // 0.4, 0.6, 0.8), keeping each value under its heading.
                    printerObj.PrintText($"Time", FontSize._8, StringAlignment.Near, 1f, 0);
                    printerObj.PrintText($"Order", FontSize._8, StringAlignment.Near, 1f, 0.25f);
                    printerObj.PrintText($"Amount", FontSize._8, StringAlignment.Near, 1f, 0.4f);
                    printerObj.PrintText($"TIPS", FontSize._8, StringAlignment.Near, 1f, 0.6f);
                    printerObj.PrintText($"DLVR", FontSize._8, StringAlignment.Near, 1f, 0.8f);
                    printerObj.NewRow();
                    printerObj.PrintLine();
                    printerObj.NewRow();

                    decimal deliveryFeeCount = 0;
                    decimal tipsCount = 0;
                    decimal customerTotal = 0;
                    decimal cashTotal = 0;
                    // The whole order list is scanned once per operator; orders whose Driver is
                    // not in operators never appear.
                    foreach (var order in orderList)
                    {
                        if (order.Driver != user) continue;

                        var driverName = "";
                        if (DriverCache.Driver.Find(o => o.Id == order.Driver) != null)
                        {
                            driverName = DriverCache.Driver.Find(o => o.Id == order.Driver).Name;
                            if (driverName.Length > 8)
                            {
                                driverName = driverName.CutString(8);
                            }
                        }
                        deliveryFeeCount += order.DeliveryFee;
                        total += order.DeliveryFee;

                        tipsCount += order.Tips;
                        totalTips += order.Tips;

                        // Only payment methods 1 and 2 are summed, labelled Credit and Cash below;
                        // payments by any other method add to no column. With 12.50 paid by method
                        // 1 and 5.00 by method 2, Amount shows $17.50 and both the Credit and Cash
                        // lines print.
                        decimal customer = order.Payments.Where(p => p.PaymentMethod == 1).Sum(p => p.Paid);
                        decimal cash = order.Payments.Where(p => p.PaymentMethod == 2).Sum(p => p.Paid);
                        customerTotal += customer;
                        cashTotal += cash;

                        printerObj.PrintText($"{order.CreatedAt.ToString("MM/dd HH:mm")}", FontSize._8, StringAlignment.Near, 1f, 0);
                        printerObj.PrintText($"{order.Id}", FontSize._8, StringAlignment.Near, 1f, 0.25f);
                        printerObj.PrintText($"${customer + cash}", FontSize._8, StringAlignment.Near, 1f, 0.4f);
                        printerObj.PrintText($"${order.Tips}", FontSize._8, StringAlignment.Near, 1f, 0.6f);
                        printerObj.PrintTextNoWrap($"${order.DeliveryFee}", FontSize._8, StringAlignment.Near, 1f, 0.8f);
                        printerObj.NewRow();

                        // Each label prints only for a positive amount, so an order with nothing
                        // paid by either method shows just its row.
                        if (customer > 0)
                        {
                            printerObj.PrintTextNoWrap($"{"Credit:"}", FontSize._9, StringAlignment.Near, 1f, 0);
                            printerObj.NewRow();
                        }
                        if (cash > 0)
                        {
                            printerObj.PrintTextNoWrap($"{"Cash:"}", FontSize._9, StringAlignment.Near, 1f, 0);
                            printerObj.NewRow();

                        }

                        printerObj.PrintLine();
                        printerObj.NewRow();
                    }
                    // PadLeft(50) adds leading spaces to make the label 50 characters, pushing it
                    // right, while the amount on the same row is aligned Far; "Credit Total:" has
                    // 13 characters, so it gets 37 spaces.
                    printerObj.PrintTextNoWrap($"{"Credit Total:"}".PadLeft(50), FontSize._9, StringAlignment.Near, 1f, 0);
                    printerObj.PrintText($"${customerTotal.ToString()}", FontSize._9, StringAlignment.Far, 1f, 0);
                    printerObj.NewRow();

                    printerObj.PrintTextNoWrap($"{"Cash Total:"}".PadLeft(50), FontSize._9, StringAlignment.Near, 1f, 0);
                    printerObj.PrintText($"${cashTotal.ToString()}", FontSize._9, StringAlignment.Far, 1f, 0);
                    printerObj.NewRow();

                    printerObj.PrintTextNoWrap($"{"Delivery Fee Total:"}".PadLeft(50), FontSize._9, StringAlignment.Near, 1f, 0);
                    printerObj.PrintText($"${deliveryFeeCount.ToString()}", FontSize._9, StringAlignment.Far, 1f, 0);
                    printerObj.NewRow();


                    printerObj.PrintTextNoWrap($"{"Driver Tips Total:"}".PadLeft(50), FontSize._9, StringAlignment.Near, 1f, 0);
                    printerObj.PrintText($"${tipsCount.ToString()}", FontSize._9, StringAlignment.Far, 1f, 0);
                    printerObj.NewRow();

                    printerObj.PrintDoubleLine();
                    printerObj.NewRow();
                }
                // Fees of 3 and 4 for one driver and 5 for another print per-driver totals of 7
                // and 5 and a DLVY Total of 12.
                printerObj.PrintTextNoWrap($"DLVY Total:".PadLeft(50), FontSize._9, StringAlignment.Near, 1f, 0);
                printerObj.PrintText($"${total.ToString()}", FontSize._9, StringAlignment.Far, 1f, 0);
                printerObj.NewRow();

                printerObj.PrintTextNoWrap($"Tips Total:".PadLeft(50), FontSize._9, StringAlignment.Near, 1f, 0);
                printerObj.PrintText($"${totalTips.ToString()}", FontSize._9, StringAlignment.Far, 1f, 0);
                printerObj.NewRow();
                printerObj.PrintText($"Print Date:{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss")}", FontSize._10, StringAlignment.Near, 1, 0, FontStyle.Regular);
                printerObj.NewRow();
            }

            printerObj.Finish();
        }
    }
}
