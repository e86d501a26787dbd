/*
 * Sync service contract: queue entities, process single records, and act on failed records limited
 * by age and batch size.
 */
using System.Threading.Tasks;
using ralnoTia.Entity.Sync;

namespace ralnoTia.Sync.Interfaces
{
    public interface IBaseSyncService
    {
        Task ProcessSingleSync(SyncRecord sync);
        Task QueueForSync(ISyncEntity entity, SyncOperation operation);
        Task ResurrectFailedSyncs(int maxAgeHours, int batchSize);
    }

}
