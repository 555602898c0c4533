/*
 * Combines a generic key with creation and modification times and the IsDeleted flag from
 * ISoftDelete.
 */
using System;

namespace AlviLin.DataDomain.Common.Sync
{
    public interface ISyncEntity<TKey> : ISoftDelete
    {
        TKey Id { get; set; }
        DateTime CreatedTime { get; set; }
        DateTime ModifiedTime { get; set; }
    }
}
