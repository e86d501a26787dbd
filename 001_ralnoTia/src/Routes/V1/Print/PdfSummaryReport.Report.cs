/*
 * Parses the comma-separated filters and loads the summary data and the station's receipt printer
 * on the calling thread. In the background it then checks that the printer name is a known serial
 * port or print queue before building the print template.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Printing;
using System.Threading.Tasks;
using ralnoTia.Common;
using ralnoTia.Entity.Setting;
using ralnoTia.GlobalCache;
using ralnoTia.Models.Report;
using ralnoTia.PrintTemplate;
using ralnoTia.Service.Reports;

namespace ralnoTia.Routes.V1.Print
{
    public partial class PdfSummaryReport
    {
        /// <summary>
        /// Prints the summary report for the filters in myParam (as the route fills them) on the
        /// receipt printer of station myParam.stationId, as PrintSummaryReport does. The time
        /// window applies to each day when start and end time differ.
        /// </summary>
        private void Report(ReportSummaryModel myParam)
        {
            // An empty field gives null, and "1,2" gives [1, 2]; a non-numeric entry makes Parse
            // throw before anything is loaded.
            short[] paymentMethod = string.IsNullOrEmpty(myParam.paymentMethod) ? null : myParam.paymentMethod.Split(',').Select(n => short.Parse(n)).ToArray();
            // Operators stay strings for the template and are converted to uint only for the
            // query.
            List<string> operators = string.IsNullOrEmpty(myParam.OperatorId) ? null : myParam.OperatorId.Split(',').ToList();
            List<uint> typeFilter = string.IsNullOrEmpty(myParam.typeFilter) ? null : myParam.typeFilter.Split(',').Select(n => uint.Parse(n)).ToList();
            TimeSpan startTime = TimeSpan.Parse(myParam.startTime);
            TimeSpan endTime = TimeSpan.Parse(myParam.endTime);

            // The flag is true only when the times differ; equal times, e.g. 00:00 and 00:00,
            // leave the daily window off.
            var reportData = PaymentReport.Summary(paymentMethod, null, DateTime.Parse(myParam.startDate), DateTime.Parse(myParam.endDate),
                startTime, endTime, startTime != endTime, typeFilter, operators?.Select(n => uint.Parse(n)).ToList(), null);

            SettingStationLists myStation = MySqlORM.DB.Select<SettingStationLists>().Where(s => s.Id == (uint)myParam.stationId).ToOne();
            SettingPrinterLists receiptPrinter = SettingListCache.SettingPrinterLists.Find(p => p.Id == myStation.ReceiptPrinter && p.Type == 1);
            if (receiptPrinter == null)
            {
                throw new InvalidOperationException("No Printer!");
            }

            // The caller returns once the data is loaded; the name check and printing run on a
            // pool thread, and their failures do not reach it.
            Task.Run(() =>
            {
                List<string> printNames = SerialPort.GetPortNames().ToList();
                foreach (PrintQueue printer in new LocalPrintServer().GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections }))
                {
                    printNames.Add(printer.Name);
                }

                // The match ignores case and the configured name's outer spaces; an unknown name
                // prints nothing.
                if (printNames.Any(n => n.ToLower() == receiptPrinter.PrinterName.Trim().ToLower()))
                {
                    new SummaryReportPrintTemplate(reportData, receiptPrinter, myParam, operators);
                }
            });
        }
    }
}
