/*
 * Prints a checklist for an order using the printer template named by the order's station.
 * Separate 0 prints the whole order on one receipt; Separate 1 prints one receipt per item. Each
 * receipt opens a printer and applies the copy count and language list. It then applies the
 * template's formats in order through SetFormat and finishes the job. All work sits inside one
 * empty catch, so any failure stops printing silently and may leave some receipts already printed.
 */
using PrintCore;
using PrinterCore.Models;
using PrinterCore.Printer.Models;
using System.Collections.Generic;
using System.Linq;
using ralnoTia.Entity.Setting;
using ralnoTia.Models;

namespace ralnoTia.PrintTemplate
{
    public class ChecklistTemplate : BaseTemplate
    {
        public readonly SettingPrinterLists printer;

        public ChecklistTemplate(OrderListModel order, SettingPrinterLists _printer)
        {
            printer = _printer;
            InitialOrder(order);
        }
        private void InitialOrder(OrderListModel order)
        {
            try
            {
                // Without a station or a station template id nothing prints. An id with no
                // matching cached template also returns without printing.
                if (order.Station == null || order.Station.ChecklistTemplate == null) return;
                styleFormats = GlobalCache.SettingListCache.SettingPrinterTemplates.Find(t => t.Id == order.Station.ChecklistTemplate);
                if (styleFormats == null) return;

                // Any Separate value other than 0 or 1 prints nothing.
                if (styleFormats.Separate == 0)
                {
                    PrintReceipt(order);
                }
                if (styleFormats.Separate == 1)
                {
                    // The copy carries Order, Payments, Change and Paid but not Station. One
                    // object is reused, with Items replaced per loop, so an order with 3 items
                    // yields 3 receipts of one item each.
                    OrderListModel separateOrder = new OrderListModel();
                    separateOrder.Order = order.Order;
                    separateOrder.Payments = order.Payments;
                    separateOrder.Change = order.Change;
                    separateOrder.Paid = order.Paid;
                    foreach (var k in order.Items)
                    {
                        separateOrder.Items = new List<Entity.Order.OrderItems>() { k };
                        PrintReceipt(separateOrder);
                    }
                }
            }
            catch { }
        }
        private void PrintReceipt(OrderListModel order)
        {
            if (printer.PaperSize <= 0)
            {
                printer.PaperSize = 80;
            }
            IPrinter myPrinter = PrinterFactory.GetPrinter(printer.PrinterName, printer.Model, (PaperWidth)printer.PaperSize, printer.PaperHeight);
            if (System.Configuration.ConfigurationManager.AppSettings["PrinterContentWarpFix"] != null)
                myPrinter.ContentWarpFix = float.Parse(System.Configuration.ConfigurationManager.AppSettings["PrinterContentWarpFix"]);
            myPrinter.SetCustomFonts(bool.Parse(System.Configuration.ConfigurationManager.AppSettings["customFont"]));
            myPrinter.PrinterTitle = printer.Title;
            myPrinter.PrinterId = printer.Id;
            // The copy count is only sent when above 1 and is narrowed to short.
            if (styleFormats.Copies > 1)
            {
                myPrinter.Copies((short)styleFormats.Copies);
            }
            // Language is a comma-separated list of integers; for example, "1,2" gives [1, 2]. A
            // null or non-numeric entry throws, and InitialOrder's catch swallows it.
            int[] lanList = styleFormats.Language.Split(',').Select(int.Parse).ToArray();
            foreach (var f in styleFormats.Formats)
            {
                SetFormat(myPrinter, f, order, lanList);
            }
            myPrinter.Finish();
        }
    }
}
