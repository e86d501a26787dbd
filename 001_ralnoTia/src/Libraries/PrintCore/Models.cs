using System.Drawing;

namespace PrinterCore.Printer.Models
{
    /// <summary>
    /// Text size in points. The templates were written against several namings, so one size has
    /// several names; the layout settings store the number (SettingPrinterFormats.Fontsize).
    /// The printer renders below 9 pt in its small font, 9-13 pt in its normal font, 14-19 pt
    /// double height, 20-27 pt double size and 28 pt or more triple size.
    /// </summary>
    public enum FontSize
    {
        Micro = 7, Tiny = 7,
        Zero = 8, _8 = 8, S = 8, SM = 8, Small = 8, SmallSize = 8, FontUSmall = 8, third = 8,
        _9 = 9, One = 9, ALL = 9, secondary = 9, FontSmall = 9,
        _10 = 10, font10 = 10, Regular = 10, FontNormal = 10,
        Size11 = 11, L = 11,
        Two = 12, FontMedium = 12, FontChinese = 12,
        font13 = 13,
        _14 = 14, font14 = 14,
        Three = 16, LG = 16, Title = 16, title = 16, FontLarge = 16,
        Bold18 = 18,
        XL = 20, _20 = 20, font20 = 20,
        Bold24 = 24,
    }

    /// <summary>QR code module size in printer dots.</summary>
    public enum QRCodeType { Module4 = 4 }
}

namespace PrinterCore.Models
{
    /// <summary>
    /// One text entry of a printer layout. Width and Offset are fractions of the paper width, as
    /// the leftIndex and topIndex of IPrinter.PrintText; Height is kept but not used.
    /// </summary>
    public class TextStyle
    {
        public PrinterCore.Printer.Models.FontSize FontSize { get; set; } = PrinterCore.Printer.Models.FontSize.Regular;
        public StringAlignment StringAlignment { get; set; }
        public FontStyle FontStyle { get; set; }
        public float Width { get; set; } = 1;
        public float Offset { get; set; }
        public float Height { get; set; }
    }
}
