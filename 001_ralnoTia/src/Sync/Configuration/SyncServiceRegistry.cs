/*
 * Builds and holds one sync service per entity type. RegisterSync creates a new HttpClient and
 * SyncRepository for each registration. It then builds the cloud client and the sync service by
 * reflection, so their constructors must take (HttpClient, SystemCloudSettings) and
 * (SyncRepository, cloud client) respectively, or Activator throws. Services are stored by TEntity
 * and cast back in GetService for the scheduler and on-demand sync.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using ralnoTia.Entity.Sync;
using ralnoTia.Sync.Interfaces;
using ralnoTia.Sync.Repositories;
using ralnoTia.Sync.Services;

namespace ralnoTia.Sync.Configuration
{
    public class SyncServiceRegistry
    {
        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();
        private readonly Entity.SystemSetting.SystemCloudSettings _cloudSettings;
        
        public SyncServiceRegistry(Entity.SystemSetting.SystemCloudSettings cloudSettings)
        {
            _cloudSettings = cloudSettings;
        }
        
        public void RegisterSync<TEntity, TCloud, TCloudClient, TSyncService>()
            where TEntity : BaseEntity
            where TCloud : class
            where TCloudClient : ICloudSyncClient<TEntity, TCloud>
            where TSyncService : BaseSyncService<TEntity, TCloud>
        {
            // Initialize HTTP client
            var httpClient = new HttpClient();
            
            // Initialize repository
            var syncRepository = new SyncRepository();
            
            // Initialize cloud client with settings
            var cloudClient = (TCloudClient)Activator.CreateInstance(typeof(TCloudClient), httpClient, _cloudSettings);
            
            // Initialize sync service
            var syncService = (TSyncService)Activator.CreateInstance(
                typeof(TSyncService), 
                syncRepository, 
                cloudClient);
            
            // A second registration for the same TEntity replaces the first.
            _services[typeof(TEntity)] = syncService;
        }
        
        public BaseSyncService<TEntity, TCloud> GetService<TEntity, TCloud>()
            where TEntity : BaseEntity
            where TCloud : class
        {
            // Throws KeyNotFoundException when TEntity was never registered, and
            // InvalidCastException when TCloud differs from the registered service's cloud type.
            return (BaseSyncService<TEntity, TCloud>)_services[typeof(TEntity)];
        }
        
        public IEnumerable<object> GetAllServices()
        {
            return _services.Values;
        }
    }
}
