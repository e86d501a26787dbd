/*
 * Runs a background loop that, when enabled in configuration, checks every 30 seconds whether the
 * stored batch time has passed and, if so, closes the batch on each configured terminal. The
 * constructor reads the auto_batch flag and the AutoPrintAfterBatch option, then starts
 * StartBatchThread as a long-running task. Each pass moves the batch time forward before closing
 * any terminal. When the print option is on, it prints a batch report on the master station's
 * receipt printer. It stores a notification row only for terminals whose close failed.
 */
using System;
using System.Configuration;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using uServe.Utils;
using ralnoTia.BLL;
using ralnoTia.Common;
using ralnoTia.Enum.SettingEnum;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.GlobalCache;
using Local = ralnoTia.Common;
namespace ralnoTia.Service
{
    public class AutoBatch
    {
        /// <summary>
        /// Looked up once in the constructor; stays null when no setting has that title, and then
        /// no report is ever printed.
        /// </summary>
        private SettingConfigOptions printBatchOption;
        private CancellationTokenSource cts;

        public AutoBatch()
        {
            try
            {
                // A missing or non-boolean auto_batch value makes bool.Parse throw; the catch
                // below logs it and no loop is started.
                bool auBatch = bool.Parse(ConfigurationManager.AppSettings["auto_batch"]);

                if (auBatch == false)
                    return;

                // Both sides are lowercased, so the title match ignores case.
                printBatchOption = SettingListCache.SettingConfigOptions.Find(o => o.Title.ToLower() == "AutoPrintAfterBatch".ToLower());

                cts = new CancellationTokenSource();
                // StartNew with an async lambda returns a Task<Task>, and Unwrap gives the task
                // for the whole loop. The result is discarded, so the constructor returns at once.
                _ = Task.Factory.StartNew(() => StartBatchThread(), cts.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default).Unwrap();
            }
            catch (Exception ex)
            {
                Logger.Exception("Batch Error:" + ex.Message);
            }
        }

        private async Task StartBatchThread()
        {
            string client_address = ConfigurationManager.AppSettings["client_address"];

            if (client_address.Contains("localhost"))
            {
                var ip = IpHelper.GetLocalIPAddress();

                if (!string.IsNullOrEmpty(ip))
                {
                    client_address = client_address.Replace("localhost", ip);
                }
            }

            int client_port = int.Parse(ConfigurationManager.AppSettings["client_port"]);
        
            var endpoint = client_address + ":" + client_port.ToString();

            // The master station (IsMaster == 1) and its receipt printer are resolved once before
            // the loop, so later changes to them are not seen by it. The printer must also be of
            // the sales-printer type, or it stays null and no report is printed.
            var myStation = MySqlORM.DB.Select<SettingStationLists>().Where(s => s.IsMaster == 1).ToOne();
            var printerReceipt = SettingListCache.SettingPrinterLists.Find(p => p.Id == myStation.ReceiptPrinter && p.Type == (int)EnumSettingDataType.SettingPrinterType.SALESPRINTER);

            while (true)
            {
                try
                {
                    Logger.Exception("Read Batch Time");

                    // Only the first SettingTickets row is read; its BatchTime is the next
                    // scheduled close.
                    var ticket = MySqlORM.DB.Select<SettingTickets>().ToOne();

                    if (DateTime.Compare(DateTime.Now, ticket.BatchTime) > 0)
                    {
                        Logger.Exception("Reached Batch Time");

                        // The new time is BatchTime plus the whole elapsed days plus one, which
                        // always lands after now. With BatchTime yesterday 23:00 and now today
                        // 23:30, d3.Days is 1 and the next time is tomorrow 23:00. It is written
                        // before any terminal is closed, so a failure below does not make the next
                        // pass close again.
                        TimeSpan d3 = DateTime.Now.Subtract(ticket.BatchTime);

                        MySqlORM.DB.Update<SettingTickets>(ticket.Id)
                            .Set(t => t.BatchTime == ticket.BatchTime.AddDays((double)(d3.Days + 1)))
                            .ExecuteAffrows();

                        var terminals = MySqlORM.DB.Select<SettingTerminalLists>().ToList();

                        foreach (var terminal in terminals)
                        {
                            var batchNotifcation = new BatchNotifications();

                            batchNotifcation.TerminalName = terminal.Name;

                            try
                            {
                                Logger.Exception("Start Batch");
                                // A BatchId of zero skips printing but still leaves code "0", so
                                // it is treated like a success.
                                var result = await BTerminal.CloseBatch("0", (uint)terminal.Id);
                                batchNotifcation.BatchId = result.BatchId;
                                batchNotifcation.IsRead = 0;
                                batchNotifcation.Code = "0";

                                Logger.Exception("Batch Id:" + result.BatchId);
                                if (result.BatchId != 0)
                                {
                                    Logger.Exception("Start Print Batch report");

                                    if (printerReceipt != null && printBatchOption != null && printBatchOption.Status == 1)
                                    {
                                        Logger.Exception("Print Batch");
                                        BPrintBatch.PrintBatchReport(result.BatchId.ToString(), printerReceipt);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any failure sets code 10001 and the message, which makes the
                                // finally block store the notification.
                                batchNotifcation.Code = "10001";
                                batchNotifcation.Message = ex.Message;

                                Logger.Exception("Batch Error:" + ex.Message);
                            }
                            finally
                            {
                                // Closes with code "0" are not stored; only failed ones are
                                // inserted or updated.
                                if (batchNotifcation.Code != "0")
                                    Local.MySqlORM.DB.GetRepository<BatchNotifications>().InsertOrUpdate(batchNotifcation);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Exception("Batch Error:" + ex.Message);
                }

                // The delay sits outside the try, so the 30-second wait follows every pass,
                // including failed ones.
                await Task.Delay(TimeSpan.FromSeconds(30), cts.Token);
            }
        }
    }
}
