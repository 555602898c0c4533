/*
 * Detects whether an incoming sync record is a newer copy of one already held. Equals is true only
 * when both items implement ISyncEntity with the same key type, their Ids match, and the first is
 * strictly newer; GetHashCode hashes by Id so matching records land in one bucket.
 */
using System.Collections.Generic;
using AlviLin.DataDomain.Common.Sync;

namespace AlviLin.Device.Foundation
{
    public class SyncUpdateComparer<T> : IEqualityComparer<T> 
    {
        public bool Equals(T o1, T o2)
        {
            if (o1 is ISyncEntity<System.Guid> c0 && o2 is ISyncEntity<System.Guid> c1)
            {
                // Strictly greater, so records with equal ModifiedTime are not treated as an
                // update. For example, Id 7 modified at 10:05 against Id 7 at 10:00 gives true,
                // and swapping the arguments gives false.
                return c0.Id == c1.Id && c0.ModifiedTime > c1.ModifiedTime;
            }

            if (o1 is ISyncEntity<long> l0 && o2 is ISyncEntity<long> l1)
            {
                return l0.Id == l1.Id && l0.ModifiedTime > l1.ModifiedTime;
            }

            if (o1 is ISyncEntity<string> s0 && o2 is ISyncEntity<string> s1)
            {
                if (s0.Id == s1.Id && s0.ModifiedTime > s1.ModifiedTime)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Equal items must share a hash, so this hashes by Id alone and ignores ModifiedTime.
        /// </summary>
        public int GetHashCode(T obj)
        {
            if(obj is ISyncEntity<System.Guid> c)
                return c.Id.GetHashCode();

            if (obj is ISyncEntity<long> l)
                return l.Id.GetHashCode();

            if (obj is ISyncEntity<object> s)
                return s.Id.GetHashCode();

            // Items that are not sync entities fall back to the object's own hash.
            return obj.GetHashCode();
        }
    }
}
