using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Printing;
using System.Text;
using System.Text.RegularExpressions;
using PrinterCore.Models;
using PrinterCore.Printer.Models;

namespace PrintCore
{
    /// <summary>Paper width in millimetres; any width can be cast from int, and 0 or less means 80 mm.</summary>
    public enum PaperWidth { Paper58 = 58, Paper76 = 76, Paper80 = 80 }

    /// <summary>
    /// A receipt being built row by row. Texts are placed in the current row in a box that starts
    /// at <c>topIndex</c> (plus <c>yOffset</c>) and is <c>leftIndex</c> wide, both fractions of the
    /// paper width; NewRow prints the row. Finish sends the job, Dispose drops it.
    /// </summary>
    public interface IPrinter : IDisposable
    {
        /// <summary>Factor on the printable width used for layout and wrapping (0 = 1).</summary>
        float ContentWarpFix { get; set; }
        /// <summary>Zero-based copy index, set by callers that print each copy themselves.</summary>
        int PrintTimes { get; set; }
        /// <summary>Used as the print job's name.</summary>
        string PrinterTitle { get; set; }
        uint PrinterId { get; set; }
        /// <summary>true: text goes in the printer's Chinese (GBK double-byte) mode; false: code page 437.</summary>
        void SetCustomFonts(bool custom);
        void Copies(short copies);
        void NewRow();
        /// <summary>Prints the row, then feeds <paramref name="extra"/> more dots.</summary>
        void NewRow(int extra);
        /// <summary>Text wrapped inside its box; <paramref name="font"/> is ignored (the printer's own fonts are used).</summary>
        void PrintText(string text, FontSize size, StringAlignment alignment = StringAlignment.Near, float leftIndex = 1, float topIndex = 0,
            FontStyle style = FontStyle.Regular, object font = null, float yOffset = 0);
        void PrintText(string text, TextStyle style);
        /// <summary>Text cut at the end of its box.</summary>
        void PrintTextNoWrap(string text, FontSize size = FontSize.Regular, StringAlignment alignment = StringAlignment.Near, float leftIndex = 1,
            float topIndex = 0, FontStyle style = FontStyle.Regular, float yOffset = 0);
        void PrintLineNoWrap(string text, FontSize size, StringAlignment alignment = StringAlignment.Near, float leftIndex = 1, float topIndex = 0);
        void PrintLine(FontSize size = FontSize.Regular);
        void PrintDoubleLine(FontSize size = FontSize.Regular);
        void PrintDottedLine(FontSize size = FontSize.Regular);
        void PrintImage(Image image, StringAlignment alignment);
        void BarCode(string data, StringAlignment alignment);
        void QRCode(string data, QRCodeType type, StringAlignment alignment);
        /// <summary>Lays out what is left, renders ESC/POS and sends it (Copies times) to the printer.</summary>
        void Finish();
    }

    public static class PrinterFactory
    {
        public static IPrinter GetPrinter(string printerName) => new Printer(printerName, 0, 0);

        public static IPrinter GetPrinter(string printerName, string model, PaperWidth paperWidth, int paperHeight) =>
            new Printer(printerName, (int)paperWidth, paperHeight) { Model = model };

        public static IPrinter GetPrinter(string printerName, string model, int paperWidth, int paperHeight) =>
            new Printer(printerName, paperWidth, paperHeight) { Model = model };
    }

    /// <summary>
    /// ESC/POS printer addressed by name: a serial port (COMn, /dev/tty*) gets the bytes directly,
    /// any other name is a print queue of the local print server and gets them as a raw job.
    /// Paper of W mm has (W - 8) * 8 printable dots (576 on 80 mm): 48 columns in the normal font
    /// (12 dots), 64 in the small one (9 dots).
    /// </summary>
    public class Printer : IPrinter
    {
        private class Item { public string Text; public FontSize Size; public StringAlignment Align; public float Width, Offset; public FontStyle Style; public bool Wrap; }

