/*
 * Runs one pass that asks each registered sync service to requeue its failed syncs, using a
 * maximum age in hours and a batch size. Services that don't implement IBaseSyncService are
 * skipped. Errors are caught per service, so one failing service doesn't stop the rest. An outer
 * catch logs anything else, so errors are logged rather than thrown to the caller.
 */
using System;
using System.Threading.Tasks;
using ralnoTia.Entity.Sync;
using ralnoTia.Sync.Configuration;
using uServe.Utils;
using ralnoTia.Sync.Interfaces;

namespace ralnoTia.Sync.Services
{
    public class FailedSyncRetryService
    {
        private readonly SyncServiceRegistry _syncRegistry;
        /// <summary>
        /// The constructor always overwrites these initial values with its own parameter defaults,
        /// which are also 48 and 10.
        /// </summary>
        private readonly int _maxAgeHours = 48;
        private readonly int _batchSize = 10;

        public FailedSyncRetryService(
            SyncServiceRegistry syncRegistry,
            int maxAgeHours = 48,
            int batchSize = 10)
        {
            _syncRegistry = syncRegistry;
            _maxAgeHours = maxAgeHours;
            _batchSize = batchSize;
        }

        public async Task ResurrectFailedSyncs()
        {
            try
            {
                Logger.Info("Starting failed sync resurrection process...");
                
                // 获取所有实体类型对应的同步服务
                var services = _syncRegistry.GetAllServices();
                
                foreach (var service in services)
                {
                    // 检查是否是BaseSyncService类型或其派生类型
                    if (service is IBaseSyncService syncService)
                    {
                        try
                        {
                            await syncService.ResurrectFailedSyncs(_maxAgeHours, _batchSize);
                        }
                        catch (Exception ex)
                        {
                            // The full exception is logged first, then a one-line summary naming
                            // the service's concrete type.
                            Logger.Exception(ex);
                            Logger.Error($"Error resurrecting failed syncs for service {service.GetType().Name}: {ex.Message}");
                        }
                    }
                }
                
                Logger.Info("Completed failed sync resurrection process");
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                Logger.Error($"Unhandled error in resurrection process: {ex.Message}");
            }
        }
    }
} 
