/*
 * Prints a void ticket for an order as soon as the object is constructed, using the template whose
 * id is stored in the config option titled voidOrder rather than the printer's FormatId.
 * InitialOrder loads that template into styleFormats and prints the order once, or one ticket per
 * item when Separate is 1. PrintKitchenReceipt builds the printer, applies copies and languages
 * from the template and runs each format step through SetFormat. It calls Finish only if every
 * step succeeds. Any exception is caught and discarded.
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
    public class OrderVoidTemplate : BaseTemplate
    {
        readonly SettingPrinterLists printer;
        public OrderVoidTemplate(OrderListModel order, SettingPrinterLists _printer)
        {
            printer = _printer;
            InitialOrder(order);
        }

        private void InitialOrder(OrderListModel order)
        {
            try
            {
                // Case is ignored by lowering both titles; if no option matches or its value does
                // not parse as a uint, the exception is swallowed by the catch below and no ticket
                // prints.
                var configTemplateId = SettingListCache.SettingConfigOptions.Find(c => c.Title.ToLower() == "voidOrder".ToLower());
                uint tempateId =uint.Parse( configTemplateId.Value);
                styleFormats = SettingListCache.SettingPrinterTemplates.Find(t => t.Id == tempateId);

                if (styleFormats.Separate == 1)
                {
                    OrderListModel orderModel = new OrderListModel();
                    orderModel.Order = order.Order;
                    orderModel.Payments = order.Payments;
                    orderModel.Change = order.Change;
                    orderModel.Paid = order.Paid;
                    foreach (var item in order.Items)
                    {
                        // Each ticket carries one item while the order-level values stay the same;
                        // an order with four items prints four tickets.
                        orderModel.Items = new List<OrderItems> { item };
                        PrintKitchenReceipt(orderModel);
                    }
                }
                else
                {
                    PrintKitchenReceipt(order);
                }
            }
            catch
            {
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
                printerObj.Copies(short.Parse(styleFormats.Copies + ""));
            }
            // Language must be comma-separated integers such as "1,2"; the parsed array goes to
            // every SetFormat call.
            int[] lanArray = styleFormats.Language.Split(',').Select(int.Parse).ToArray();

            foreach (var item in styleFormats.Formats)
            {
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
