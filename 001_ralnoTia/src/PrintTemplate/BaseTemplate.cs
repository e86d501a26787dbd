/*
 * Renders single layout elements onto an IPrinter from one SettingPrinterFormats record: styled
 * text, an image file, a blank row, single or double rules, a barcode and a QR code. The format's
 * numeric Fontsize, Alignment and Fontstyle fields are cast straight to the printer enums. Text,
 * image and QR elements are skipped when Notes is empty. Image, QR and note-based barcode printing
 * swallow any exception, so a bad element is silently left out. The barcode and QR methods issue
 * no NewRow; the others end with one.
 */
using PrintCore;
using PrinterCore.Models;
using PrinterCore.Printer.Models;
using System;
using System.Configuration;
using System.Drawing;
using System.IO;
using ralnoTia.Entity.Setting;
using ralnoTia.Models;

namespace ralnoTia.PrintTemplate
{
    public partial class BaseTemplate
    {
        /// <summary>
        /// A C# enum cast does no range check, so a stored number outside the enum's defined values
        /// passes through unchanged to the printer.
        /// </summary>
        public void TextFormat(IPrinter myPrinter, SettingPrinterFormats format)
        {
            if (!string.IsNullOrEmpty(format.Notes))
            {
                TextStyle textStyle = new TextStyle();
                textStyle.FontSize = (FontSize)format.Fontsize;
                textStyle.StringAlignment = (System.Drawing.StringAlignment)format.Alignment;
                textStyle.Width = format.Width;
                textStyle.Offset = format.Offset;
                textStyle.FontStyle = (FontStyle)format.Fontstyle;
                textStyle.Height = format.Height;
                myPrinter.PrintText(format.Notes, textStyle);
                myPrinter.NewRow();
            }

        }
        public void ImageFormat(IPrinter myPrinter, SettingPrinterFormats format)
        {
            if (!string.IsNullOrEmpty(format.Notes))
            {
                try
                {
                    // The path is the app base directory, then the "fileFolder" app setting, then
                    // Notes with forward slashes turned into backslashes. For example, Notes
                    // "logo/a.png" becomes base\folder\logo\a.png. A missing setting or file
                    // throws here and is swallowed by the empty catch.
                    var baseFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["fileFolder"]);
                    var path = Path.Combine(baseFolder, format.Notes.Replace("/", @"\"));
                    myPrinter.PrintImage(Image.FromFile(path), (System.Drawing.StringAlignment)format.Alignment);
                    myPrinter.NewRow();
                }
                catch { }
            }

        }
        /// <summary>
        /// Notes is ignored. A single space is printed so that the format's font size and height
        /// alone decide how tall the blank gap is.
        /// </summary>
        public void SpaceFormat(IPrinter myPrinter, SettingPrinterFormats format)
        {
            TextStyle textStyle = new TextStyle();
            textStyle.FontSize = (FontSize)format.Fontsize;
            textStyle.StringAlignment = (System.Drawing.StringAlignment)format.Alignment;
            textStyle.Width = format.Width;
            textStyle.Offset = format.Offset;
            textStyle.FontStyle = (FontStyle)format.Fontstyle;
            textStyle.Height = format.Height;
            myPrinter.PrintText(" ", textStyle);
            myPrinter.NewRow();
        }
        /// <summary>
        /// The format argument is not read; the rule is always drawn in the small font.
        /// </summary>
        public void DoubleLine(IPrinter myPrinter, SettingPrinterFormats format)
        {
            myPrinter.PrintDoubleLine(FontSize.S);
            myPrinter.NewRow();
        }
        public void SingleLine(IPrinter myPrinter, SettingPrinterFormats format)
        {
            myPrinter.PrintLine(FontSize.S);
            myPrinter.NewRow();
        }
        public void BarCode(IPrinter myPrinter, SettingPrinterFormats format, OrderListModel orderEntity)
        {
            // With no Order there is nothing to encode, so nothing is printed even when Notes
            // holds a value.
            if (orderEntity.Order == null)
                return;
            if (!string.IsNullOrEmpty(format.Notes))
            {
                try
                {

                    myPrinter.BarCode(format.Notes, (System.Drawing.StringAlignment)format.Alignment);
                }
                catch { }
            }
            else
            {
                // Falls back to the order Id as text. Unlike the Notes branch, this call has no
                // catch, so a failure propagates to the caller.
                myPrinter.BarCode(orderEntity.Order.Id.ToString(), (System.Drawing.StringAlignment)format.Alignment);
            }
        }

        /// <summary>
        /// 打印QR码
        /// </summary>
        public void QRCode(IPrinter myPrinter, SettingPrinterFormats format)
        {
            // Nothing is printed for empty Notes. The module size is fixed at Module4 whatever the
            // format says.
            if (!string.IsNullOrEmpty(format.Notes))
            {
                try
                {

                    myPrinter.QRCode(format.Notes, QRCodeType.Module4, (System.Drawing.StringAlignment)format.Alignment);
                }
                catch { }
            }
        }
    }
}
