/*
 * Turns system-setting rows into one shared cloud model shape, so each subclass supplies only an
 * entity type label, a slug key, a metadata object and, if it wants, a status. Merchant and store
 * ids come from the first SystemCloudSettings row and are stamped on every model. A delete sync
 * record yields a model built from the sync record's cloud id with status 0, and the subclass
 * hooks are not called. Other operations call GenerateSlugKey, then CreateEntityMetadata, and
 * store that object as JSON in CloudMetadata.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;
using ralnoTia.Common;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Entity.Sync;
using ralnoTia.Sync.Interfaces;
using ralnoTia.Sync.Models;
using ralnoTia.Sync.Repositories;

namespace ralnoTia.Sync.Services
{
    public abstract class BaseSystemEntitySyncService<TEntity> : BaseSyncService<TEntity, SystemEntityCloudModel>
        where TEntity : BaseEntity
    {
        /// <summary>
        /// Fixed by each subclass constructor and copied into EntityType of every model this
        /// service builds, delete models included.
        /// </summary>
        protected readonly string EntityTypeName;
        protected readonly SystemCloudSettings CloudSettings;

        protected BaseSystemEntitySyncService(
            ISyncRepository syncRepository,
            ICloudSyncClient<TEntity, SystemEntityCloudModel> cloudClient,
            string entityTypeName)
            : base(syncRepository, cloudClient)
        {
            EntityTypeName = entityTypeName;
            // Read once when the service is built, so settings changed later are not seen by this
            // instance.
            CloudSettings = MySqlORM.DB.Select<SystemCloudSettings>().First();
        }

        protected override async Task<SystemEntityCloudModel> TransformToCloudModel(TEntity entity, SyncRecord sync)
        {
            // For DELETE operations, create minimal model
            if (sync.Operation == SyncOperation.Delete)
            {
                // LocalEntityId, Version, SlugKey and CloudMetadata stay unset here, and the
                // entity argument is not read.
                return new SystemEntityCloudModel
                {
                    Id = sync.CloudId,
                    CloudId = sync.CloudId,
                    EntityType = EntityTypeName,
                    Status = 0, // Deleted
                    MerchantId = CloudSettings.MerchantId,
                    StoreId = CloudSettings.StoreId
                };
            }

            // Version is always 1, and LocalEntityId narrows the entity id to int.
            var model = new SystemEntityCloudModel
            {
                Id = entity.CloudId,
                EntityType = EntityTypeName,
                LocalEntityId = (int)entity.Id,
                Status = GetEntityStatus(entity),
                Version = 1,
                SyncStatus = (sbyte)entity.SyncStatus,
                MerchantId = CloudSettings.MerchantId,
                StoreId = CloudSettings.StoreId,
                LastSyncedAt = DateTime.Now,
                CloudId = entity.CloudId
            };

            // Generate slug_key and metadata based on entity type
            model.SlugKey = await GenerateSlugKey(entity);

            var metadata = await CreateEntityMetadata(entity);
            // Whatever property names the subclass's anonymous metadata object has become the JSON
            // keys.
            model.CloudMetadata = JsonConvert.SerializeObject(metadata);

            return model;
        }

        /// <summary>
        /// Subclasses define slug and metadata; GetEntityStatus is optional and sends 1 unless
        /// overridden.
        /// </summary>
        protected abstract Task<string> GenerateSlugKey(TEntity entity);
        protected abstract Task<object> CreateEntityMetadata(TEntity entity);
        protected virtual int GetEntityStatus(TEntity entity) => 1;
    }
}