        private static readonly Encoding Cp437, Gbk;
        private readonly List<Item> row = new List<Item>();
        private readonly MemoryStream body = new MemoryStream();
        private short copies = 1;
        private bool chinese, closed;

        static Printer()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Cp437 = Encoding.GetEncoding(437, EncoderFallback.ReplacementFallback, DecoderFallback.ReplacementFallback);
            Gbk = Encoding.GetEncoding(936);
        }

        public Printer(string printerName, int paperWidth, int paperHeight)
        {
            Name = (printerName ?? "").Trim();
            PaperWidth = paperWidth > 0 ? paperWidth : 80;
            PaperHeight = paperHeight;
        }

        public string Name { get; }
        public string Model { get; set; }
        public int PaperWidth { get; }
        /// <summary>Kept for label stock; a roll simply grows.</summary>
        public int PaperHeight { get; }
        public float ContentWarpFix { get; set; }
        public int PrintTimes { get; set; }
        public string PrinterTitle { get; set; }
        public uint PrinterId { get; set; }

        private int Dots => (int)(Math.Max(PaperWidth - 8, 12) * 8 * (ContentWarpFix > 0 ? ContentWarpFix : 1));

        public void SetCustomFonts(bool custom) => chinese = custom;

        public void Copies(short n) => copies = Math.Max((short)1, n);

        public void NewRow()
        {
            if (row.Count == 0) Write(0x0A); else FlushRow();
        }

        public void NewRow(int extra)
        {
            if (row.Count > 0) FlushRow();
            for (; extra > 0; extra -= 255) Write(0x1B, 0x4A, (byte)Math.Min(extra, 255));
        }

        public void PrintText(string text, FontSize size, StringAlignment alignment = StringAlignment.Near, float leftIndex = 1, float topIndex = 0,
            FontStyle style = FontStyle.Regular, object font = null, float yOffset = 0) =>
            Add(text, size, alignment, leftIndex, topIndex + yOffset, style, true);

        public void PrintText(string text, TextStyle style) =>
            Add(text, style.FontSize, style.StringAlignment, style.Width, style.Offset, style.FontStyle, true);

        public void PrintTextNoWrap(string text, FontSize size = FontSize.Regular, StringAlignment alignment = StringAlignment.Near, float leftIndex = 1,
            float topIndex = 0, FontStyle style = FontStyle.Regular, float yOffset = 0) =>
            Add(text, size, alignment, leftIndex, topIndex + yOffset, style, false);

        public void PrintLineNoWrap(string text, FontSize size, StringAlignment alignment = StringAlignment.Near, float leftIndex = 1, float topIndex = 0) =>
            Add(text, size, alignment, leftIndex, topIndex, FontStyle.Regular, false);

        public void PrintLine(FontSize size = FontSize.Regular) => Rule('-', size);

        public void PrintDoubleLine(FontSize size = FontSize.Regular) => Rule('=', size);

        public void PrintDottedLine(FontSize size = FontSize.Regular) => Rule('.', size);

        /// <summary>The image scaled down to the paper width, in black and white (GS v 0).</summary>
        public void PrintImage(Image image, StringAlignment alignment)
        {
            int w = Math.Min(image.Width, Dots), h = Math.Max(1, image.Height * w / image.Width), bw = (w + 7) / 8;
            var data = new byte[bw * h];
            using (var bmp = new Bitmap(image, w, h))
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                    {
                        Color c = bmp.GetPixel(x, y);
                        if (c.A > 127 && c.R * 299 + c.G * 587 + c.B * 114 < 128000) data[y * bw + x / 8] |= (byte)(0x80 >> (x % 8));
                    }
            Block(alignment, new byte[] { 0x1D, 0x76, 0x30, 0, (byte)bw, (byte)(bw >> 8), (byte)h, (byte)(h >> 8) }.Concat(data).ToArray());
        }

