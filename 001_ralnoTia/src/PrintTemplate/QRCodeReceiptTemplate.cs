/*
 * Prints a receipt for an order using the printer template selected by the printer's FormatId. The
 * template's Separate flag chooses between one receipt for the whole order and one receipt per
 * item. PrintReceipt opens a new printer document for each receipt. It works out the copy count
 * from order-type settings, the template's copy count and the order's print flag. It then renders
 * each template format entry and finishes the document.
 */
using PrintCore;
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Linq;
using ralnoTia.GlobalCache;
using ralnoTia.Models;
using uServe.Utils;

namespace ralnoTia.PrintTemplate
{
    public class QRCodeReceiptTemplate : BaseTemplate
    {
        /// <summary>
        /// A default paper size of 80 is written into this object when its size is unset.
        /// </summary>
        public readonly ralnoTia.Entity.Setting.SettingPrinterLists printer;
        public QRCodeReceiptTemplate(OrderListModel order, ralnoTia.Entity.Setting.SettingPrinterLists _printer)
        {
            printer = _printer;
            InitialOrder(order);
        }

        private void InitialOrder(OrderListModel order)
        {
            try
            {
                // If no template matches, styleFormats is null, and the logged exception means
                // nothing prints.
                styleFormats = SettingListCache.SettingPrinterTemplates.Find(t => t.Id == printer.FormatId);//获取打印格式样式
                // Separate values other than 0 and 1 print nothing.
                if (styleFormats.Separate == 0)
                {
                    PrintReceipt(order);
                }

                if (styleFormats.Separate == 1)
                {
                    // One OrderListModel is reused for every item. Only Items is replaced before
                    // each call, so each receipt has the order's totals and payments but a single
                    // item.
                    OrderListModel orderNew = new OrderListModel();
                    orderNew.Order = order.Order;
                    orderNew.Payments = order.Payments;
                    orderNew.Change = order.Change;
                    orderNew.Paid = order.Paid;
                    foreach (ralnoTia.Entity.Order.OrderItems item in order.Items)
                    {
                        orderNew.Items = new List<ralnoTia.Entity.Order.OrderItems>() { item };
                        PrintReceipt(orderNew);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }
        private void PrintReceipt(OrderListModel order)
        {
            if (printer.PaperSize <= 0)
            {
                printer.PaperSize = 80;
            }
            IPrinter printDocument = PrinterFactory.GetPrinter(printer.PrinterName, printer.Model, (PaperWidth)printer.PaperSize, printer.PaperHeight);
            if (ConfigurationManager.AppSettings["PrinterContentWarpFix"] != null)
                printDocument.ContentWarpFix = float.Parse(ConfigurationManager.AppSettings["PrinterContentWarpFix"]);
            printDocument.SetCustomFonts(bool.Parse(ConfigurationManager.AppSettings["customFont"]));
            // Copies add up from sources. The order-type setting matching OrderType 1 to 5 comes
            // first. The template's count follows only when it exceeds 1. Example: OrderType 1,
            // dineInCount "2", template Copies 3 gives 5.
            int copies = 0;
            try
            {
                if (order.Order.OrderType == 1)
                {
                    // A missing setting makes Find return null, and a non-numeric value fails
                    // int.Parse. Either way the catch below drops only the order-type
                    // contribution.
                    copies += int.Parse(SettingListCache.SettingConfigOptions.Find(o => o.Title.ToLower() == "dineInCount".ToLower()).Value);
                }
                if (order.Order.OrderType == 2)
                {
                    copies += int.Parse(SettingListCache.SettingConfigOptions.Find(o => o.Title.ToLower() == "toGoCount".ToLower()).Value);
                }
                if (order.Order.OrderType == 3)
                {
                    copies += int.Parse(SettingListCache.SettingConfigOptions.Find(o => o.Title.ToLower() == "pickUpCount".ToLower()).Value);
                }
                if (order.Order.OrderType == 4)
                {
                    copies += int.Parse(SettingListCache.SettingConfigOptions.Find(o => o.Title.ToLower() == "deliveryCount".ToLower()).Value);
                }
                if (order.Order.OrderType == 5)
                {
                    copies += int.Parse(SettingListCache.SettingConfigOptions.Find(o => o.Title.ToLower() == "walkInCount".ToLower()).Value);
                }
            }
            catch 
            {

                
            }
            if (styleFormats.Copies > 1)
            {
                copies += styleFormats.Copies;
            }
            // A positive Print value forces a single copy, replacing the count from the settings.
            if (order.Order.Print > 0)
            {
                copies = 1;
            }
            // The printer is told about copies only when more than one is wanted.
            if (copies > 1)
            {
                printDocument.Copies((short)copies);
            }
            // Orders whose PaymentType is not 1 still get one receipt when the settings gave zero.
            // This runs after the copies call, so the printer is not told about it.
            if (order.PaymentType != 1 && copies == 0)
            {
                copies = 1;
            }

            // With no copies, the document is disposed without printing.
            if (copies == 0)
            {
                printDocument.Dispose();
                return;
            }

            // Language holds comma-separated integer ids. A non-numeric id throws and is logged by
            // InitialOrder, so no receipt prints.
            int[] languages = styleFormats.Language.Split(',').Select(int.Parse).ToArray();
            foreach (ralnoTia.Entity.Setting.SettingPrinterFormats item in styleFormats.Formats)
            {
                SetFormat(printDocument, item, order, languages);
            }
            printDocument.Finish();
        }


    }


}
