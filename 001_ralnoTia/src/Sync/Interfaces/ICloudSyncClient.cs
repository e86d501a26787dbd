using System.Threading.Tasks;
using ralnoTia.Entity.Sync;

namespace ralnoTia.Sync.Interfaces
{
    /// <summary>
    /// Sends local entities to the cloud; a failure comes back as success false plus an error
    /// message, not as an exception.
    /// </summary>
    public interface ICloudSyncClient<TEntity, TCloudModel>
        where TEntity : ISyncEntity
        where TCloudModel : class
    {
        /// <summary>
        /// Syncs an entity to the cloud with the specified operation
        /// </summary>
        /// <param name="entityId">The local entity ID</param>
        /// <param name="model">The cloud-formatted model</param>
        /// <param name="operation">Create, Update, or Delete operation</param>
        /// <param name="idempotencyKey">Optional idempotency key to prevent duplicate processing</param>
        /// <returns>Success status and any error message</returns>
        Task<(bool success, string cloudId)> SyncAsync(string entityId, TCloudModel model, SyncOperation operation, string idempotencyKey = null);
    }
}
