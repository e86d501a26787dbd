/*
 * Prints kitchen tickets for an order from the template chosen by the printer's FormatId, starting
 * in the constructor. InitialOrder loads the template into styleFormats and either prints the
 * whole order once or, when the template's Separate is 1, prints one ticket per item.
 * PrintKitchenReceipt builds a printer, applies copies and languages from the template, then feeds
 * each format step to SetFormat in order. It calls Finish only if every step succeeded. Failures
 * are rethrown as InvalidOperationException.
 */
using PrinterCore.Printer.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.GlobalCache;
using ralnoTia.Models;

namespace ralnoTia.PrintTemplate
{
    public class KitchenTemplate : BaseTemplate
    {
        readonly SettingPrinterLists printer;
        /// <summary>
        /// Marks the order as a resend before formatting; set once in the constructor.
        /// </summary>
        bool reSend = false;
        public KitchenTemplate(OrderListModel order, SettingPrinterLists _printer, bool resend= false)
        {
            printer = _printer;
            reSend = resend;
            InitialOrder(order);
        }

        private void InitialOrder(OrderListModel order)
        {
            try
            {
                styleFormats = SettingListCache.SettingPrinterTemplates.Find(t => t.Id == printer.FormatId);

                if (styleFormats.Separate == 1)
                {
                    // One model is reused for every item: its order-level values come from the
                    // original and only Items is swapped, so an order with three items prints
                    // three tickets.
                    OrderListModel orderModel = new OrderListModel();
                    orderModel.Order = order.Order;
                    orderModel.Payments = order.Payments;
                    orderModel.Change = order.Change;
                    orderModel.Paid = order.Paid;
                    foreach (var item in order.Items)
                    {
                        orderModel.Items = new List<OrderItems> { item };
                        PrintKitchenReceipt(orderModel);
                    }
                }
                else
                {
                    PrintKitchenReceipt(order);
                }
            }
            catch (Exception ex)
            {
                // The caller learns that the ticket did not print, and leaves the items unsent.
                throw new InvalidOperationException(ex.Message, ex);
            }
        }

        private void PrintKitchenReceipt(OrderListModel order)
        {
            bool isOK = true;
            if (printer.PaperSize <= 0)
            {
                printer.PaperSize = 80;
            }
            var printerObj = PrintCore.PrinterFactory.GetPrinter(printer.PrinterName, printer.Model, (PrintCore.PaperWidth)printer.PaperSize, printer.PaperHeight);
            if (ConfigurationManager.AppSettings["PrinterContentWarpFix"] != null)
                printerObj.ContentWarpFix = float.Parse(ConfigurationManager.AppSettings["PrinterContentWarpFix"]);

            printerObj.SetCustomFonts(bool.Parse(ConfigurationManager.AppSettings["customFont"]));
            printerObj.PrinterTitle = printer.Title;
            printerObj.PrinterId = printer.Id;
            if (styleFormats.Copies > 1)
            {
                // Copies passes through a string to reach short: 2 becomes "2" and then 2, and a
                // value beyond short's range throws.
                printerObj.Copies(short.Parse(styleFormats.Copies + ""));
            }
            // Language must be comma-separated integers, for example "1,2"; a bad value throws and
            // the ticket is not printed.
            int[] lanArray = styleFormats.Language.Split(',').Select(int.Parse).ToArray();

            if (reSend)
            {
                // Set before the format loop so every SetFormat step sees the resend flag.
                order.IsResend = true;
            }
            foreach (SettingPrinterFormats item in styleFormats.Formats)
            {
                // The first step that returns false stops the loop; later steps are not tried.
                if (!SetFormat(printerObj, item, order, lanArray))
                {
                    isOK = false;
                    break;
                }
            }
            if (isOK)
            {
                printerObj.Finish();
            }
            else
            {
                // When a step fails, Finish is skipped and the printer object is disposed instead.
                printerObj.Dispose();
            }
        }
    }
}
