/*
 * Prints a voided-item ticket for an order as soon as the object is constructed. The template is
 * not taken from the printer's FormatId: InitialOrder reads the config option titled voidItem,
 * parses its value as the template id and loads that template into styleFormats. It then prints
 * the order once, or one ticket per item when Separate is 1. PrintVoidItemReceipt runs the format
 * steps through SetFormat and finishes only when all of them succeed. Any exception is caught and
 * discarded.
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
    public class OrderItemVoidTemplate : BaseTemplate
    {
        readonly SettingPrinterLists printer;
        public OrderItemVoidTemplate(OrderListModel order, SettingPrinterLists _printer)
        {
            printer = _printer;
            InitialOrder(order);
        }

        private void InitialOrder(OrderListModel order)
        {
            try
            {
                // The title match ignores case by lowering both sides, so VoidItem or VOIDITEM
                // also match; a missing option or a value that is not an unsigned integer throws
                // and nothing prints.
                var configTemplateId = SettingListCache.SettingConfigOptions.Find(c => c.Title.ToLower() == "voidItem".ToLower());
                uint tempateId =uint.Parse(configTemplateId.Value);
                styleFormats = SettingListCache.SettingPrinterTemplates.Find(t => t.Id == tempateId);

                if (styleFormats.Separate == 1)
                {
                    OrderListModel orderModel = new OrderListModel();
                    orderModel.Order = order.Order;
                    orderModel.Payments = order.Payments;
                    orderModel.Change = order.Change;
                    orderModel.Paid = order.Paid;
                    // Only Items changes between tickets; two items give two tickets with the same
                    // order, payments, change and paid values.
                    foreach (var item in order.Items)
                    {
                        orderModel.Items = new List<OrderItems> { item };
                        PrintVoidItemReceipt(orderModel);
                    }
                }
                else
                {
                    PrintVoidItemReceipt(order);
                }
            }
            catch
            {
            }
        }

        private void PrintVoidItemReceipt(OrderListModel order)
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
                printerObj.Copies(short.Parse(styleFormats.Copies + ""));
            }
            int[] lanArray = styleFormats.Language.Split(',').Select(int.Parse).ToArray();

            foreach (var item in styleFormats.Formats)
            {
                // A false from SetFormat stops the loop and leads to Dispose instead of Finish.
                if (!SetFormat(printerObj, item, order,lanArray))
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
