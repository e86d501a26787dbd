/*
 * Closes a card batch, either for offline payments or through a physical payment terminal, and
 * records it as a BatchHistories row. Matching unbatched, completed payments are summed into the
 * batch, and the batch is saved to get its id. The same filter then stamps that id onto
 * OrderPayments and OnlineOrderPayments rows. If cloud sync is enabled, the saved batch is queued
 * for a cloud create.
 */
using FreeSql;
using Payment.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Entity.Sync;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Sync.Clients;
using ralnoTia.Sync.Repositories;
using ralnoTia.Sync.Services;

namespace ralnoTia.BLL
{
    public class BTerminal
    {
        /// <summary>
        /// Rebuilt at the start of every CloseBatch call, so it always uses the repository and
        /// client created there.
        /// </summary>
        private static BatchHistorySyncService _syncService;
        
        /// <summary>
        /// Close pending batch, or close batch by terminal 
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="terminalID"></param>
        /// <returns></returns>
        public static async Task<BatchResponseModel> CloseBatch(string userID, uint terminalID)
        {
            BatchResponseModel myEntity = new BatchResponseModel();
            SettingTerminalLists myTerminalProfile = new SettingTerminalLists();

            var syncRepository = new SyncRepository();
            var cloudClient = new BatchHistoryCloudClient(null, null); 
            _syncService = new BatchHistorySyncService(syncRepository, cloudClient);

            // Terminal id 0 selects the offline path: payments recorded with Terminal -1, of any
            // payment method, are batched without contacting a device. This path saves a batch
            // even when nothing matches, with zero totals and a transaction count of 0.
            if (terminalID == 0)
            {
                //close offline batch
                BatchHistories batch = new BatchHistories();
                List<OrderPayments> result = MySqlORM.DB.Select<OrderPayments>()
                    .Where(o => o.BatchId == 0)
                    .Where(o => o.Terminal == -1)
                    .Where(o => o.Status == 1)
                    .ToList();
                    
                // uint.Parse throws on a non-numeric user id, and here that happens before
                // anything is written.
                batch.OperatorId = uint.Parse(userID);
                batch.StationId = 0;
                batch.TerminalId = 0;
                // Example: payments with Tips 2 and 3, Paid 50 and 30, ApprovedAmount 48 and 30
                // give Tips 5, CreditCard 80, Amount and Total 78, Transaction 2. Only
                // OrderPayments feed these totals.
                batch.Tips = result.Sum(r => r.Tips);
                batch.CreditCard = result.Sum(r => r.Paid);
                batch.Amount = result.Sum(r => r.ApprovedAmount);
                batch.Total = result.Sum(r => r.ApprovedAmount);
                batch.Transaction = result.Count();

                // The saved entity supplies the generated Id that both updates below use, so the
                // insert must come first.
                BatchHistories myBatch = MySqlORM.DB.GetGuidRepository<BatchHistories>().InsertOrUpdate(batch);
                myEntity.BatchId = myBatch.Id;

                MySqlORM.DB.Update<OrderPayments>()
                    .Set(o => o.BatchId == myBatch.Id)
                    .Where(o => o.BatchId == 0)
                    .Where(o => o.Terminal == -1)
                    .Where(o => o.Status == 1)
                    .ExecuteAffrows();

                // Online payments that match the same filter join the batch but are not counted in
                // its totals.
                MySqlORM.DB.Update<OnlineOrderPayments>()
                    .Set(o => o.BatchId == myBatch.Id)
                    .Where(o => o.BatchId == 0)
                    .Where(o => o.Terminal == -1)
                    .Where(o => o.Status == 1)
                    .ExecuteAffrows();

                // Check if cloud sync is enabled BEFORE queuing
                var cloudSettings = MySqlORM.DB.Select<SystemCloudSettings>().First();

                // A missing settings row counts as disabled, so nothing is queued.
                if (cloudSettings != null && cloudSettings.CloudSyncEnabled)
                {
                    await _syncService.QueueForSync(myBatch, SyncOperation.Create);
                }


            }
            else {

                myTerminalProfile = MySqlORM.DB.Select<SettingTerminalLists>().Where(t => t.Id == terminalID).ToOne();
                
                if (myTerminalProfile == null)
                {
                    throw new InvalidOperationException("No Terminal Selected!");
                }

                // Connection settings come from the terminal profile; ECRRefNum is fixed at "1"
                // for the batch request.
                PaymentModel paymentModel = new PaymentModel() { 
                  config = new TerminalConfigModel() { 
                    Ip = myTerminalProfile.Ip,
                    Port = myTerminalProfile.Port,
                    CommunicationType = myTerminalProfile.CommunicationType,
                    TimeOut = myTerminalProfile.TimeOut
                  },
                  ECRRefNum="1"
                }; 
                Payment.TerminalPayment terminal = new Payment.TerminalPayment(paymentModel, myTerminalProfile.Manufacturer, myTerminalProfile.Model);

                // The device object is dynamic, so CloseBatch is bound at run time, and its result
                // replaces the empty response created above.
                dynamic myTerminal = terminal.getTerminal("batch");
                myEntity = myTerminal.CloseBatch();
                myEntity.TerminalId = terminalID;


                // Only ResponseCode "1" records the batch locally; any other code returns the
                // terminal's response with no database changes.
                if (myEntity.ResponseCode == "1")
                {
                    BatchHistories batch = new BatchHistories();
                    // Unlike the offline path, this takes only this terminal's payments with
                    // PaymentMethod 1, the Credit_Card value in PaymentType.Types. No batch row is
                    // saved when none match.
                    List<OrderPayments> result = MySqlORM.DB.Select<OrderPayments>()
                        .Where(o => o.BatchId == 0)
                        .Where(o => o.Terminal == myTerminalProfile.Id)
                        .Where(o => o.PaymentMethod == 1)
                        .Where(o => o.Status == 1)
                        .ToList();

                    if (result.Any())
                    {
                        
                        // A non-numeric user id throws here, after the terminal has closed its
                        // batch and before any local row is written.
                        batch.OperatorId = uint.Parse(userID);
                        batch.StationId = 0;
                        batch.TerminalId = myTerminalProfile.Id;
                        batch.Tips = result.Sum(r => r.Tips);
                        batch.CreditCard = result.Sum(r => r.Paid);
                        batch.Amount = result.Sum(r => r.ApprovedAmount);
                        batch.Total = result.Sum(r => r.ApprovedAmount);
                        batch.Transaction = result.Count();

                        BatchHistories myBatch = MySqlORM.DB.GetGuidRepository<BatchHistories>().InsertOrUpdate(batch);
                        myEntity.BatchId = myBatch.Id;

                        MySqlORM.DB.Update<OrderPayments>()
                            .Set(o => o.BatchId == myBatch.Id)
                            .Where(o => o.BatchId == 0)
                            .Where(o => o.Terminal == myTerminalProfile.Id)
                            .Where(o => o.PaymentMethod == 1)
                            .Where(o => o.Status == 1)
                            .ExecuteAffrows();

                        MySqlORM.DB.Update<OnlineOrderPayments>()
                            .Set(o => o.BatchId == myBatch.Id)
                            .Where(o => o.BatchId == 0)
                            .Where(o => o.Terminal == myTerminalProfile.Id)
                            .Where(o => o.PaymentMethod == 1)
                            .Where(o => o.Status == 1)
                            .ExecuteAffrows();

                        // Check if cloud sync is enabled BEFORE queuing
                        var cloudSettings = MySqlORM.DB.Select<SystemCloudSettings>().First();

                        if (cloudSettings != null && cloudSettings.CloudSyncEnabled)
                        {
                            await _syncService.QueueForSync(myBatch, SyncOperation.Create);
                        }

                    }
                }




            }

            // Offline calls return only BatchId. Terminal calls return the device response plus
            // TerminalId, and BatchId when payments matched.
            return myEntity;


            }
    }
}
