/*
 * Equality comparers for sync records: two compare Guid-keyed metadata by Id, one of them also
 * requiring the first item to be newer, and a generic one compares entities by Guid, long or
 * string Id. Each hash code comes from the Id alone, so items that Equals can match land in the
 * same bucket.
 */
using System;
using System.Collections.Generic;
using AlviLin.DataDomain.Common.Sync;

namespace AlviLin.Device.Foundation
{
    public class SyncMetaIdComparer : IEqualityComparer<SyncMetaData<Guid>>
    {
        public bool Equals(SyncMetaData<Guid> x, SyncMetaData<Guid> y)
        {
            // If either side is null the result is false, even when both are null.
            if (x != null && y != null && x.Id == y.Id)
            {
                return true;
            }

            return false;
        }

        public int GetHashCode(SyncMetaData<Guid> obj)
        {
            return obj.Id.GetHashCode();
        }
    }


    public class SyncMetaUpdateComparer : IEqualityComparer<SyncMetaData<Guid>>
    {
        public bool Equals(SyncMetaData<Guid> x, SyncMetaData<Guid> y)
        {
            // This is true only when the Ids match and x is strictly newer, so swapping the
            // arguments or equal times gives false.
            if (x != null && y != null && x.Id == y.Id && x.ModifiedTime > y.ModifiedTime)
            {
                return true;
            }

            return false;
        }

        public int GetHashCode(SyncMetaData<Guid> obj)
        {
            return obj.Id.GetHashCode();
        }
    }


    public class SyncComparer<T> :
        IEqualityComparer<T>
    {
        public bool Equals(T o1, T o2)
        {
            // Both objects must use the same key type, so a Guid entity compared with a long
            // entity falls through to false.
            if (o1 is ISyncEntity<Guid> v1 &&
                o2 is ISyncEntity<Guid> v2)
            {
                return v1.Id == v2.Id;
            }
            
            if (o1 is ISyncEntity<long> i1 &&
                o2 is ISyncEntity<long> i2)
            {
                return i1.Id == i2.Id;
            }

            if (o1 is ISyncEntity<string> s1 &&
                o2 is ISyncEntity<string> s2)
            {
                if (s1.Id == s2.Id)
                {
                    return true;
                }
            }

            return false;
        }

        public int GetHashCode(T obj)
        {
            if (obj is ISyncEntity<Guid> v1)
                return v1.Id.GetHashCode();
            if (obj is ISyncEntity<long> i1)
                return i1.Id.GetHashCode();
            if (obj is ISyncEntity<string> s1)
                return s1.Id.GetHashCode();
            // Objects with no recognised key fall back to their own hash code, but Equals still
            // returns false for them.
            return obj.GetHashCode();
        }
    }
}
