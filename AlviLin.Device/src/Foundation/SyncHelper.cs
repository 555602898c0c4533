/*
 * Compares a batch of fetched entities against an EF Core query and sorts them into new items,
 * items with a later ModifiedTime, and items flagged deleted. It also has helpers that detach or
 * roll back tracked changes on a DbContext. Each diff method reads keys or matching rows from the
 * query and then filters the fetched collection in memory by Id. The ISyncEntity methods come in
 * async and blocking pairs with the same logic. The JobTaskItem methods use Guid Ids and do not
 * skip fetched items flagged deleted.
 */
using AlviLin.DataDomain.Common.Models;
using AlviLin.DataDomain.Common.Models.JobModels;
using AlviLin.DataDomain.Common.Sync;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace AlviLin.Device.Foundation
{
    public static class SyncHelper
    {
        /// <summary>
        /// Loads every Id from the query into memory and returns the fetched entities whose Id is
        /// not among them. For example, database Ids {1,2} and fetched Ids {2,3} give {3}. An empty
        /// table returns all fetched entities, and duplicate fetched entities are not collapsed.
        /// </summary>
        public static async Task<ICollection<TModel>> GetAdded<TModel, TKey>(this System.Linq.IQueryable<TModel> ModelContext, ICollection<TModel> fetchedEntities) where TModel : ISyncEntity<TKey>
        {
            var entries = new List<TModel>();
            // The whole key column is materialised, so cost grows with table size, and each
            // Contains below is a linear scan of this list.
            List<TKey> recordsInDb = await ModelContext.Select(s => s.Id).ToListAsync();

            if (recordsInDb.Any())
            {
                entries = fetchedEntities.Where(m => !recordsInDb.Contains(m.Id)).ToList();
                
            }
            else
            {
                entries.AddRange(fetchedEntities);
            }
            return entries;
        }
        /// <summary>
        /// Blocking counterpart of GetAdded with identical filtering.
        /// </summary>
        public static ICollection<TModel> GetAddedSync<TModel, TKey>(this System.Linq.IQueryable<TModel> ModelContext, ICollection<TModel> fetchedEntities) where TModel : ISyncEntity<TKey>
        {
            var entries = new List<TModel>();
            List<TKey> recordsInDb = ModelContext.Select(s => s.Id).ToList();

            if (recordsInDb.Any())
            {
                entries = fetchedEntities.Where(m => !recordsInDb.Contains(m.Id)).ToList();

            }
            else
            {
                entries.AddRange(fetchedEntities);
            }
            return entries;
        }

        /// <summary>
        /// Loads only the rows whose Id appears in the fetched batch. It returns the fetched copy
        /// when its ModifiedTime is strictly later than the stored one and it is not flagged
        /// deleted. For example, stored 10:00 and fetched 10:05 is returned, while equal times are
        /// not.
        /// </summary>
        public static async Task<ICollection<TModel>> GetUpdated<TModel, TKey>(this System.Linq.IQueryable<TModel> ModelContext, ICollection<TModel> fetchedEntities) where TModel : ISyncEntity<TKey>
        {
            var entries = new List<TModel>();

            var fetchedIds = fetchedEntities.Select(s => s.Id).ToList();
            var inDbQuery = await ModelContext.Where(m => fetchedIds.Contains(m.Id)).ToListAsync();

            foreach (var fromDb in inDbQuery)
            {
                // If the fetched batch holds the same Id twice, only the first occurrence is
                // compared.
                var tUser = fetchedEntities.FirstOrDefault(d => d.Id.Equals(fromDb.Id));
                if (tUser != null)
                {
                    // Fetched items flagged deleted are left out here, because GetRemoved picks
                    // them up.
                    if (fromDb.ModifiedTime < tUser.ModifiedTime && !tUser.IsDeleted)
                    {
                        entries.Add(tUser);
                    }
                }
            }
            return entries;
        }
        /// <summary>
        /// Blocking counterpart of GetUpdated.
        /// </summary>
        public static ICollection<TModel> GetUpdatedSync<TModel, TKey>(this System.Linq.IQueryable<TModel> ModelContext, ICollection<TModel> fetchedEntities) where TModel : ISyncEntity<TKey>
        {
            var entries = new List<TModel>();

            var fetchedIds = fetchedEntities.Select(s => s.Id).ToList();
            var inDbQuery = ModelContext.Where(m => fetchedIds.Contains(m.Id)).ToList();

            foreach (var fromDb in inDbQuery)
            {
                var tUser = fetchedEntities.FirstOrDefault(d => d.Id.Equals(fromDb.Id));
                if(tUser != null)
                {
                      if (fromDb.ModifiedTime < tUser.ModifiedTime && !tUser.IsDeleted )
                    {
                        entries.Add(tUser);
                    }
                }
            }
            return entries;
        }
        /// <summary>
        /// Returns the stored entities, not the fetched ones, that the batch flags as deleted but
        /// the database does not yet. For example, fetched Id 5 deleted and stored 5 not deleted
        /// returns stored 5. If stored 5 is already deleted, nothing is returned.
        /// </summary>
        public static async Task<ICollection<TModel>> GetRemoved<TModel, TKey>(this System.Linq.IQueryable<TModel> ModelContext, ICollection<TModel> fetchedEntities) where TModel : ISyncEntity<TKey>
        {
            var entries = new List<TModel>();

            var deletedIds = fetchedEntities.Where(f => f.IsDeleted).Select(s => s.Id).ToList();
            List<TModel> removed = await ModelContext.Where(m => !m.IsDeleted && deletedIds.Contains(m.Id)).ToListAsync();

            entries.AddRange(removed);

            return entries;
        }
        /// <summary>
        /// Blocking counterpart of GetRemoved.
        /// </summary>
        public static ICollection<TModel> GetRemovedSync<TModel, TKey>(this System.Linq.IQueryable<TModel> ModelContext, ICollection<TModel> fetchedEntities) where TModel : ISyncEntity<TKey>
        {
            var entries = new List<TModel>();

            var deletedIds = fetchedEntities.Where(f => f.IsDeleted).Select(s => s.Id).ToList();
            List<TModel> removed = ModelContext.Where(m => !m.IsDeleted && deletedIds.Contains(m.Id)).ToList();

            entries.AddRange(removed);

            return entries;
        }

        /// <summary>
        /// Detaches every Unchanged entry so the tracker keeps only entries with pending Added,
        /// Modified or Deleted state.
        /// </summary>
        public static void CleanUpUnchanged(this Microsoft.EntityFrameworkCore.DbContext dBContext)
        {
            // Snapshotting the entries into a list lets states change inside the loop without
            // altering the sequence being enumerated.
            var all = dBContext.ChangeTracker.Entries().ToList();
            foreach (var entry in all)
            {
                var state = entry.State;
                if (state == Microsoft.EntityFrameworkCore.EntityState.Unchanged)
                {
                    entry.State = Microsoft.EntityFrameworkCore.EntityState.Detached;
                }
            }
        }

        /// <summary>
        /// Discards pending changes without saving. Modified entries are reloaded from the
        /// database, Deleted entries end up Unchanged, and Added entries are detached.
        /// </summary>
        public static void RevertChanges(this Microsoft.EntityFrameworkCore.DbContext dBContext)
        {
            var oldTracking = dBContext.ChangeTracker.QueryTrackingBehavior;
            var oldDetector = dBContext.ChangeTracker.AutoDetectChangesEnabled;
            try
            {
                // With automatic change detection off, Entries() does not rescan property values.
                // Entries keep whatever state was already recorded, so edits not yet detected are
                // not reverted.
                dBContext.ChangeTracker.QueryTrackingBehavior = Microsoft.EntityFrameworkCore.QueryTrackingBehavior.NoTracking;
                dBContext.ChangeTracker.AutoDetectChangesEnabled = false;
                var all = dBContext.ChangeTracker.Entries().ToList();
                foreach (var entry in all.Where(a => a.State != Microsoft.EntityFrameworkCore.EntityState.Unchanged && a.State != Microsoft.EntityFrameworkCore.EntityState.Detached))
                {
                    var state = entry.State;
                    switch (state)
                    {
                        case Microsoft.EntityFrameworkCore.EntityState.Modified:
                            // Reload queries the database and overwrites the entity's current and
                            // original values.
                            entry.Reload();
                            break;
                        case Microsoft.EntityFrameworkCore.EntityState.Deleted:
                            entry.State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                            entry.State = Microsoft.EntityFrameworkCore.EntityState.Unchanged;
                            break;
                        case Microsoft.EntityFrameworkCore.EntityState.Added:
                            // Added entities were never saved, so detaching them simply drops them
                            // from the context.
                            entry.State = Microsoft.EntityFrameworkCore.EntityState.Detached;
                            break;
                        case Microsoft.EntityFrameworkCore.EntityState.Unchanged:
                            break;
                    }
                }
                return;
            }
            catch
            {
                try
                {
                    // Any exception during the rollback falls back to detaching every tracked
                    // entity. An exception here as well is swallowed, so the method never throws
                    // to its caller.
                    dBContext.ChangeTracker.Entries().Where(e => e.Entity != null).ToList().ForEach(e => e.State = Microsoft.EntityFrameworkCore.EntityState.Detached);
                }
                catch
                {
                    return;
                }
            }
            finally
            {
                // Runs on every path, including the early return and both catch paths, so the
                // caller's tracking settings are always restored.
                dBContext.ChangeTracker.QueryTrackingBehavior = oldTracking;
                dBContext.ChangeTracker.AutoDetectChangesEnabled = oldDetector;
            }
        }

        /// <summary>
        /// Same as GetAdded but constrained to JobTaskItem, whose Id is a Guid.
        /// </summary>
        public static async Task<ICollection<TModel>> GetAddedItems<TModel, TKey>(this System.Linq.IQueryable<TModel> ModelContext, ICollection<TModel> fetchedEntities) where TModel : JobTaskItem
        {
            var entries = new List<TModel>();
            List<Guid> recordsInDb = await ModelContext.Select(s => s.Id).ToListAsync();

            if (recordsInDb.Any())
            {
                entries = fetchedEntities.Where(m => !recordsInDb.Contains(m.Id)).ToList();
                
            }
            else
            {
                entries.AddRange(fetchedEntities);
            }
            return entries;
        }

        /// <summary>
        /// Like GetUpdated, but it does not check IsDeleted. A fetched item that is flagged deleted
        /// and has a later ModifiedTime is still returned.
        /// </summary>
        public static async Task<ICollection<TModel>> GetUpdatedItems<TModel, TKey>(this System.Linq.IQueryable<TModel> ModelContext, ICollection<TModel> fetchedEntities) where TModel : JobTaskItem
        {
            var entries = new List<TModel>();

            var fetchedIds = fetchedEntities.Select(s => s.Id).ToList();
            var inDbQuery = await ModelContext.Where(m => fetchedIds.Contains(m.Id)).ToListAsync();

            foreach (var fromDb in inDbQuery)
            {
                var inlist = fetchedEntities.FirstOrDefault(d => d.Id.Equals(fromDb.Id));
                if (inlist != null)
                {
                    if (inlist.ModifiedTime > fromDb.ModifiedTime)
                    {
                        entries.Add(inlist);
                    }
                }
            }
            return entries;
        }
        /// <summary>
        /// Blocking JobTaskItem variant that returns fetched items whose ModifiedTime is strictly
        /// later than the stored row's.
        /// </summary>
        public static ICollection<TModel> GetUpdatedItemsFromList<TModel>(this System.Linq.IQueryable<TModel> context, ICollection<TModel> fetchedEntities) where TModel : JobTaskItem
        {
            var updatedentries = new List<TModel>();

            // This is a deferred sequence over fetchedEntities, which the query below reads when
            // it is executed.
            var allIds = fetchedEntities.Select(s => s.Id);

            var inDbQuery = context.Where(m => allIds.Contains(m.Id)).ToList();

            foreach (var fromDb in inDbQuery)
            {
                var inlist = fetchedEntities.FirstOrDefault(d => d.Id.Equals(fromDb.Id));
                if (inlist != null)
                {
                    if (inlist.ModifiedTime > fromDb.ModifiedTime)
                    {
                        updatedentries.Add(inlist);
                    }
                }
            }
            return updatedentries;
        }
        
        /// <summary>
        /// The TryParse result is ignored. Null or unparsable input returns default(DateTime),
        /// which is DateTime.MinValue. Parsing follows the current culture's date format.
        /// </summary>
        public static DateTime ParseDate(string dt)
        {
            DateTime parsedDate;
            DateTime.TryParse(dt, out parsedDate);
            return parsedDate;

        }
    }
}
