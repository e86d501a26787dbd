/*
 * Sync states stored as signed bytes, and the create, update and delete operations.
 */
namespace ralnoTia.Entity.Sync
{
    public enum SyncStatus : sbyte
    {
        Pending = 0,
        InProgress = 1,
        Completed = 2,
        Failed = 3
    }

    public enum SyncOperation
    {
        Create,
        Update,
        Delete
    }
}
