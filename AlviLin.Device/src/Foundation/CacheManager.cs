using System;
using System.Collections.Generic;
using System.Linq;
using AlviLin.DataDomain.Common.Models;
using AlviLin.DataDomain.Common.Models.Identity;

namespace AlviLin.Device.Foundation
{
    /// <summary>
    /// In-memory lists the stores fill from the device database and read again, so lookups need not
    /// query the database each time. ClearCache empties them when the user changes.
    /// </summary>
    public static class CacheManager
    {
        private static readonly HashSet<Guid> _assignedJobIds = new HashSet<Guid>();
        private static List<DeviceProfile> _profiles = new List<DeviceProfile>();

        public static List<AlviLinUser> Users { get; set; } = new List<AlviLinUser>();
        public static List<ControlType> ControlTypes { get; set; } = new List<ControlType>();
        public static List<WorkCycleStatus> WorkCycleStatuses { get; set; } = new List<WorkCycleStatus>();
        public static List<Workstream> Workstreams { get; set; } = new List<Workstream>();
        public static ICollection<Guid> OfflineTasks { get; } = new HashSet<Guid>();

        public static IEnumerable<Guid> AssignedJobIds => _assignedJobIds;

        /// <summary>Records a job as the user's (remove false), or drops it (remove true).</summary>
        public static void AddOrRemoveAssignedJobId(Guid jobId, bool remove)
        {
            if (remove)
                _assignedJobIds.Remove(jobId);
            else
                _assignedJobIds.Add(jobId);
        }

        /// <summary>
        /// With profiles given, replaces the cached ones; either way returns the cached profiles.
        /// </summary>
        public static IEnumerable<DeviceProfile> GetOrSetProfiles(ICollection<DeviceProfile> profiles = null)
        {
            if (profiles != null)
                _profiles = profiles.ToList();
            return _profiles;
        }

        public static void ClearCache()
        {
            Users = new List<AlviLinUser>();
            ControlTypes = new List<ControlType>();
            WorkCycleStatuses = new List<WorkCycleStatus>();
            Workstreams = new List<Workstream>();
            OfflineTasks.Clear();
            _assignedJobIds.Clear();
        }
    }
}
