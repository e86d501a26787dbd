/*
 * Prints payment receipts for an order and needs no separate call after the constructor. The
 * template comes from the terminal's FormatId when that is above zero, otherwise from the
 * station's PaymentTemplate. With no template found, nothing prints. The number of copies comes
 * from the template unless the request body carries a nonzero ReceiptCopy. Each copy gets a fresh
 * printer whose PrintTimes is the copy index. With no try/catch, exceptions reach the
 * constructor's caller.
 */
using Newtonsoft.Json.Linq;
using PrintCore;
using System;
using System.Configuration;
using System.Linq;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.User;
using ralnoTia.Extensions;
using ralnoTia.GlobalCache;
using ralnoTia.Models;

namespace ralnoTia.PrintTemplate
{
    public class PaymentReceiptTemplate : BaseTemplate
    {
        #region Print Entity


        public readonly Entity.Setting.SettingPrinterLists printer;

        public readonly Entity.Setting.SettingTerminalLists terminal;
        #endregion


        public PaymentReceiptTemplate(OrderListModel order, Entity.Setting.SettingPrinterLists _printer, Entity.Setting.SettingTerminalLists myTerminalProfile)
        {
            printer = _printer;
            terminal = myTerminalProfile;
            InitialOrder(order);
        }


        private void InitialOrder(OrderListModel order)
        {
            if (terminal != null && terminal.FormatId != null && terminal.FormatId > 0)
            {
                styleFormats = GlobalCache.SettingListCache.SettingPrinterTemplates.Find(t => t.Id == terminal.FormatId);
            }
            else
            {
                // With no terminal format and no station template, the method returns quietly
                // without printing.
                if (order.Station == null || order.Station.PaymentTemplate == null) return;

                styleFormats = GlobalCache.SettingListCache.SettingPrinterTemplates.Find(t => t.Id == order.Station.PaymentTemplate);
            }

            if (styleFormats == null) return;

            int receiptCopy = 0;
            JObject reqBody = order.RequestParams;
            if (reqBody != null)
            {
                // ReceiptCopy is parsed as a byte, so a value outside 0–255 or not numeric throws.
                receiptCopy = reqBody.GetValue("ReceiptCopy") != null ? byte.Parse(reqBody.GetValue("ReceiptCopy").ToString()) : 0;
            }

            // Example: with template Copies 3 and no ReceiptCopy, three receipts print with
            // PrintTimes 0, 1 and 2. With ReceiptCopy 1, one receipt prints.
            int copy = 1;
            if (styleFormats.Copies > 1 && receiptCopy == 0)
            {
                copy = styleFormats.Copies;
            }
            // Languages are parsed once and shared by every copy, and a non-numeric entry throws.
            int[] langs = styleFormats.Language.Split(',').Select(int.Parse).ToArray();

            for (int i = 0; i < copy; i++)
            {
                var _printer = PrinterFactory.GetPrinter(printer.PrinterName, printer.Model,
               (PrintCore.PaperWidth)printer.PaperSize, printer.PaperHeight);

                if (ConfigurationManager.AppSettings["PrinterContentWarpFix"] != null)
                    _printer.ContentWarpFix = float.Parse(ConfigurationManager.AppSettings["PrinterContentWarpFix"]);
                _printer.SetCustomFonts(bool.Parse(ConfigurationManager.AppSettings["customFont"]));
                _printer.PrintTimes = i;

                foreach (var t in styleFormats.Formats) SetFormat(_printer, t, order, langs);
                _printer.Finish();
            }
        }
    }
}
