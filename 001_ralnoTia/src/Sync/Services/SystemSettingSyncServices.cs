/*
 * Two sync services for system setting tables. Each plugs into BaseSystemEntitySyncService by
 * supplying a table name to the base constructor, a slug key, a metadata object and a status. For
 * third-party payments, a stored Key is used as-is. Otherwise the slug is built and lowercased,
 * with spaces turned into dashes: Api "Card Link" with Id 7 gives "payment-card-link-7". Void
 * notes always get "void-note-" plus the id.
 */
using System;
using System.Threading.Tasks;
using ralnoTia.Common;
using ralnoTia.Entity.Sync;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Sync.Interfaces;
using ralnoTia.Sync.Services;
using ralnoTia.Sync.Repositories;
using ralnoTia.Sync.Configuration;
using ralnoTia.Sync.Models;
using uServe.Utils;

namespace ralnoTia.Sync.Services
{
    /// <summary>
    /// 系统第三方支付同步服务
    /// </summary>
    public class SystemThirdPartyPaymentsSyncService : BaseSystemEntitySyncService<SystemThirdPartyPayments>
    {
        /// <summary>
        /// The string passed to the base names the entity type this service handles.
        /// </summary>
        public SystemThirdPartyPaymentsSyncService(
            ISyncRepository syncRepository,
            ICloudSyncClient<SystemThirdPartyPayments, SystemEntityCloudModel> cloudClient)
            : base(syncRepository, cloudClient, "SystemThirdPartyPayments")
        {
        }

        /// <summary>
        /// 生成第三方支付的key
        /// </summary>
        /// <param name="entity">支付实体</param>
        /// <returns>key</returns>
        protected override Task<string> GenerateSlugKey(SystemThirdPartyPayments entity)
        {
            // 如果本地已有key，直接使用
            if (!string.IsNullOrEmpty(entity.Key))
                return Task.FromResult(entity.Key);
            
            // 否则生成一个
            return Task.FromResult($"payment-{entity.Api}-{entity.Id}".ToLower().Replace(" ", "-"));
        }

        /// <summary>
        /// 创建支付元数据
        /// </summary>
        /// <param name="entity">支付实体</param>
        /// <returns>元数据对象</returns>
        protected override Task<object> CreateEntityMetadata(SystemThirdPartyPayments entity)
        {
            // The anonymous object uses lowercase property names. key holds the stored Key as-is,
            // not a generated slug, so it can be empty when the slug was generated.
            return Task.FromResult((object)new
            {
                title = entity.Title,
                api = entity.Api,
                notes = entity.Notes,
                parameters = entity.Parameters,
                key = entity.Key
            });
        }

        /// <summary>
        /// 获取支付状态
        /// </summary>
        /// <param name="entity">支付实体</param>
        /// <returns>状态值</returns>
        protected override int GetEntityStatus(SystemThirdPartyPayments entity)
        {
            // A null Status is reported as 1.
            return entity.Status ?? 1;
        }
    }

    /// <summary>
    /// 系统作废备注同步服务
    /// </summary>
    public class SystemVoidNotesSyncService : BaseSystemEntitySyncService<SystemVoidNotes>
    {
        /// <summary>
        /// Passes "SystemVoidNotes" to the base as this service's entity type name.
        /// </summary>
        public SystemVoidNotesSyncService(
            ISyncRepository syncRepository,
            ICloudSyncClient<SystemVoidNotes, SystemEntityCloudModel> cloudClient)
            : base(syncRepository, cloudClient, "SystemVoidNotes")
        {
        }

        /// <summary>
        /// 生成作废备注的key
        /// </summary>
        /// <param name="entity">作废备注实体</param>
        /// <returns>key</returns>
        protected override Task<string> GenerateSlugKey(SystemVoidNotes entity)
        {
            // No stored key is consulted: Id 12 always gives "void-note-12".
            return Task.FromResult($"void-note-{entity.Id}");
        }

        /// <summary>
        /// 创建作废备注元数据
        /// </summary>
        /// <param name="entity">作废备注实体</param>
        /// <returns>元数据对象</returns>
        protected override Task<object> CreateEntityMetadata(SystemVoidNotes entity)
        {
            return Task.FromResult((object)new
            {
                // Only the note text goes into the metadata.
                note = entity.Note
            });
        }

        /// <summary>
        /// 获取作废备注状态
        /// </summary>
        /// <param name="entity">作废备注实体</param>
        /// <returns>状态值</returns>
        protected override int GetEntityStatus(SystemVoidNotes entity)
        {
            // No field of the entity is read here, so every void note reports the same status.
            return 1; // 作废备注默认为启用状态
        }
    }
} 
