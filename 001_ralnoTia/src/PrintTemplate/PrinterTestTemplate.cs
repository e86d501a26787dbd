/*
 * Prints a page showing only the given printer name, using the factory's default model and paper
 * settings. The whole print happens inside the constructor.
 */
using PrintCore;
using System.Configuration;
using System.Drawing;

namespace ralnoTia.PrintTemplate
{
    public class PrinterTestTemplate : BaseTemplate
    {
        private string printer;
        public PrinterTestTemplate(string _printer)
        {
            printer = _printer;
            // Unlike the other templates, this one sets no custom fonts or paper size.
            IPrinter printDocument = PrinterFactory.GetPrinter(printer);
            if (ConfigurationManager.AppSettings["PrinterContentWarpFix"] != null)
                printDocument.ContentWarpFix = float.Parse(ConfigurationManager.AppSettings["PrinterContentWarpFix"]);
            printDocument.NewRow();
            printDocument.PrintText(printer, PrinterCore.Printer.Models.FontSize.FontUSmall, StringAlignment.Near);
            printDocument.NewRow();
            printDocument.Finish();
        }
    }
}