        /// <summary>CODE128 (code set B) with its text underneath.</summary>
        public void BarCode(string data, StringAlignment alignment)
        {
            byte[] code = Encoding.ASCII.GetBytes("{B" + data);
            Block(alignment, new byte[] { 0x1D, 0x68, 80, 0x1D, 0x77, 2, 0x1D, 0x48, 2, 0x1D, 0x6B, 73, (byte)code.Length }.Concat(code).ToArray());
        }

        /// <summary>QR code (model 2, error correction M) printed by the printer itself (GS ( k).</summary>
        public void QRCode(string data, QRCodeType type, StringAlignment alignment)
        {
            byte[] d = Encoding.UTF8.GetBytes(data ?? "");
            int n = d.Length + 3;
            Block(alignment, new byte[] { 0x1D, 0x28, 0x6B, 4, 0, 0x31, 0x41, 0x32, 0, 0x1D, 0x28, 0x6B, 3, 0, 0x31, 0x43, (byte)type,
                0x1D, 0x28, 0x6B, 3, 0, 0x31, 0x45, 0x31, 0x1D, 0x28, 0x6B, (byte)n, (byte)(n >> 8), 0x31, 0x50, 0x30 }
                .Concat(d).Concat(new byte[] { 0x1D, 0x28, 0x6B, 3, 0, 0x31, 0x51, 0x30 }).ToArray());
        }

        public void Finish()
        {
            if (closed) return;
            if (row.Count > 0) FlushRow();
            closed = true;
            byte[] init = chinese ? new byte[] { 0x1B, 0x40, 0x1C, 0x26 } : new byte[] { 0x1B, 0x40, 0x1C, 0x2E, 0x1B, 0x74, 0 };
            byte[] page = init.Concat(body.ToArray()).Concat(new byte[] { 0x1D, 0x56, 66, 0 }).ToArray();
            Send(Name, string.IsNullOrEmpty(PrinterTitle) ? "Receipt" : PrinterTitle, Enumerable.Repeat(page, copies).SelectMany(p => p).ToArray());
        }

        public void Dispose()
        {
            closed = true;
            row.Clear();
        }

        /// <summary>Kicks the cash drawer on pin 2 (ESC p).</summary>
        public void OpenDrawer() => Send(Name, "Cash drawer", new byte[] { 0x1B, 0x70, 0, 25, 250 });

