/*
 * Turns a local batch-history row into the cloud model used by the shared sync pipeline. Delete
 * records go through the base class helper without reading the row. Other records get two extra
 * lookups that add the terminal's name and the operator's name to the copied fields.
 */
using System.Threading.Tasks;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Sync;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Entity.Setting;
using ralnoTia.Entity.User;
using ralnoTia.Sync.Interfaces;
using ralnoTia.Sync.Models;
using ralnoTia.Sync.Repositories;

namespace ralnoTia.Sync.Services
{
    public class BatchHistorySyncService : BaseSyncService<BatchHistories, BatchHistoryCloudModel>
    {
        private readonly SystemCloudSettings _cloudSettings;

        public BatchHistorySyncService(
            ISyncRepository syncRepository,
            ICloudSyncClient<BatchHistories, BatchHistoryCloudModel> cloudClient)
            : base(syncRepository, cloudClient)
        {
            // Settings are read once when the service is built, so this instance never sees later
            // changes. This transform does not use them.
            _cloudSettings = MySqlORM.DB.Select<SystemCloudSettings>().First();
        }

        protected override async Task<BatchHistoryCloudModel> TransformToCloudModel(BatchHistories batchHistory, SyncRecord sync)
        {
            // For a delete, only the sync record is used, so the row's contents don't matter.
            if (sync.Operation == SyncOperation.Delete)
            {
                return CreateDeleteCloudModel(sync);
            }
            
            // This adds two queries per synced record. If either lookup yields null, the matching
            // name is sent as null instead of failing.
            var terminal = MySqlORM.DB.Select<SettingTerminalLists>()
                .Where(o => o.Id == batchHistory.TerminalId)
                .First();
                
            var user = MySqlORM.DB.Select<UserList>()
                .Where(o => o.Id == batchHistory.OperatorId)
                .First();
                
            // Id is the local numeric id as text; CloudId is passed through as stored locally.
            return new BatchHistoryCloudModel
            {
                Id = batchHistory.Id.ToString(),
                Amount = batchHistory.Amount,
                CreditCard = batchHistory.CreditCard,
                OperatorId = batchHistory.OperatorId,
                OperatorName = user?.Name,
                StationId = batchHistory.StationId,
                TerminalId = batchHistory.TerminalId,
                TerminalName = terminal?.Name,
                Tips = batchHistory.Tips,
                Total = batchHistory.Total,
                Transaction = batchHistory.Transaction,
                CreatedAt = batchHistory.CreatedAt,
                UpdatedAt = batchHistory.UpdatedAt,
                CloudId = batchHistory.CloudId
            };
        }
    }
} 
