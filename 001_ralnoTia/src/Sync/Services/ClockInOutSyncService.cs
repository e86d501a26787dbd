/*
 * Maps a local clock-in/out row to its cloud model for the shared sync pipeline. Deletes use the
 * base helper. Other records copy the row's fields and attach the sync record's idempotency key.
 */
using System.Threading.Tasks;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Sync;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Sync.Interfaces;
using ralnoTia.Sync.Models;
using ralnoTia.Sync.Repositories;

namespace ralnoTia.Sync.Services
{
    public class ClockInOutSyncService : BaseSyncService<ClockInOutList, ClockInOutCloudModel>
    {
        private readonly SystemCloudSettings _cloudSettings;
        public ClockInOutSyncService(
            ISyncRepository syncRepository,
            ICloudSyncClient<ClockInOutList, ClockInOutCloudModel> cloudClient)
            : base(syncRepository, cloudClient)
        {
            // These settings are loaded once per instance and are not used by this transform.
            _cloudSettings = MySqlORM.DB.Select<SystemCloudSettings>().First();
        }

        protected override async Task<ClockInOutCloudModel> TransformToCloudModel(ClockInOutList clockInOut, SyncRecord sync)
        {
            // A delete builds its model only from the sync record.
            if (sync.Operation == SyncOperation.Delete)
            {
                return CreateDeleteCloudModel(sync);
            }
            
            // OperatorId is sent as text. IdempotencyKey comes from the sync record rather than
            // the row, so every send of the same sync record carries the same key.
            return new ClockInOutCloudModel
            {
                Id = clockInOut.Id.ToString(),
                CloudId = clockInOut.CloudId,
                ClockIn = clockInOut.ClockIn,
                ClockOut = clockInOut.ClockOut,
                OperatorId = clockInOut.OperatorId.ToString(),
                OperatorName = clockInOut.OperatorName,
                Status = clockInOut.Status,
                CreatedAt = clockInOut.CreatedAt,
                UpdatedAt = clockInOut.UpdatedAt,
                IdempotencyKey = sync.IdempotencyKey
            };
        }
    }
} 