        /// <summary>Sends raw bytes to a serial port or, by name, to a print queue of the local print server.</summary>
        public static void Send(string printerName, string jobName, byte[] data)
        {
            if (Regex.IsMatch(printerName, @"^(COM\d+|/dev/tty.*)$", RegexOptions.IgnoreCase))
            {
                using (var port = new SerialPort(printerName, 9600) { WriteTimeout = 10000 })
                {
                    port.Open();
                    port.Write(data, 0, data.Length);
                    port.BaseStream.Flush();
                }
                return;
            }
            PrintQueue queue = new LocalPrintServer().GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections })
                .FirstOrDefault(q => q.Name == printerName) ?? throw new InvalidOperationException("No printer named " + printerName);
            using (PrintSystemJobInfo job = queue.AddJob(jobName))
            {
                job.JobStream.Write(data, 0, data.Length);
                job.JobStream.Close();
            }
        }

        private void Add(string text, FontSize size, StringAlignment align, float width, float offset, FontStyle style, bool wrap) =>
            row.Add(new Item { Text = text ?? "", Size = size, Align = align, Width = width, Offset = offset, Style = style, Wrap = wrap });

        private void Rule(char c, FontSize size) => Add(new string(c, Dots / CellWidth(size)), size, StringAlignment.Near, 1, 0, FontStyle.Regular, false);

        private void Block(StringAlignment alignment, byte[] data)
        {
            if (row.Count > 0) FlushRow();
            Write(0x1B, 0x61, (byte)alignment);
            Write(data);
            Write(0x0A, 0x1B, 0x61, 0);
        }

        /// <summary>Font B below 9 pt; double height from 14 pt, double size from 20, triple from 28.</summary>
        private static (bool small, int w, int h) Style(FontSize size)
        {
            int pt = (int)size;
            return pt < 9 ? (true, 1, 1) : pt < 14 ? (false, 1, 1) : pt < 20 ? (false, 1, 2) : pt < 28 ? (false, 2, 2) : (false, 3, 3);
        }

        private static int CellWidth(FontSize size)
        {
            var s = Style(size);
            return (s.small ? 9 : 12) * s.w;
        }

        private int Cells(char c) => chinese && c > 0x7F ? 2 : 1;

        private int Cells(string s) => s.Sum(Cells);

        /// <summary>How many leading characters of s fit in max cells (at least one).</summary>
        private int Fit(string s, int max)
        {
            int i = 0;
            for (int cells = 0; i < s.Length && cells + Cells(s[i]) <= max; i++) cells += Cells(s[i]);
            return Math.Max(i, Math.Min(1, s.Length));
        }

        private List<string> Lines(string text, int max, bool wrap)
        {
            var lines = new List<string>();
            foreach (string para in text.Replace("\r", "").Split('\n'))
            {
                string rest = para;
                do
                {
                    int n = Fit(rest, max);
                    if (!wrap) { lines.Add(rest.Substring(0, n)); break; }
                    int space = n < rest.Length ? rest.LastIndexOf(' ', n) : -1;
                    if (space > 0) n = space;
                    lines.Add(rest.Substring(0, n).TrimEnd());
                    rest = rest.Substring(n).TrimStart();
                } while (rest.Length > 0);
            }
            return lines;
        }

        /// <summary>Prints the current row: each text in its box, line by line, placed with spaces.</summary>
        private void FlushRow()
        {
            int dots = Dots;
            var laid = row.Select(it =>
            {
                int cell = CellWidth(it.Size), x0 = (int)(Math.Clamp(it.Offset, 0f, 1f) * dots);
                int box = Math.Max(cell, Math.Min((int)((it.Width <= 0 || it.Width > 1 ? 1 : it.Width) * dots), dots - x0));
                return (it, cell, x0, box, lines: Lines(it.Text, box / cell, it.Wrap));
            }).ToList();
            row.Clear();
            int count = laid.Max(l => l.lines.Count);
            for (int k = 0; k < count; k++)
            {
                int cursor = 0;
                var pieces = laid.Where(l => k < l.lines.Count).Select(l =>
                {
                    string t = l.lines[k];
                    int w = Cells(t) * l.cell;
                    int x = l.it.Align == StringAlignment.Center ? l.x0 + (l.box - w) / 2 : l.it.Align == StringAlignment.Far ? l.x0 + l.box - w : l.x0;
                    return (l.it, t, w, x);
                }).OrderBy(p => p.x);
                foreach (var p in pieces)
                {
                    var s = Style(p.it.Size);
                    int baseCell = s.small ? 9 : 12, pad = Math.Max(0, p.x - cursor) / baseCell;
                    Write(0x1B, 0x4D, (byte)(s.small ? 1 : 0), 0x1D, 0x21, 0);
                    Write(Cp437.GetBytes(new string(' ', pad)));
                    cursor += pad * baseCell;
                    Write(0x1D, 0x21, (byte)((s.w - 1) << 4 | (s.h - 1)), 0x1B, 0x45, (byte)(p.it.Style.HasFlag(FontStyle.Bold) ? 1 : 0),
                        0x1B, 0x2D, (byte)(p.it.Style.HasFlag(FontStyle.Underline) ? 1 : 0));
                    Write((chinese ? Gbk : Cp437).GetBytes(p.t));
                    Write(0x1B, 0x45, 0, 0x1B, 0x2D, 0);
                    cursor += p.w;
                }
                Write(0x1D, 0x21, 0, 0x1B, 0x4D, 0, 0x0A);
            }
        }

        private void Write(params byte[] bytes) => body.Write(bytes, 0, bytes.Length);
    }
}
