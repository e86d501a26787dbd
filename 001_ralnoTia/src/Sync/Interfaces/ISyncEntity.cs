using System;
using ralnoTia.Entity.Sync;

namespace ralnoTia.Sync.Interfaces
{
    /// <summary>
    /// Entities that can be queued for cloud sync carry their own status and a version number.
    /// </summary>
    public interface ISyncEntity
    {
        /// <summary>
        /// The syncStatus
        /// </summary>
        SyncStatus SyncStatus { get; set; }
        /// <summary>
        /// the version
        /// </summary>
        int Version { get; set; }
       
    }
}
