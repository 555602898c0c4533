/*
 * Staging rows for the temp database share one base that holds sync fields and a State code. Each
 * subclass adds the nullable job, job item, asset or parent keys, or an Owner, that tie its rows
 * to other records. TempOfflineModel adds a Type code as well.
 */
using System;
using AlviLin.DataDomain.Common.Sync;

namespace AlviLin.Device.Models
{
    /// <summary>
    /// A row of the temp (staging) database: a record's JSON in Data, with its sync times and the
    /// staging State (Added, Updated or Processed).
    /// </summary>
    public abstract class AbstractTempModel : ISyncEntity<Guid>
    {
        /// <summary>
        /// The State codes are plain ints, not an enum, so the type does not hold State to these
        /// three values. A new instance starts at 0, which matches none of them until State is set.
        /// </summary>
        public const int Added = 1;
        public const int Updated = 2;
        public const int Processed = 3;

        public Guid Id { get; set; }
        public DateTime CreatedTime { get; set; }
        public string Data { get; set; }
        public DateTime ModifiedTime { get; set; }
        public string ModifiedBy { get; set; }
        public bool IsDeleted { get; set; }
        public int State { get; set; }
    }

    public class TempActivityModel : AbstractTempModel { }

    public class TempQueueModel : AbstractTempModel { }

    public class TempHistoryModel : AbstractTempModel { }

    public class TempNoteModel : AbstractTempModel
    {
        /// <summary>
        /// The Guid? keys stay null when a row has no such link, which is distinct from a
        /// Guid.Empty key.
        /// </summary>
        public Guid? JobId { get; set; }
        public Guid? JobItemId { get; set; }
    }

    public class TempJobModel : AbstractTempModel
    {
        public string Owner { get; set; }
    }

    public class TempJobLocationModel : AbstractTempModel
    {
        public Guid? JobId { get; set; }
    }

    public class TempJobContactModel : AbstractTempModel
    {
        public Guid? JobId { get; set; }
    }

    public class TempJobAttributeModel : AbstractTempModel
    {
        public Guid? JobId { get; set; }
    }

    public class TempTaskModel : AbstractTempModel
    {
        public Guid? JobId { get; set; }
        public bool IsTask { get; set; }
    }

    public class TempTaskItemModel : AbstractTempModel
    {
        public Guid? JobId { get; set; }
        public Guid? JobItemId { get; set; }
    }

    public class TempJobAssetModel : AbstractTempModel
    {
        public Guid? JobId { get; set; }
        public string Owner { get; set; }
    }

    public class TempJobAssetAttributesModel : AbstractTempModel
    {
        public Guid? AssetId { get; set; }
    }

    /// <summary>
    /// A local change waiting to be pushed: a task item's or a note's attachment (Type Task or Note).
    /// </summary>
    public class TempOfflineModel : AbstractTempModel
    {
        /// <summary>
        /// Note and Task reuse the numbers 1 and 2 of Added and Updated, but they belong to Type,
        /// not State, so the two sets must not be mixed.
        /// </summary>
        public const int Note = 1;
        public const int Task = 2;

        public Guid? ParentId { get; set; }
        public int Type { get; set; }
        public Guid? JobId { get; set; }
        public Guid? JobItemId { get; set; }
    }
}
