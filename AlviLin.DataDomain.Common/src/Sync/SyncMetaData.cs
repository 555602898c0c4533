using System;

namespace AlviLin.DataDomain.Common.Sync
{
    /// <summary>
    /// The id, modification time and deleted flag of a synced record: what a delta request sends.
    /// </summary>
    public class SyncMetaData<TKey>
    {
        public TKey Id { get; set; }
        public DateTime ModifiedTime { get; set; }
        public bool IsDeleted { get; set; }
    }

    public static class SyncMetaDataExtensions
    {
        public static SyncMetaData<TKey> GetSyncMetaData<TKey>(this ISyncEntity<TKey> entity)
        {
            return new SyncMetaData<TKey> { Id = entity.Id, ModifiedTime = entity.ModifiedTime, IsDeleted = entity.IsDeleted };
        }
    }
}
