/*
 * Runs one polling scheduler per entity type that moves queued sync records to the cloud.
 * StartSync builds a FreeScheduler whose callback looks up the entity's sync service in the shared
 * SyncServiceRegistry and passes it a batch of BatchSize pending records. Exceptions are logged
 * inside the callback so later ticks still run. The service must already be registered, or each
 * tick only logs an exception. Schedulers are stored by entity type so StopAll can dispose them
 * together.
 */
using System;
using System.Collections.Generic;
using FreeScheduler;
using ralnoTia.Entity.Sync;
using ralnoTia.Sync.Interfaces;
using ralnoTia.Sync.Services;
using uServe.Utils;

namespace ralnoTia.Sync.Configuration
{
    public class SyncSchedulerManager
    {
        /// <summary>
        /// Keyed by entity type, so a second StartSync for the same TEntity replaces the stored
        /// scheduler reference.
        /// </summary>
        private readonly Dictionary<Type, Scheduler> _schedulers = new Dictionary<Type, Scheduler>();
        private readonly SyncServiceRegistry _registry;
        private readonly SyncSettings _syncSettings;
        private readonly Entity.SystemSetting.SystemCloudSettings _cloudSettings;

        public SyncSchedulerManager(SyncServiceRegistry registry, SyncSettings syncSettings, Entity.SystemSetting.SystemCloudSettings cloudSettings)
        {
            _registry = registry;
            _syncSettings = syncSettings;
            _cloudSettings = cloudSettings;
        }

        public void StartSync<TEntity, TCloud>(string taskName, int intervalSeconds = -1)
            where TEntity : BaseEntity
            where TCloud : class
        {
            // Non-positive values fall back to the configured interval: the default -1, or 0,
            // gives SyncSettings.PollingInterval, which is 30 unless changed.
            intervalSeconds= intervalSeconds>0? intervalSeconds: _syncSettings.PollingInterval;
            var scheduler = new FreeSchedulerBuilder()
                .OnExecuting(async task => {
                    try
                    {
                        // Step 1: Get the appropriate sync service for this entity
                        var service = _registry.GetService<TEntity, TCloud>();
                        if (service == null)
                        {
                            return;
                        }
                        
                        // Step 2: Process pending syncs
                        await service.ProcessPendingSyncs(_syncSettings.BatchSize);
                    }
                    catch (Exception ex)
                    {
                        Logger.Exception(ex);
                    }
                })
                .UseTimeZone(TimeZoneInfo.Local.BaseUtcOffset)
                .Build();
            
            // Topic and body are built from taskName, so "Order" gives "SyncOrder" and
            // "syncOrder". A round count of -1 makes FreeScheduler repeat the task every
            // intervalSeconds with no limit.
            scheduler.AddTask($"Sync{taskName}", $"sync{taskName}", -1, intervalSeconds);
            
            _schedulers[typeof(TEntity)] = scheduler;
        }

        public void StopAll()
        {
            foreach (var scheduler in _schedulers.Values)
            {
                // Null entries are tolerated, and the dictionary is emptied afterwards so
                // StartSync can store fresh schedulers.
                scheduler?.Dispose();
            }
            _schedulers.Clear();
        }

    }
}
