/*
 * Prints order labels from the template chosen by the printer's FormatId, starting in the
 * constructor. When the template's Separate is 1, InitialOrder prints one label per unit of each
 * item, numbering them across the order; otherwise the whole order prints once. PrintLabelReceipt
 * builds the printer with the label-specific warp setting, applies copies and languages, and runs
 * the template's format steps through SetFormat. It calls Finish only if all steps succeed. Any
 * exception is caught and discarded.
 */
using PrintCore;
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
    public class LabelTemplate : BaseTemplate
    {
        readonly SettingPrinterLists printer;
        public LabelTemplate(OrderListModel order, SettingPrinterLists _printer)
        {
            printer = _printer;
            InitialOrder(order);
        }

        private void InitialOrder(OrderListModel order)
        {
            try
            {
                styleFormats = SettingListCache.SettingPrinterTemplates.Find(t => t.Id == printer.FormatId);

                if (styleFormats.Separate == 1)
                {
                    OrderListModel orderModel = new OrderListModel();
                    orderModel.Order = order.Order;
                    orderModel.Payments = order.Payments;
                    orderModel.Change = order.Change;
                    orderModel.Paid = order.Paid;
                    orderModel.IsSepareteOrder = true;

                    // SepareteOrderTotal is the sum of all quantities, and SepareteOrderNumber
                    // counts up across items: items with quantities 2 and 1 give a total of 3 and
                    // labels numbered 1 and 2 for the first item and 3 for the second.
                    orderModel.SepareteOrderTotal = order.Items.Sum(o => o.Quantity);
                    int i=0;
                    foreach (var item in order.Items)
                    {
                        for (int j = 1; j <= item.Quantity; j++)
                        {
                            i++;
                            orderModel.SepareteOrderNumber = i;
                            // Items holds only the current item, so the same item prints once per
                            // unit of its quantity.
                            orderModel.Items = new List<OrderItems> { item };
                            PrintLabelReceipt(orderModel);
                        }
                    }
                }
                else
                {
                    PrintLabelReceipt(order);
                }
            }
            catch
            {
            }
        }

        private void PrintLabelReceipt(OrderListModel order)
        {
            bool isOK = true;
            if (printer.PaperSize <= 0)
            {
                printer.PaperSize = 80;
            }
            // PaperSize is passed without the PaperWidth cast the other templates use, and the
            // warp fix comes from LabelPrinterContentWarpFix rather than PrinterContentWarpFix.
            IPrinter printerObj = PrintCore.PrinterFactory.GetPrinter(printer.PrinterName, printer.Model, printer.PaperSize, printer.PaperHeight);
            if (ConfigurationManager.AppSettings["LabelPrinterContentWarpFix"] != null)
                printerObj.ContentWarpFix = float.Parse(ConfigurationManager.AppSettings["LabelPrinterContentWarpFix"]);

            printerObj.SetCustomFonts(bool.Parse(ConfigurationManager.AppSettings["customFont"]));
            printerObj.PrinterTitle = printer.Title;
            printerObj.PrinterId = printer.Id;
            if (styleFormats.Copies > 1)
            {
                printerObj.Copies(short.Parse(styleFormats.Copies + ""));
            }
            int[] lanArray = styleFormats.Language.Split(',').Select(int.Parse).ToArray();

            foreach (var item in styleFormats.Formats)
            {
                // Stops at the first step returning false; the printer is then disposed instead of
                // finished.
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
                printerObj.Dispose();
            }
        }
    }
}
