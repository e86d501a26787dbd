/*
 * Loads a batch and its active payments from MySQL, then prints a close-batch report on a
 * background task if the configured receipt printer is found. The database work runs on the
 * caller's thread and its errors are logged, not rethrown. Printer discovery and template
 * construction run on the thread pool, so the method returns before printing starts.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Printing;
using System.Threading.Tasks;
using uServe.Utils;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Models;
using ralnoTia.Models.Report;
using ralnoTia.PrintTemplate;

namespace ralnoTia.BLL
{
    /// <summary>
    /// Batch Print Class
    /// </summary>
    public class BPrintBatch
    {
        public static void PrintBatchReport(string id, SettingPrinterLists receiptPrinter, ReportBatchRequestModel batchRequestModel = null)
        {
            try
            {

                PaymentBatchModel batch = new PaymentBatchModel();
                BatchHistories myBatch = MySqlORM.DB.Select<BatchHistories>().Where(b => b.Id == ulong.Parse(id)).ToOne();
                batch.Batch = myBatch;

                if (batchRequestModel != null)
                    batch.CdpRate = batchRequestModel.CdpRate;

                // An unknown id ends the call quietly: no payments are loaded and nothing is
                // printed.
                if (myBatch == null) return;

                //OrderPayments
                List<OrderPayments> Payments = MySqlORM.DB.Select<OrderPayments>().Where(p => p.BatchId == myBatch.Id).Where(p => p.Status == 1).ToList();
                batch.PaymentList = Payments;

                Task.Run(() =>
                {
                    LocalPrintServer LPServer = new LocalPrintServer();
                    PrintQueueCollection PQueues = LPServer.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });

                    List<string> queuesList = new List<string>();
                    string[] ports = SerialPort.GetPortNames();
                    foreach (var port in ports)
                    {
                        queuesList.Add(port);
                    }

                    foreach (PrintQueue pqExt in PQueues)
                    {
                        queuesList.Add(pqExt.Name);
                    }

                    // Candidates are serial port names, then local and connected queue names. Only
                    // the configured name is trimmed, and both sides are lowercased, so " COM3 "
                    // matches port "COM3".
                    foreach (var printer in queuesList)
                    {
                        if (printer.ToLower() == receiptPrinter.PrinterName.Trim().ToLower())
                        {
                            // The template is built and not kept; a name listed twice, such as a
                            // port and a queue, builds it twice.
                            new CloseBatchTemplate(batch, receiptPrinter);

                        }
                    }
                });

            }
            catch (Exception ex)
            {
                Logger.Exception(ex.Message);
            }
        }

    }
}
