using System;

namespace AlviLin.DataDomain.DeviceDb.Models
{
    /// <summary>
    /// A device-side sync entry: a named value (e.g. "TASK.MODIFIED" with the changed task's id)
    /// waiting to be pushed, or a setting kept between syncs.
    /// </summary>
    public class SyncSetting
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }

        public bool InQueue { get; set; }

        public string ModifiedBy { get; set; }

        public DateTime ModifiedTime { get; set; }
    }
}
