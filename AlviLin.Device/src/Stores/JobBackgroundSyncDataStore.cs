/*
 * Pulls job data from the API in incremental batches and stages it in a temporary sync database.
 * Each step compares fetched sync metadata with rows already held in the temporary and main
 * databases, then writes adds, updates and deletes through raw SQL. SyncAll runs the steps in a
 * fixed order: jobs, locations, contacts, attributes, job items, task notes, assets, asset
 * attributes and finally task items. Earlier steps fill the AssignedJobIds, AssignedJobItemIds and
 * AssignedAssetIds lists, and later steps read them to decide which rows count as assigned and
 * which move each step's watermark in settings. Task items differ: during a manual sync they are
 * written straight into the main database and their staged copies removed, while an automatic sync
 * only stages them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using AlviLin.DataDomain.Common.Models;
using AlviLin.DataDomain.Common.Models.Constants;
using AlviLin.DataDomain.Common.Models.Identity;
using AlviLin.DataDomain.Common.Models.JobModels;
using AlviLin.DataDomain.Common.Models.Spatial;
using AlviLin.DataDomain.Common.Sync;
using AlviLin.DataDomain.DeviceDb;
using AlviLin.Device.Foundation;
using AlviLin.Device.Interfaces;
using AlviLin.Device.Interfaces.DataStores;
using AlviLin.Device.Interfaces.Logging;
using AlviLin.Device.Models;
using AlviLin.Device.Services;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Prism.Services;
using Xamarin.Forms;

namespace AlviLin.Device.Stores
{
	/// <summary>
	/// One instance carries state between the steps of a sync. The three Assigned id lists and the
	/// flags below are set by earlier steps and read by later ones, so running a step outside the
	/// SyncAll order changes which rows it treats as assigned. The lists are only appended to in
	/// this class and can hold the same id more than once, which Contains tolerates.
	/// </summary>
	public class JobBackgroundSyncDataStore : IJobBackgroundSyncDataStore
	{
		/// <summary>
		/// Performs every staged insert and update below against whichever context is passed:
		/// SyncDb for staging, and AppDb for direct task item writes.
		/// </summary>
		private readonly DataStoreRawSqlHelper _rawSqlHelper;
		private readonly IApiClientService _apiClientService;
		private readonly IPageDialogService _pageDialogService;
		private readonly INLogger _logger;
		private readonly IJobItemDataStore _jobItemDataStore;
		private readonly IDeviceDbContextService _deviceDbContextService;
		private readonly IAlviLinSettings _settings;

		/// <summary>
		/// Holds ids of jobs assigned to the user, plus ids of locations, contacts and attributes
		/// found under those jobs. SyncJobItemsAsync and SyncAssetsAsync match JobId against it.
		/// </summary>
		private List<Guid> AssignedJobIds { get; } = new List<Guid>();
		/// <summary>
		/// Holds ids of job items under assigned jobs, then ids of notes on those items.
		/// SyncJobItemsAsync fills it before SyncJobTaskNotesAsync reads it.
		/// </summary>
		private List<Guid> AssignedJobItemIds { get; } = new List<Guid>();
		/// <summary>
		/// Holds ids of assets under assigned jobs and their direct children in the same batch.
		/// SyncJobAssetAttributesAsync sends this list to the API, then appends attribute ids and
		/// every staged asset id.
		/// </summary>
		private List<Guid> AssignedAssetIds { get; } = new List<Guid>();

		public JobBackgroundSyncDataStore(IApiClientService apiClientService, IDeviceDbContextService deviceDbContextService, IPageDialogService pageDialogService,
			IAlviLinLoggingService logger, IJobItemDataStore jobItemDataStore, IAlviLinSettings settings)
		{
			_deviceDbContextService = deviceDbContextService;
			_apiClientService = apiClientService;
			_pageDialogService = pageDialogService;
			// The same logger is handed to the context service, so the service logs through the
			// logger created for this type.
			_logger = logger.GetLogger(GetType());
			_deviceDbContextService.Logger = _logger;
			_jobItemDataStore = jobItemDataStore;
			_settings = settings;

			_rawSqlHelper = new DataStoreRawSqlHelper();
		}

		/// <summary>
		/// Both contexts are fetched from the service on every access instead of being held in
		/// fields, so whichever instance the service currently holds is used. ResetJobDb asks the
		/// service to reset it.
		/// </summary>
		private DeviceDataContext AppDb => _deviceDbContextService.DbContext;
		private TempAlviLinDatabase SyncDb => _deviceDbContextService.TempDbContext;

		/// <summary>
		/// Cleared at the start of SyncAll and set true only after a manual sync commits job task
		/// item updates to the main database.
		/// </summary>
		public bool JobHasUpdates { get; set; }
		public bool JobLocationHasUpdates { get; set; }
		/// <summary>
		/// Set per run by SyncAll. When true, task items go straight into AppDb, progress messages
		/// are broadcast and LogDebug writes. When false, task items are only staged.
		/// </summary>
		public bool IsManualSync { get; set; }
		/// <summary>
		/// Holds the number of jobs the API returned in SyncJobsAsync for the current SyncAll. It
		/// is reset to 0 first, so it stays 0 when that step throws.
		/// </summary>
		public int AffectedJobs { get; set; }
		/// <summary>
		/// Read by FinalizeSync; when true, the job databases are reset even after an automatic
		/// sync.
		/// </summary>
		private bool IsFreshSync { get; set; }

		/// <summary>
		/// Resets the HTTP clients of both the API client and the job item store.
		/// </summary>
		public void ResetHttpClient()
		{
			_apiClientService.ResetHttpClient();
			_jobItemDataStore.ResetHttpClient();
		}

		/// <summary>
		/// Merges staged and main-database metadata into one view of what the device already holds.
		/// With no staged rows it returns the main list, and with no main rows it returns the
		/// staged list. Otherwise, for ids whose main entry matches a staged one under
		/// SyncMetaUpdateComparer, it keeps the staged entry. It also keeps staged entries that
		/// SyncMetaIdComparer finds absent from main, plus the remaining main entries. Example:
		/// staged {A, B}, main {B, C}, where A is absent from main and B matches, gives staged B,
		/// A, then main C.
		/// </summary>
		private ICollection<SyncMetaData<Guid>> GetSyncMetaData(ICollection<SyncMetaData<Guid>> tempData, ICollection<SyncMetaData<Guid>> mainData)
		{
			var results = new List<SyncMetaData<Guid>>();
			if (tempData.Count > 0)
			{
				if (mainData.Any())
				{
					var adds = tempData.Except(mainData, new SyncMetaIdComparer()).ToList();
					// Intersect yields elements of mainData, distinct under the comparer, so each
					// matched id is listed once.
					var updatedIds = mainData.Intersect(tempData, new SyncMetaUpdateComparer()).Select(a => a.Id).ToList();
					if (updatedIds.Any())
						results.AddRange(tempData.Where(a => updatedIds.Contains(a.Id)));
					results.AddRange(adds);
					// Main entries for matched ids are left out, so each such id appears once, in
					// its staged form.
					results.AddRange(mainData.Where(a => !updatedIds.Contains(a.Id)));
				}
				else
				{
					results.AddRange(tempData);
				}
			}
			else
			{
				results.AddRange(mainData);
			}

			return results;
		}

		/// <summary>
		/// Does the same merge as GetSyncMetaData over whole entities, using SyncComparer for
		/// absent rows and SyncUpdateComparer for matches. The task item and asset attribute steps
		/// call it with entities instead of metadata. The first argument's version wins for matched
		/// ids, so argument order matters.
		/// </summary>
		private ICollection<ISyncEntity<Guid>> GetSyncData(ICollection<ISyncEntity<Guid>> tempData, ICollection<ISyncEntity<Guid>> mainData)
		{
			var results = new List<ISyncEntity<Guid>>();
			if (tempData.Count > 0)
			{
				if (mainData.Any())
				{
					var adds = tempData.Except(mainData, new SyncComparer<ISyncEntity<Guid>>()).ToList();
					var updatedIds = mainData.Intersect(tempData, new SyncUpdateComparer<ISyncEntity<Guid>>()).Select(a => a.Id).ToList();
					if (updatedIds.Any())
						results.AddRange(tempData.Where(a => updatedIds.Contains(a.Id)));
					results.AddRange(adds);
					results.AddRange(mainData.Where(a => !updatedIds.Contains(a.Id)));
				}
				else
				{
					results.AddRange(tempData);
				}
			}
			else
			{
				results.AddRange(mainData);
			}

			return results;
		}

		/// <summary>
		/// Fetches jobs changed since LastJobSync, records the user's assigned job ids, stages new,
		/// changed and deleted jobs in one temp transaction, then advances the watermark. Returns
		/// how many jobs the API sent, not how many rows were written.
		/// </summary>
		public async Task<int> SyncJobsAsync(AlviLinUser user)
		{
			var sw = Stopwatch.StartNew();
			Debug.WriteLine("SyncJobsAsync : Start");
			// ParseDate turns the stored watermark string into the lower bound sent to the API.
			var lastMod = SyncHelper.ParseDate(_settings.LastJobSync);
			// With no jobs visible in the main database, the watermark is ignored and everything
			// is fetched from DateTime.MinValue. This check goes through global query filters,
			// while the comparison below uses IgnoreQueryFilters.
			if (!await AppDb.Jobs.AnyAsync())
				lastMod = DateTime.MinValue;
			var dataFromApi = await _apiClientService.GetJobs(lastMod);
			sw.Stop();
			LogEvent("SyncJobsAsync: Get Data from API", _settings.UserName,
				$"Elapsed: {sw.Elapsed.TotalSeconds} secs, LastMod = {lastMod}, Result = {dataFromApi.Count}");
			// A job counts as assigned when its AssignedUserId equals the user's Id; later steps
			// match child rows against these ids.
			var assigned = dataFromApi.Where(t => t.AssignedUserId == user.Id).ToList();
			if (assigned.Any())
				AssignedJobIds.AddRange(assigned.Select(a => a.Id));
			// Only sync metadata is compared; the full API objects stay in dataFromApi so they can
			// be serialised into staged rows.
			var apiDelta = dataFromApi.Select(a => a.GetSyncMetaData()).ToList();
			var tempData = await SyncDb.Jobs.ToListAsync();
			// Builds what the device already holds: staged jobs merged with every main-database
			// job, including rows hidden by query filters.
			var existingData = GetSyncMetaData(tempData.Select(a => a.GetSyncMetaData()).ToList(), (await AppDb.Jobs.AsNoTracking().IgnoreQueryFilters().ToListAsync()).Select(a => a.GetSyncMetaData()).ToList());
			// Staged jobs owned by the user count as assigned too, so children of jobs staged on
			// an earlier run still match. Ids already added above are added again.
			AssignedJobIds.AddRange(tempData.Where(a => a.Owner == user.Id).Select(a => a.Id));

			// All staging writes for this step share one temp transaction. If anything throws
			// before the commit, the using block disposes it uncommitted and nothing from this
			// step is kept.
			using (await SyncDb.Database.BeginTransactionAsync())
			{
				// With nothing held yet, the else branch stages every fetched job as an add.
				if (existingData.Any())
				{
					// Fetched ids that SyncMetaIdComparer finds absent from what the device holds.
					var deltaAdds = apiDelta.Except(existingData, new SyncMetaIdComparer()).Select(a => a.Id).ToList();
					IEnumerable<Job> adds = new List<Job>();
					// Ids held on the device whose metadata matches a fetched entry under
					// SyncMetaUpdateComparer.
					var updatedIds = existingData.Intersect(apiDelta, new SyncMetaUpdateComparer()).Select(a => a.Id).ToList();
					if (updatedIds.Any())
						adds = dataFromApi.Where(a => updatedIds.Contains(a.Id) && tempData.All(t => t.Id != a.Id));

					// adds stays a lazy query, so Any, Count and the loop each re-run the filters
					// over dataFromApi.
					adds = adds.Concat(dataFromApi.Where(a => deltaAdds.Contains(a.Id)));
					if (adds.Any())
					{
						LogDebug($"Adding {adds.Count()} jobs");
						foreach (var add in adds)
						{
							// A new staged row carries AssignedUserId in Owner, the full job as
							// JSON in Data, and State Added.
							var data = new TempJobModel
							{
								Id = add.Id,
								ModifiedTime = add.ModifiedTime,
								CreatedTime = add.CreatedTime,
								State = AbstractTempModel.Added,
								ModifiedBy = add.ModifiedBy,
								Owner = add.AssignedUserId,
								IsDeleted = add.IsDeleted,
								Data = JsonConvert.SerializeObject(add)
							};
							await _rawSqlHelper.AddJobTempRawSql(data, SyncDb);
						}
					}

					if (updatedIds.Any())
					{
						LogDebug($"Updating {updatedIds.Count} jobs");
						// Only matched ids that already have a staged row are rewritten here. The
						// row loaded into tempData is changed in memory and written back with raw
						// SQL.
						foreach (var id in updatedIds.Where(i => tempData.Any(t => t.Id == i)))
						{
							var entity = dataFromApi.First(t => t.Id == id);
							// Rows held only in the main database were staged by the adds above.
							var temp = tempData.First(t => t.Id == id);
							temp.Owner = entity.AssignedUserId;
							temp.ModifiedTime = entity.ModifiedTime;
							temp.ModifiedBy = entity.ModifiedBy;
							temp.IsDeleted = entity.IsDeleted;
							temp.Data = JsonConvert.SerializeObject(entity);
							await _rawSqlHelper.UpdateJobTempRawSql(temp, SyncDb);
						}
					}

					// Covers every fetched job flagged IsDeleted. Only jobs staged before this
					// step started are touched, by copying the flag and ModifiedTime onto the
					// staged row.
					var deltaDeletes = apiDelta.Where(a => a.IsDeleted).Select(a => a.Id).ToList();
					if (deltaDeletes.Any())
					{
						var deletes = dataFromApi.Where(a => deltaDeletes.Contains(a.Id) && tempData.Any(t => t.Id == a.Id));
						LogDebug($"Deleting {deltaDeletes.Count} jobs");
						foreach (var d in deletes)
						{
							var temp = tempData.FirstOrDefault(t => t.Id == d.Id);
							if (temp != null)
							{
								temp.IsDeleted = d.IsDeleted;
								temp.ModifiedTime = d.ModifiedTime;
								await _rawSqlHelper.UpdateJobTempRawSql(temp, SyncDb);
							}
						}
					}
				}
				else
				{
					LogDebug($"Adding {apiDelta.Count} jobs");
					// Every fetched job is in apiDelta, so this selects all of dataFromApi.
					var adds = dataFromApi.Where(a => apiDelta.Any(x => x.Id == a.Id));
					foreach (var add in adds)
					{
						var data = new TempJobModel
						{
							Id = add.Id,
							ModifiedTime = add.ModifiedTime,
							CreatedTime = add.CreatedTime,
							State = AbstractTempModel.Added,
							ModifiedBy = add.ModifiedBy,
							Owner = add.AssignedUserId,
							IsDeleted = add.IsDeleted,
							Data = JsonConvert.SerializeObject(add)
						};
						await _rawSqlHelper.AddJobTempRawSql(data, SyncDb);
					}
				}

				// The commit is reached only after every staged write in this step succeeded.
				SyncDb.Database.CommitTransaction();
			}

			// Unlike the child steps, the job watermark is the newest ModifiedTime over all
			// fetched jobs, assigned or not. When nothing came back it is kept.
			_settings.LastJobSync = dataFromApi.Any() ? dataFromApi.Max(j => j.ModifiedTime).ToString("o") : _settings.LastJobSync;
			// Returns the fetched count, which SyncAll stores in AffectedJobs.
			return apiDelta.Count;
		}

		/// <summary>
		/// Stages job locations through the same flow as SyncJobsAsync. The watermark is not reset
		/// when the main table is empty, and only locations under assigned jobs move
		/// LastLocationSync.
		/// </summary>
		public async Task SyncLocationsAsync(string userId)
		{
			var sw = Stopwatch.StartNew();
			var lastMod = SyncHelper.ParseDate(_settings.LastLocationSync);
			var dataFromApi = await _apiClientService.GetJobLocations(lastMod);
			sw.Stop();
			LogEvent("SyncLocationsAsync: Get Data from API", _settings.UserName,
				$"Elapsed: {sw.Elapsed.TotalSeconds} secs, LastMod = {lastMod}, Result = {dataFromApi.Count}");
			// Picks locations under an assigned job; a location with no JobId never counts. Their
			// own ids are appended to AssignedJobIds as well.
			var assigned = dataFromApi.Where(a => a.JobId.HasValue && AssignedJobIds.Contains(a.JobId.Value)).ToList();
			if (assigned.Any())
				AssignedJobIds.AddRange(assigned.Select(a => a.Id));

			var apiDelta = dataFromApi.Select(a => a.GetSyncMetaData()).ToList();
			var tempData = await SyncDb.JobLocations.ToListAsync();
			var existingData = GetSyncMetaData(tempData.Select(a => a.GetSyncMetaData()).ToList(), (await AppDb.JobLocations.AsNoTracking().IgnoreQueryFilters().ToListAsync()).Select(a => a.GetSyncMetaData()).ToList());
			// Staged locations under assigned jobs are counted too, matched against the list after
			// this batch's ids were added.
			AssignedJobIds.AddRange(tempData.Where(a => a.JobId.HasValue && AssignedJobIds.Contains(a.JobId.Value)).Select(a => a.Id));

			// Uses the synchronous BeginTransaction where SyncJobsAsync awaits the async form;
			// commit and dispose behave the same.
			using (SyncDb.Database.BeginTransaction())
			{
				if (existingData.Any())
				{
					var deltaAdds = apiDelta.Except(existingData, new SyncMetaIdComparer()).Select(a => a.Id).ToList();
					IEnumerable<JobLocation> adds = new List<JobLocation>();
					var updatedIds = existingData.Intersect(apiDelta, new SyncMetaUpdateComparer()).Select(a => a.Id).ToList();
					if (updatedIds.Any())
						adds = dataFromApi.Where(a => updatedIds.Contains(a.Id) && tempData.All(t => t.Id != a.Id));

					adds = adds.Concat(dataFromApi.Where(a => deltaAdds.Contains(a.Id)));
					if (adds.Any())
					{
						LogDebug($"Adding {adds.Count()} job locations");
						foreach (var add in adds)
						{
							var data = new TempJobLocationModel
							{
								Id = add.Id,
								ModifiedTime = add.ModifiedTime,
								CreatedTime = add.CreatedTime,
								State = AbstractTempModel.Added,
								ModifiedBy = add.ModifiedBy,
								IsDeleted = add.IsDeleted,
								Data = JsonConvert.SerializeObject(add),
								JobId = add.JobId
							};
							await _rawSqlHelper.AddJobLocationTempRawSql(data, SyncDb);
						}
					}

					if (updatedIds.Any())
					{
						LogDebug($"Updating {updatedIds.Count()} job locations");
						// JobId is rewritten too, so a location moved to another job follows it.
						foreach (var id in updatedIds.Where(i => tempData.Any(t => t.Id == i)))
						{
							var entity = dataFromApi.First(t => t.Id == id);
							var temp = tempData.First(t => t.Id == id);
							temp.JobId = entity.JobId;
							temp.ModifiedTime = entity.ModifiedTime;
							temp.ModifiedBy = entity.ModifiedBy;
							temp.IsDeleted = entity.IsDeleted;
							temp.Data = JsonConvert.SerializeObject(entity);
							await _rawSqlHelper.UpdateJobLocationTempRawSql(temp, SyncDb);
						}
					}

					var deltaDeletes = apiDelta.Where(a => a.IsDeleted).Select(a => a.Id).ToList();

					Debug.WriteLine($"SyncLocationsAsync:Deltas, Adds={deltaAdds.Count}, Updates={updatedIds.Count} Deletes={deltaDeletes.Count}");

					if (deltaDeletes.Any())
					{
						var deletes = dataFromApi.Where(a => deltaDeletes.Contains(a.Id) && tempData.Any(t => t.Id == a.Id));
						LogDebug($"Deleting {deltaDeletes.Count} job locations");
						foreach (var d in deletes)
						{
							// First cannot miss here, because deletes was filtered to ids present
							// in tempData.
							var temp = tempData.First(t => t.Id == d.Id);
							temp.IsDeleted = d.IsDeleted;
							temp.ModifiedTime = d.ModifiedTime;
							await _rawSqlHelper.UpdateJobLocationTempRawSql(temp, SyncDb);
						}
					}
				}
				else
				{
					// The initial path logs only when there is something to add; with an empty
					// batch the loop below writes nothing.
					if (apiDelta.Any())
						LogDebug($"Adding initial {apiDelta.Count} job locations");

					var adds = dataFromApi.Where(a => apiDelta.Any(x => x.Id == a.Id));
					foreach (var add in adds)
					{
						var data = new TempJobLocationModel
						{
							Id = add.Id,
							ModifiedTime = add.ModifiedTime,
							CreatedTime = add.CreatedTime,
							State = AbstractTempModel.Added,
							ModifiedBy = add.ModifiedBy,
							IsDeleted = add.IsDeleted,
							Data = JsonConvert.SerializeObject(add),
							JobId = add.JobId
						};
						await _rawSqlHelper.AddJobLocationTempRawSql(data, SyncDb);
					}
				}

				SyncDb.Database.CommitTransaction();
			}

			// The watermark advances only from locations linked to assigned jobs. Unassigned rows
			// returned in the same batch can be fetched again next time. With no assigned rows it
			// is kept.
			_settings.LastLocationSync = assigned.Any() ? assigned.Max(j => j.ModifiedTime).ToString("o") : _settings.LastLocationSync;
		}

		/// <summary>
		/// Stages job contacts the same way as locations: they are matched against AssignedJobIds
		/// by JobId, written through the contact raw SQL helpers, and only assigned rows move the
		/// watermark.
		/// </summary>
		public async Task SyncContactsAsync(string userId)
		{
			var sw = Stopwatch.StartNew();

			var lastMod = SyncHelper.ParseDate(_settings.LastContactSync);
			var dataFromApi = await _apiClientService.GetJobContacts(lastMod);
			sw.Stop();
			LogEvent("SyncContactsAsync: Get Data from API", _settings.UserName,
				$"Elapsed: {sw.Elapsed.TotalSeconds} secs, LastMod = {lastMod}, Result = {dataFromApi.Count}");
			// Contacts without a JobId never count as assigned; assigned contact ids join
			// AssignedJobIds.
			var assigned = dataFromApi.Where(a => a.JobId.HasValue && AssignedJobIds.Contains(a.JobId.Value)).ToList();
			if (assigned.Any())
				AssignedJobIds.AddRange(assigned.Select(a => a.Id));

			var apiDelta = dataFromApi.Select(a => a.GetSyncMetaData()).ToList();
			var tempData = await SyncDb.JobContacts.ToListAsync();
			var existingData = GetSyncMetaData(tempData.Select(a => a.GetSyncMetaData()).ToList(), (await AppDb.JobContacts.AsNoTracking().IgnoreQueryFilters().ToListAsync()).Select(a => a.GetSyncMetaData()).ToList());
			// Staged contacts under assigned jobs are counted as well.
			AssignedJobIds.AddRange(tempData.Where(a => a.JobId.HasValue && AssignedJobIds.Contains(a.JobId.Value)).Select(a => a.Id));

			using (SyncDb.Database.BeginTransaction())
			{
				if (existingData.Any())
				{
					var deltaAdds = apiDelta.Except(existingData, new SyncMetaIdComparer()).Select(a => a.Id).ToList();
					IEnumerable<JobContact> adds = new List<JobContact>();
					var updatedIds = existingData.Intersect(apiDelta, new SyncMetaUpdateComparer()).Select(a => a.Id).ToList();
					if (updatedIds.Any())
						adds = dataFromApi.Where(a => updatedIds.Contains(a.Id) && tempData.All(t => t.Id != a.Id));

					adds = adds.Concat(dataFromApi.Where(a => deltaAdds.Contains(a.Id)));
					if (adds.Any())
					{
						LogDebug($"Adding {adds.Count()} job contacts");
						foreach (var add in adds)
						{
							var data = new TempJobContactModel
							{
								Id = add.Id,
								ModifiedTime = add.ModifiedTime,
								CreatedTime = add.CreatedTime,
								State = AbstractTempModel.Added,
								ModifiedBy = add.ModifiedBy,
								IsDeleted = add.IsDeleted,
								Data = JsonConvert.SerializeObject(add),
								JobId = add.JobId
							};
							await _rawSqlHelper.AddJobContactTempRawSql(data, SyncDb);
						}
					}

					if (updatedIds.Any())
					{
						LogDebug($"Updating {updatedIds.Count()} job contacts");
						foreach (var id in updatedIds.Where(i => tempData.Any(t => t.Id == i)))
						{
							var entity = dataFromApi.First(t => t.Id == id);
							var temp = tempData.First(t => t.Id == id);
							temp.JobId = entity.JobId;
							temp.ModifiedTime = entity.ModifiedTime;
							temp.ModifiedBy = entity.ModifiedBy;
							temp.IsDeleted = entity.IsDeleted;
							temp.Data = JsonConvert.SerializeObject(entity);
							await _rawSqlHelper.UpdateJobContactTempRawSql(temp, SyncDb);
						}
					}

					var deltaDeletes = apiDelta.Where(a => a.IsDeleted).Select(a => a.Id).ToList();

					Debug.WriteLine($"SyncContactsAsync:Deltas, Adds={deltaAdds.Count}, Updates={updatedIds.Count} Deletes={deltaDeletes.Count}");

					if (deltaDeletes.Any())
					{
						var deletes = dataFromApi.Where(a => deltaDeletes.Contains(a.Id) && tempData.Any(t => t.Id == a.Id));
						LogDebug($"Deleting {deltaDeletes.Count} job contacts");
						foreach (var d in deletes)
						{
							var temp = tempData.First(t => t.Id == d.Id);
							temp.IsDeleted = d.IsDeleted;
							temp.ModifiedTime = d.ModifiedTime;
							await _rawSqlHelper.UpdateJobContactTempRawSql(temp, SyncDb);
						}
					}
				}
				else
				{
					// Logs the count before writing; with an empty batch it logs zero and writes
					// nothing.
					LogDebug($"Adding initial {apiDelta.Count} job contacts");
					var adds = dataFromApi.Where(x => apiDelta.Any(a => a.Id == x.Id));
					foreach (var add in adds)
					{
						var data = new TempJobContactModel
						{
							Id = add.Id,
							ModifiedTime = add.ModifiedTime,
							CreatedTime = add.CreatedTime,
							State = AbstractTempModel.Added,
							ModifiedBy = add.ModifiedBy,
							IsDeleted = add.IsDeleted,
							Data = JsonConvert.SerializeObject(add),
							JobId = add.JobId
						};
						await _rawSqlHelper.AddJobContactTempRawSql(data, SyncDb);
					}
				}

				SyncDb.Database.CommitTransaction();
			}

			// The contact watermark follows only assigned contacts, and is kept without them.
			_settings.LastContactSync = assigned.Any() ? assigned.Max(j => j.ModifiedTime).ToString("o") : _settings.LastContactSync;
		}

		/// <summary>
		/// Stages job attributes through the locations pattern, reading SyncDb.JobsAttributes and
		/// the main JobAttributes table.
		/// </summary>
		public async Task SyncAttibutesAsync(string userId)
		{
			var sw = Stopwatch.StartNew();
			var lastMod = SyncHelper.ParseDate(_settings.LastAttributeSync);
			var dataFromApi = await _apiClientService.GetJobAttributes(lastMod);
			sw.Stop();
			LogEvent("SyncAttibutesAsync: Get Data from API", _settings.UserName,
				$"Elapsed: {sw.Elapsed.TotalSeconds} secs, LastMod = {lastMod}, Result = {dataFromApi.Count}");
			// Attribute ids under assigned jobs join AssignedJobIds too.
			var assigned = dataFromApi.Where(a => a.JobId.HasValue && AssignedJobIds.Contains(a.JobId.Value)).ToList();
			if (assigned.Any())
				AssignedJobIds.AddRange(assigned.Select(a => a.Id));

			var apiDelta = dataFromApi.Select(a => a.GetSyncMetaData()).ToList();
			var tempData = await SyncDb.JobsAttributes.ToListAsync();
			var existingData = GetSyncMetaData(tempData.Select(a => a.GetSyncMetaData()).ToList(), (await AppDb.JobAttributes.AsNoTracking().IgnoreQueryFilters().ToListAsync()).Select(a => a.GetSyncMetaData()).ToList());
			AssignedJobIds.AddRange(tempData.Where(a => a.JobId.HasValue && AssignedJobIds.Contains(a.JobId.Value)).Select(a => a.Id));

			using (SyncDb.Database.BeginTransaction())
			{
				if (existingData.Any())
				{
					var deltaAdds = apiDelta.Except(existingData, new SyncMetaIdComparer()).Select(a => a.Id).ToList();
					IEnumerable<JobAttribute> adds = new List<JobAttribute>();
					var updatedIds = existingData.Intersect(apiDelta, new SyncMetaUpdateComparer()).Select(a => a.Id).ToList();
					if (updatedIds.Any())
						adds = dataFromApi.Where(a => updatedIds.Contains(a.Id) && tempData.All(t => t.Id != a.Id));

					adds = adds.Concat(dataFromApi.Where(a => deltaAdds.Contains(a.Id)));
					if (adds.Any())
					{
						LogDebug($"Adding {adds.Count()} job attributes");
						foreach (var a in adds)
						{
							var data = new TempJobAttributeModel
							{
								Id = a.Id,
								ModifiedTime = a.ModifiedTime,
								CreatedTime = a.CreatedTime,
								State = AbstractTempModel.Added,
								ModifiedBy = a.ModifiedBy,
								IsDeleted = a.IsDeleted,
								Data = JsonConvert.SerializeObject(a),
								JobId = a.JobId
							};
							await _rawSqlHelper.AddJoAttributeTempRawSql(data, SyncDb);
						}
					}

					if (updatedIds.Any())
					{
						LogDebug($"Updating {updatedIds.Count()} job attributes");
						foreach (var id in updatedIds.Where(i => tempData.Any(t => t.Id == i)))
						{
							var entity = dataFromApi.First(t => t.Id == id);
							var temp = tempData.First(t => t.Id == id);
							// JobId is rewritten on update, so an attribute moved to another job
							// follows it.
							temp.JobId = entity.JobId;
							temp.ModifiedTime = entity.ModifiedTime;
							temp.ModifiedBy = entity.ModifiedBy;
							temp.IsDeleted = entity.IsDeleted;
							temp.Data = JsonConvert.SerializeObject(entity);
							await _rawSqlHelper.UpdateJobAttributeTempRawSql(temp, SyncDb);
						}
					}

					var deltaDeletes = apiDelta.Where(a => a.IsDeleted).Select(a => a.Id).ToList();

					Debug.WriteLine($"SyncAttibutesAsync:Deltas, Adds={deltaAdds.Count}, Updates={updatedIds.Count} Deletes={deltaDeletes.Count}");
					if (deltaDeletes.Any())
					{
						var deletes = dataFromApi.Where(a => deltaDeletes.Contains(a.Id) && tempData.Any(t => t.Id == a.Id));

						LogDebug($"Deleting {deltaDeletes.Count} job attributes");
						foreach (var d in deletes)
						{
							var temp = tempData.First(t => t.Id == d.Id);
							temp.IsDeleted = d.IsDeleted;
							temp.ModifiedTime = d.ModifiedTime;
							await _rawSqlHelper.UpdateJobAttributeTempRawSql(temp, SyncDb);
						}
					}
				}
				else
				{
					LogDebug($"Adding initial {apiDelta.Count} job attributes");
					var adds = dataFromApi.Where(x => apiDelta.Any(a => a.Id == x.Id));
					foreach (var a in adds)
					{
						var data = new TempJobAttributeModel
						{
							Id = a.Id,
							ModifiedTime = a.ModifiedTime,
							CreatedTime = a.CreatedTime,
							State = AbstractTempModel.Added,
							ModifiedBy = a.ModifiedBy,
							IsDeleted = a.IsDeleted,
							Data = JsonConvert.SerializeObject(a),
							JobId = a.JobId
						};
						await _rawSqlHelper.AddJoAttributeTempRawSql(data, SyncDb);
					}
				}

				SyncDb.Database.CommitTransaction();
			}

			// The attribute watermark follows only assigned attributes, and is kept without them.
			_settings.LastAttributeSync = assigned.Any() ? assigned.Max(j => j.ModifiedTime).ToString("o") : _settings.LastAttributeSync;
		}

		/// <summary>
		/// Stages task notes matched against AssignedJobItemIds. For each note it adds or updates,
		/// it queues every attachment whose RemoteLocation is neither MediaConstants.IsSigned nor
		/// HasRemoteValue for upload by media id.
		/// </summary>
		public async Task SyncJobTaskNotesAsync(string userId)
		{
			var sw = Stopwatch.StartNew();

			var lastMod = SyncHelper.ParseDate(_settings.LastJobNoteSync);
			var dataFromApi = await _apiClientService.GetJobTaskNotes(lastMod);
			sw.Stop();
			LogEvent("SyncJobTaskNotesAsync: Get Data from API", _settings.UserName,
				$"Elapsed: {sw.Elapsed.TotalSeconds} secs, LastMod = {lastMod}, Result = {dataFromApi.Count}");
			// JobItemId.Value throws InvalidOperationException for a note with no JobItemId, which
			// fails the step and so SyncAll. AssignedJobItemIds must already hold this run's
			// items; SyncAll ensures this by running SyncJobItemsAsync first.
			var assigned = dataFromApi.Where(a => AssignedJobItemIds.Contains(a.JobItemId.Value)).ToList();
			if (assigned.Any())
				AssignedJobItemIds.AddRange(assigned.Select(a => a.Id));

			var apiDelta = dataFromApi.Select(a => a.GetSyncMetaData()).ToList();
			var tempData = await SyncDb.JobTaskNotes.ToListAsync();
			var existingData = GetSyncMetaData(tempData.Select(a => a.GetSyncMetaData()).ToList(), (await AppDb.JobTaskNotes.AsNoTracking().IgnoreQueryFilters().ToListAsync()).Select(a => a.GetSyncMetaData()).ToList());
			// Staged notes on assigned items are counted as well.
			AssignedJobItemIds.AddRange(tempData.Where(a => AssignedJobItemIds.Contains(a.JobItemId.Value)).Select(a => a.Id));

			using (SyncDb.Database.BeginTransaction())
			{
				if (existingData.Any())
				{
					var deltaAdds = apiDelta.Except(existingData, new SyncMetaIdComparer()).Select(a => a.Id).ToList();
					IEnumerable<JobTaskNote> adds = new List<JobTaskNote>();
					var updatedIds = existingData.Intersect(apiDelta, new SyncMetaUpdateComparer()).Select(a => a.Id).ToList();
					if (updatedIds.Any())
						adds = dataFromApi.Where(a => updatedIds.Contains(a.Id) && tempData.All(t => t.Id != a.Id));

					adds = adds.Concat(dataFromApi.Where(a => deltaAdds.Contains(a.Id)));
					if (adds.Any())
					{
						LogDebug($"Adding {adds.Count()} job task notes");
						foreach (var att in adds)
						{
							var a = new TempNoteModel
							{
								Id = att.Id,
								ModifiedTime = att.ModifiedTime,
								CreatedTime = att.CreatedTime,
								State = AbstractTempModel.Added,
								ModifiedBy = att.ModifiedBy,
								JobItemId = att.JobItemId,
								IsDeleted = att.IsDeleted,
								Data = JsonConvert.SerializeObject(att)
							};
							await _rawSqlHelper.AddJobNotesTempRawSql(a, SyncDb);
							// Attachments that are signed or already hold a remote value are
							// skipped; each remaining media id is queued through settings.
							foreach (var media in att.Attachments.Where(m=> m.RemoteLocation != MediaConstants.IsSigned && m.RemoteLocation != MediaConstants.HasRemoteValue))
							{
								await _settings.AddPendingRemoteUploadAsync(media.Id);
							}
						}
					}

					if (updatedIds.Any())
					{
						LogDebug($"Updating {updatedIds.Count} job task notes");
						// Updates are chosen from dataFromApi here, and the staged row is marked
						// State Updated, which the jobs, locations, contacts and attributes steps
						// do not do.
						var updates = dataFromApi.Where(a => updatedIds.Contains(a.Id) && tempData.Any(t => t.Id == a.Id)).ToList();
						foreach (var att in updates)
						{
							var temp = tempData.First(t => t.Id == att.Id);
							temp.State = AbstractTempModel.Updated;
							temp.JobItemId = att.JobItemId;
							temp.ModifiedTime = att.ModifiedTime;
							temp.ModifiedBy = att.ModifiedBy;
							temp.IsDeleted = att.IsDeleted;
							temp.Data = JsonConvert.SerializeObject(att);
							await _rawSqlHelper.UpdateJobNotesTempRawSql(temp, SyncDb);
							foreach (var media in att.Attachments.Where(m => m.RemoteLocation != MediaConstants.IsSigned && m.RemoteLocation != MediaConstants.HasRemoteValue))
							{
								await _settings.AddPendingRemoteUploadAsync(media.Id);
							}
						}
					}

					var deltaDeletes = apiDelta.Where(a => a.IsDeleted).Select(a => a.Id).ToList();

					Debug.WriteLine($"SyncJobTaskNotesAsync:Deltas, Adds={deltaAdds.Count}, Updates={updatedIds.Count} Deletes={deltaDeletes.Count}");

					if (deltaDeletes.Any())
					{
						// The delete log counts only rows actually touched, not every flagged id.
						var deletes = dataFromApi.Where(a => deltaDeletes.Contains(a.Id) && tempData.Any(t => t.Id == a.Id));
						LogDebug($"Deleting {deletes.Count()} job task notes");
						foreach (var d in deletes)
						{
							var temp = tempData.First(t => t.Id == d.Id);
							temp.IsDeleted = d.IsDeleted;
							temp.ModifiedTime = d.ModifiedTime;
							await _rawSqlHelper.UpdateJobNotesTempRawSql(temp, SyncDb);
						}
					}
				}
				else
				{
					// This logs dataFromApi.Count, where the other steps log apiDelta.Count. The two are
					// equal.
					LogDebug($"Adding initial {dataFromApi.Count} job task notes");
					var adds = dataFromApi.Where(x => apiDelta.Any(a => a.Id == x.Id));
					foreach (var a in adds)
					{
						var data = new TempNoteModel
						{
							Id = a.Id,
							ModifiedTime = a.ModifiedTime,
							CreatedTime = a.CreatedTime,
							State = AbstractTempModel.Added,
							ModifiedBy = a.ModifiedBy,
							IsDeleted = a.IsDeleted,
							Data = JsonConvert.SerializeObject(a),
							JobItemId = a.JobItemId
						};
						await _rawSqlHelper.AddJobNotesTempRawSql(data, SyncDb);
						// Initial adds queue attachments with the same filter as the add path
						// above.
						foreach (var media in a.Attachments.Where(m => m.RemoteLocation != MediaConstants.IsSigned && m.RemoteLocation != MediaConstants.HasRemoteValue))
						{
							await _settings.AddPendingRemoteUploadAsync(media.Id);
						}
					}
				}

				SyncDb.Database.CommitTransaction();
			}

			// The note watermark follows only notes on assigned job items, and is kept without
			// them.
			_settings.LastJobNoteSync = assigned.Any() ? assigned.Max(j => j.ModifiedTime).ToString("o") : _settings.LastJobNoteSync;
		}

		/// <summary>
		/// Stages job items, both plain items and JobTask subtypes, under assigned jobs. Each
		/// assigned item's id joins AssignedJobItemIds for the note step that follows.
		/// </summary>
		public async Task SyncJobItemsAsync(string userId)
		{
			var sw = Stopwatch.StartNew();

			var lastMod = SyncHelper.ParseDate(_settings.LastJobItemSync);
			var dataFromApi = await _apiClientService.GetJobItems(lastMod);
			sw.Stop();
			LogEvent("SyncJobItemsAsync: Get Data from API", _settings.UserName,
				$"Elapsed: {sw.Elapsed.TotalSeconds} secs, LastMod = {lastMod}, Result = {dataFromApi.Count}");
			// JobId.Value throws for an item with no JobId. Items count only when their job is in
			// AssignedJobIds, which SyncJobsAsync filled.
			var assigned = dataFromApi.Where(t => AssignedJobIds.Contains(t.JobId.Value)).ToList();
			if (assigned.Any())
				AssignedJobItemIds.AddRange(assigned.Select(a => a.Id));
			var apiDelta = dataFromApi.Select(a => a.GetSyncMetaData()).ToList();
			var tempData = await SyncDb.JobItems.AsNoTracking().ToListAsync();
			var existingData = GetSyncMetaData(tempData.Select(a => a.GetSyncMetaData()).ToList(), (await AppDb.JobItems.AsNoTracking().IgnoreQueryFilters().ToListAsync()).Select(a => a.GetSyncMetaData()).ToList());
			// Staged items under assigned jobs are counted too.
			AssignedJobItemIds.AddRange(tempData.Where(a => AssignedJobIds.Contains(a.JobId.Value)).Select(a => a.Id));

			using (SyncDb.Database.BeginTransaction())
			{
				if (existingData.Any())
				{
					var deltaAdds = apiDelta.Except(existingData, new SyncMetaIdComparer()).Select(a => a.Id).ToList();
					IEnumerable<JobItem> adds = new List<JobItem>();
					var updatedIds = existingData.Intersect(apiDelta, new SyncMetaUpdateComparer()).Select(a => a.Id).ToList();
					if (updatedIds.Any())
						adds = dataFromApi.Where(a => updatedIds.Contains(a.Id) && tempData.All(t => t.Id != a.Id));

					adds = adds.Concat(dataFromApi.Where(a => deltaAdds.Contains(a.Id)));
					if (adds.Any())
					{
						LogDebug($"Adding {adds.Count()} job items");
						foreach (var add in adds)
						{
							var temp = new TempTaskModel()
							{
								Id = add.Id,
								ModifiedTime = add.ModifiedTime,
								CreatedTime = add.CreatedTime,
								State = AbstractTempModel.Added,
								ModifiedBy = add.ModifiedBy,
								JobId = add.JobId,
								IsDeleted = add.IsDeleted,
								Data = JsonConvert.SerializeObject(add),
								IsTask = add is JobTask
							};
							await _rawSqlHelper.AddJobItemTempRawSql(temp, SyncDb);
						}
					}

					if (updatedIds.Any())
					{
						LogDebug($"Updating {updatedIds.Count()} job items");
						foreach (var id in updatedIds.Where(i => tempData.Any(t => t.Id == i)))
						{
							var entity = dataFromApi.First(t => t.Id == id);
							var temp = tempData.First(t => t.Id == id);
							// The update rewrites JobId but not IsTask, which keeps the value it
							// was staged with.
							temp.JobId = entity.JobId;
							temp.ModifiedTime = entity.ModifiedTime;
							temp.ModifiedBy = entity.ModifiedBy;
							temp.IsDeleted = entity.IsDeleted;
							temp.Data = JsonConvert.SerializeObject(entity);
							await _rawSqlHelper.UpdateJobItemTempRawSql(temp, SyncDb);
						}
					}

					var deltaDeletes = apiDelta.Where(a => a.IsDeleted).Select(a => a.Id).ToList();

					Debug.WriteLine($"SyncJobItemsAsync:Deltas, Adds={deltaAdds.Count}, Updates={updatedIds.Count} Deletes={deltaDeletes.Count}");

					if (deltaDeletes.Any())
					{
						var deletes = dataFromApi.Where(a => deltaDeletes.Contains(a.Id) && tempData.Any(t => t.Id == a.Id));
						LogDebug($"Deleting {deletes.Count()} job items");
						foreach (var d in deletes)
						{
							var temp = tempData.First(t => t.Id == d.Id);
							temp.IsDeleted = d.IsDeleted;
							temp.ModifiedTime = d.ModifiedTime;
							await _rawSqlHelper.UpdateJobItemTempRawSql(temp, SyncDb);
						}
					}
				}
				else
				{
					LogDebug($"Adding initial {apiDelta.Count} job items");
					var adds = dataFromApi.Where(a => apiDelta.Any(x => x.Id == a.Id));
					foreach (var add in adds)
					{
						var temp = new TempTaskModel()
						{
							Id = add.Id,
							ModifiedTime = add.ModifiedTime,
							CreatedTime = add.CreatedTime,
							State = AbstractTempModel.Added,
							ModifiedBy = add.ModifiedBy,
							JobId = add.JobId,
							IsDeleted = add.IsDeleted,
							Data = JsonConvert.SerializeObject(add),
							IsTask = add is JobTask
						};
						await _rawSqlHelper.AddJobItemTempRawSql(temp, SyncDb);
					}
				}

				SyncDb.Database.CommitTransaction();
			}

			// The job item watermark follows only items under assigned jobs, and is kept without
			// them. SyncJobTaskItemsAsync may later clear it.
			_settings.LastJobItemSync = assigned.Any() ? assigned.Max(j => j.ModifiedTime).ToString("o") : _settings.LastJobItemSync;
		}

		/// <summary>
		/// Syncs job task items, which take a different route from the other steps. The fetch
		/// window may be widened back to the job item watermark, and rows are compared as whole
		/// entities. During a manual sync, adds, updates and deletes are written straight into
		/// AppDb in transactions and their staged copies removed; an automatic sync only stages
		/// them through AddOrUpdateTempTaskItems.
		/// </summary>
		public async Task SyncJobTaskItemsAsync(string userId)
		{
			var sw = Stopwatch.StartNew();
			var lastMod = SyncHelper.ParseDate(_settings.LastJobTaskItemSync);
			// An empty main table means a full fetch from MinValue.
			if (!await AppDb.JobTaskItems.AnyAsync())
				lastMod = DateTime.MinValue;
			// When LastJobItemSync is earlier than the task item watermark, the window starts just
			// before it. Example: a task item watermark of 10:00:05 and a job item watermark of
			// 10:00:00 give lastMod 09:59:59.9. A job item watermark of MinValue is used as is,
			// because subtracting from MinValue would throw ArgumentOutOfRangeException.
			if (lastMod > DateTime.MinValue && !string.IsNullOrEmpty(_settings.LastJobItemSync))
			{
				var d = SyncHelper.ParseDate(_settings.LastJobItemSync);
				if (d < lastMod)
					lastMod = d > DateTime.MinValue ? d.AddSeconds(-0.1) : d;
			}

			var dataFromApi = await _apiClientService.GetJobTaskItems(lastMod);
			sw.Stop();
			LogEvent("SyncJobTaskItemsAsync: Get Data from API", _settings.UserName,
				$"Elapsed: {sw.Elapsed.TotalSeconds} secs, LastMod = {lastMod}, Result = {dataFromApi.Count}");

			// An empty batch returns at once and leaves LastJobTaskItemSync untouched.
			if (dataFromApi.Any())
			{
				var updates = new List<ISyncEntity<Guid>>();
				var apiDelta = dataFromApi.Select(a => a as ISyncEntity<Guid>).ToList();
				var tempData = await SyncDb.JobTaskItems.AsNoTracking().ToListAsync();
				// Main task items are read without IgnoreQueryFilters, unlike the other steps'
				// main reads.
				var mainData = await AppDb.JobTaskItems.AsNoTracking().ToListAsync();
				// Merges staged and main rows, with staged versions winning for matched ids.
				var existingData = GetSyncData(tempData.Select(a => a as ISyncEntity<Guid>).ToList(), mainData.Select(a => a as ISyncEntity<Guid>).ToList());

				List<ISyncEntity<Guid>> adds;
				if (existingData.Any())
				{
					// Picks whole fetched entities that SyncComparer finds absent from what the
					// device holds.
					adds = apiDelta.Except(existingData, new SyncComparer<ISyncEntity<Guid>>()).ToList();
					var updatedIds = existingData.Intersect(apiDelta, new SyncUpdateComparer<ISyncEntity<Guid>>()).Select(a => a.Id).ToList();
					if (updatedIds.Any())
						updates = apiDelta.Where(a => updatedIds.Contains(a.Id)).ToList();
				}
				else
				{
					// With nothing held yet, every fetched task item is an add.
					adds = apiDelta.ToList();
				}

				// Covers every fetched row flagged deleted, whether or not it is also an add or
				// update, so one row can be written twice in a run.
				var deletes = apiDelta.Where(a => a.IsDeleted).ToList();

				if (adds.Any())
				{
					if (IsManualSync)
					{
						await UpdateSyncMessage($"Adding {adds.Count} job task item/s");
						var commitCounter = 0;
						try
						{
							// sw was stopped after the fetch and is resumed here, not restarted,
							// so the ADD elapsed time includes the API call.
							sw.Start();
							await StartAppDbTransaction();
							foreach (var add in adds)
							{
								commitCounter++;
								await _rawSqlHelper.AddTaskItemRawSql(add as JobTaskItem, AppDb);
								// The transaction is committed and a new one opened every 1000
								// rows. Example: 2500 adds commit after rows 1000 and 2000, then
								// the last 500 at the end.
								if (commitCounter >= 1000)
								{
									AppDb.Database.CommitTransaction();
									await StartAppDbTransaction();
									commitCounter = 0;
								}
							}

							AppDb.Database.CommitTransaction();
							// Staged copies of the written ids are then removed from the temp
							// database, outside any AppDb transaction.
							await DeleteTempTaskItems(adds.Select(a => a.Id).ToList());
						}
						catch
						{
							// Rolls back only the open batch; batches committed earlier stay in
							// AppDb. The exception is rethrown to SyncAll.
							AppDb.Database.RollbackTransaction();
							throw;
						}
						finally
						{
							sw.Stop();
						}
					}
					else
					{
						try
						{
							// An automatic sync stages the adds under AddOrUpdateTempTaskItems'
							// own temp transaction.
							await AddOrUpdateTempTaskItems(adds);
						}
						finally
						{
							sw.Stop();
						}
					}

					LogEvent("SyncJobTaskItemsAsync: ADD", _settings.UserName,
						$"Elapsed: {sw.Elapsed.TotalSeconds} secs, PROCESSED = {adds.Count}");
				}

				if (updates.Any())
				{
					// Restarted, so this elapsed time covers updates only.
					sw.Restart();
					if (IsManualSync)
					{
						try
						{
							await StartAppDbTransaction();
							await UpdateSyncMessage($"Updating {updates.Count} job task items");
							foreach (var update in updates)
							{
								await _rawSqlHelper.UpdateTaskItemRawSql(update as JobTaskItem, AppDb);
							}

							AppDb.Database.CommitTransaction();
							await DeleteTempTaskItems(updates.Select(a => a.Id).ToList());
							// Set only after the update batch is committed.
							JobHasUpdates = true;
						}
						catch
						{
							AppDb.Database.RollbackTransaction();
							throw;
						}
						finally
						{
							sw.Stop();
						}
					}
					else
					{
						try
						{
							await AddOrUpdateTempTaskItems(updates);
						}
						finally
						{
							sw.Stop();
						}
					}

					LogEvent("SyncJobTaskItemsAsync: UPDATE", _settings.UserName,
						$"Elapsed: {sw.Elapsed.TotalSeconds} secs, PROCESSED = {updates.Count}");
				}

				if (deletes.Any())
				{
					sw.Restart();
					if (IsManualSync)
					{
						try
						{
							await UpdateSyncMessage($"Deleting {deletes.Count} job task items");
							await StartAppDbTransaction();
							foreach (var delete in deletes)
							{
								// Deleted task items are written with the update statement,
								// carrying IsDeleted as the API sent it.
								await _rawSqlHelper.UpdateTaskItemRawSql(delete as JobTaskItem, AppDb);
							}

							AppDb.Database.CommitTransaction();
							await DeleteTempTaskItems(deletes.Select(a => a.Id).ToList());
						}
						catch
						{
							AppDb.Database.RollbackTransaction();
							throw;
						}
						finally
						{
							sw.Stop();
						}
					}
					else
					{
						try
						{
							await AddOrUpdateTempTaskItems(deletes);
						}
						finally
						{
							sw.Stop();
						}
					}

					LogEvent("SyncJobTaskItemsAsync: DELETE", _settings.UserName,
						$"Elapsed: {sw.Elapsed.TotalSeconds} secs, PROCESSED = {deletes.Count}");
				}

				// The watermark is the newest ModifiedTime among the rows just fetched.
				var last = dataFromApi.OrderBy(a => a.ModifiedTime).LastOrDefault();
				_settings.LastJobTaskItemSync = last != null ? last.ModifiedTime.ToString("o") : DateTime.Now.ToString("o");
			}
		}

		/// <summary>
		/// Stages assets. Assets under assigned jobs and their direct children within the same
		/// batch fill AssignedAssetIds, which SyncJobAssetAttributesAsync sends to the API next.
		/// The watermark follows all fetched assets.
		/// </summary>
		public async Task SyncAssetsAsync(string userId)
		{
			var sw = Stopwatch.StartNew();

			var lastMod = SyncHelper.ParseDate(_settings.LastJobAssetSync);
			var dataFromApi = await _apiClientService.GetJobAssets(lastMod);
			sw.Stop();
			LogEvent("SyncAssetsAsync: Get Data from API", _settings.UserName,
				$"Elapsed: {sw.Elapsed.TotalSeconds} secs, LastMod = {lastMod}, Result = {dataFromApi.Count}");
			// JobId.Value throws for an asset with no JobId.
			var parentIds = dataFromApi.Where(a => AssignedJobIds.Contains(a.JobId.Value)).Select(a => a.Id).ToList();

			AssignedAssetIds.AddRange(parentIds);
			foreach (var parent in parentIds)
			{
				// Covers one level only: children are looked up in this batch by ParentAssetId, so
				// grandchildren or children fetched on another run are not added here.
				var children = dataFromApi.Where(a => a.ParentAssetId == parent).Select(e => e.Id).ToList();
				if (children.Any())
					AssignedAssetIds.AddRange(children);
			}
			var apiDelta = dataFromApi.Select(a => a.GetSyncMetaData()).ToList();
			var tempData = await SyncDb.Assets.AsNoTracking().ToListAsync();
			var existingData = GetSyncMetaData(tempData.Select(a => a.GetSyncMetaData()).ToList(), (await AppDb.Assets.AsNoTracking().IgnoreQueryFilters().ToListAsync()).Select(a => a.GetSyncMetaData()).ToList());
			AssignedAssetIds.AddRange(tempData.Where(a => AssignedAssetIds.Contains(a.Id))
				.Select(a => a.Id));

			using (await SyncDb.Database.BeginTransactionAsync())
			{
				if (existingData.Any())
				{
					var deltaAdds = apiDelta.Except(existingData, new SyncMetaIdComparer()).Select(a => a.Id).ToList();
					IEnumerable<Asset> adds = new List<Asset>();
					var updatedIds = existingData.Intersect(apiDelta, new SyncMetaUpdateComparer()).Select(a => a.Id).ToList();
					if (updatedIds.Any())
						adds = dataFromApi.Where(a => updatedIds.Contains(a.Id) && tempData.All(t => t.Id != a.Id));

					adds = adds.Concat(dataFromApi.Where(a => deltaAdds.Contains(a.Id)));
					if (adds.Any())
					{
						LogDebug($"Adding {adds.Count()} job assets");
						foreach (var a in adds)
						{
							var tempJobAsset = new TempJobAssetModel
							{
								Id = a.Id,
								ModifiedTime = a.ModifiedTime,
								CreatedTime = a.CreatedTime,
								State = AbstractTempModel.Added,
								ModifiedBy = a.ModifiedBy,
								JobId = a.JobId,
								IsDeleted = a.IsDeleted,
								Data = JsonConvert.SerializeObject(a),
								Owner = $"{a.ParentAssetId}"
							};
							await _rawSqlHelper.AddJobAssetTempRawSql(tempJobAsset, SyncDb);
						}
					}

					if (updatedIds.Any())
					{
						LogDebug($"Updating {updatedIds.Count()} job assets");
						foreach (var id in updatedIds.Where(i => tempData.Any(t => t.Id == i)))
						{
							var entity = dataFromApi.First(t => t.Id == id);
							var temp = tempData.First(t => t.Id == id);
							// Updated assets are marked State Updated, as task notes are.
							temp.State = AbstractTempModel.Updated;
							temp.JobId = entity.JobId;
							temp.ModifiedTime = entity.ModifiedTime;
							temp.ModifiedBy = entity.ModifiedBy;
							temp.IsDeleted = entity.IsDeleted;
							temp.Data = JsonConvert.SerializeObject(entity);
							temp.Owner = $"{entity.ParentAssetId}";
							await _rawSqlHelper.UpdateJobAssetTempRawSql(temp, SyncDb);
						}
					}

					var deltaDeletes = apiDelta.Where(a => a.IsDeleted).Select(a => a.Id).ToList();

					Debug.WriteLine($"SyncAssetsAsync:Deltas, Adds={deltaAdds.Count}, Updates={updatedIds.Count} Deletes={deltaDeletes.Count}");

					if (deltaDeletes.Any())
					{
						var deletes = dataFromApi.Where(a => deltaDeletes.Contains(a.Id) && tempData.Any(t => t.Id == a.Id));
						LogDebug($"Deleting {deletes.Count()} job assets");
						foreach (var d in deletes)
						{
							var temp = tempData.First(t => t.Id == d.Id);
							temp.IsDeleted = d.IsDeleted;
							temp.ModifiedTime = d.ModifiedTime;
							await _rawSqlHelper.UpdateJobAssetTempRawSql(temp, SyncDb);
						}
					}
				}
				else
				{
					var adds = dataFromApi.Where(x =>  apiDelta.Any(a => a.Id == x.Id));
					LogDebug($"Adding initial {adds.Count()} job assets");
					foreach (var a in adds)
					{
						var tempJobAsset = new TempJobAssetModel
						{
							Id = a.Id,
							ModifiedTime = a.ModifiedTime,
							CreatedTime = a.CreatedTime,
							State = AbstractTempModel.Added,
							ModifiedBy = a.ModifiedBy,
							JobId = a.JobId,
							IsDeleted = a.IsDeleted,
							Data = JsonConvert.SerializeObject(a),
							Owner = $"{a.ParentAssetId}"
						};
						await _rawSqlHelper.AddJobAssetTempRawSql(tempJobAsset, SyncDb);
					}
				}

				SyncDb.Database.CommitTransaction();
			}

			// The asset watermark is the newest of all fetched assets, assigned or not, and is
			// kept when none came back.
			_settings.LastJobAssetSync = dataFromApi.Any() ? dataFromApi.Max(a => a.ModifiedTime).ToString("o") : _settings.LastJobAssetSync;
		}

		/// <summary>
		/// Fetches asset attributes for the ids in AssignedAssetIds and stages them. It is called
		/// only from SyncAll, after SyncAssetsAsync, because the API call is filtered by that list.
		/// </summary>
		private async Task SyncJobAssetAttributesAsync(string userId)
		{
			var sw = Stopwatch.StartNew();

			var lastMod = SyncHelper.ParseDate(_settings.LastJobAssetAttributeSync);
			// The id list is sent as it stands after SyncAssetsAsync; ids appended below only
			// affect later calls on this instance.
			var dataFromApi = await _apiClientService.GetJobAssetAttributes(lastMod, AssignedAssetIds);
			sw.Stop();
			LogEvent("SyncJobAssetAttributesAsync: Get Data from API", _settings.UserName,
				$"Elapsed: {sw.Elapsed.TotalSeconds} secs, LastMod = {lastMod}, Result = {dataFromApi.Count}");
			var metaData = dataFromApi.Select(a => a as ISyncEntity<Guid>).ToList();
			var tempData = await SyncDb.AssetAttributes.AsNoTracking().ToListAsync();
			var main = await AppDb.AssetAttributes.AsNoTracking().ToListAsync();
			var dbData = tempData.Select(a => a as ISyncEntity<Guid>).ToList();
			// Staged attributes of listed assets add their own ids to the asset list.
			AssignedAssetIds.AddRange(tempData.Where(t => AssignedAssetIds.Contains(t.AssetId.GetValueOrDefault())).Select(t => t.Id));
			// Every staged asset id is appended, assigned or not.
			AssignedAssetIds.AddRange(await SyncDb.Assets.AsNoTracking().Select(a => a.Id).ToListAsync());

			// Existing attributes, merged from the temp and main databases.
			var theData = GetSyncData(tempData.Select(a => a as ISyncEntity<Guid>).ToList(),
				main.Select(a => a as ISyncEntity<Guid>).ToList());
			// Staged rows go first and fetched rows second, so when nothing is staged this is
			// simply the fetched list, which the initial path below relies on.
			var deltas = GetSyncData(dbData, metaData);

			LogEvent("SyncJobAssetAttributesAsync: Get Data from API", _settings.UserName,
				$"Elapsed: {sw.Elapsed.TotalSeconds} secs, LastMod = {lastMod}, Result = {deltas.Count}");

			using (await SyncDb.Database.BeginTransactionAsync())
			{
				// theData is empty only when both the temp and main attribute tables are empty.
				if (theData.Any())
				{
					var data = metaData;
					var deltaAdds = data.Except(theData, new SyncComparer<ISyncEntity<Guid>>()).Select(a => a.Id).ToList();

					var adds = new List<ISyncEntity<Guid>>();
					var updatedIds = theData.Intersect(data, new SyncUpdateComparer<ISyncEntity<Guid>>()).Select(a => a.Id).ToList();
					if (updatedIds.Any())
						adds = dataFromApi.Where(a => updatedIds.Contains(a.Id) && tempData.All(t => t.Id != a.Id)).Select(a=>a as ISyncEntity<Guid>).ToList();

					adds = adds.Concat(dataFromApi.Where(a => deltaAdds.Contains(a.Id))).ToList();
					if (adds.Any())
					{
						LogDebug($"Adding {adds.Count} job asset attributes");
						// Contains compares against the same dataFromApi instances placed in adds above,
						// so each selected attribute is written once.
						foreach (var a in dataFromApi.Where(a => adds.Contains(a)))
						{
							var tempJobAssetAttrib = new TempJobAssetAttributesModel
							{
								Id = a.Id,
								ModifiedTime = a.ModifiedTime,
								CreatedTime = a.CreatedTime,
								State = AbstractTempModel.Added,
								ModifiedBy = a.ModifiedBy,
								IsDeleted = a.IsDeleted,
								Data = JsonConvert.SerializeObject(a),
								AssetId = a.AssetId
							};
							await _rawSqlHelper.AddJobAssetAttributeTempRawSql(tempJobAssetAttrib, SyncDb);
						}
					}

					if (updatedIds.Any())
					{
						LogDebug($"Updating {updatedIds.Count} job asset attributes");
						// Only staged rows are rewritten; AssetId is left as first staged.
						foreach (var id in updatedIds.Where(i => tempData.Any(t => t.Id == i)))
						{
							var entity = dataFromApi.First(t => t.Id == id);
							var temp = tempData.First(t => t.Id == id);
							temp.ModifiedTime = entity.ModifiedTime;
							temp.ModifiedBy = entity.ModifiedBy;
							temp.IsDeleted = entity.IsDeleted;
							temp.Data = JsonConvert.SerializeObject(entity);
							await _rawSqlHelper.UpdateJobAssetAttributeTempRawSql(temp, SyncDb);
						}
					}

					var deltaDeletes = metaData.Where(a => a.IsDeleted).Select(a => a.Id).ToList();

					Debug.WriteLine($"SyncJobAssetAttributesAsync:Deltas, Adds={deltaAdds.Count}, Updates={updatedIds.Count} Deletes={deltaDeletes.Count}");

					if (deltaDeletes.Any())
					{
						LogDebug($"Deleting {deltaDeletes.Count} job asset attributes");
						var deletes = dataFromApi.Where(a => deltaDeletes.Contains(a.Id) && tempData.Any(t => t.Id == a.Id));

						foreach (var d in deletes)
						{
							var temp = tempData.First(t => t.Id == d.Id);
							temp.IsDeleted = d.IsDeleted;
							temp.ModifiedTime = d.ModifiedTime;
							await _rawSqlHelper.UpdateJobAssetAttributeTempRawSql(temp, SyncDb);
						}
					}
				}
				else
				{
					// theData being empty implies no staged rows, so deltas equals the fetched
					// list and every fetched attribute is added.
					var adds = dataFromApi.Where(x=> deltas.Any(a => a.Id == x.Id));
					LogDebug($"Adding initial {adds.Count()} job asset attributes");
					foreach (var a in adds)
					{
						var tempJobAssetAttrib = new TempJobAssetAttributesModel
						{
							Id = a.Id,
							ModifiedTime = a.ModifiedTime,
							CreatedTime = a.CreatedTime,
							State = AbstractTempModel.Added,
							ModifiedBy = a.ModifiedBy,
							IsDeleted = a.IsDeleted,
							Data = JsonConvert.SerializeObject(a),
							AssetId = a.AssetId
						};
						await _rawSqlHelper.AddJobAssetAttributeTempRawSql(tempJobAssetAttrib, SyncDb);
					}
				}

				SyncDb.Database.CommitTransaction();
			}

			// The attribute watermark is the newest fetched attribute time, and is kept when none
			// came back.
			_settings.LastJobAssetAttributeSync = dataFromApi.Any() ? dataFromApi.Max(a => a.ModifiedTime).ToString("o") : _settings.LastJobAssetAttributeSync;
		}

		/// <summary>
		/// Always logs the message. During a manual sync it also broadcasts the message upper-cased
		/// on the UpdateSyncMessage channel with this store as sender, then waits 5 ms before
		/// returning.
		/// </summary>
		private async Task UpdateSyncMessage(string message)
		{
			_logger.Debug(message);
			if (IsManualSync)
			{
				MessagingCenter.Send<object, string>(this, "UpdateSyncMessage", message.ToUpper() ?? "");
				await Task.Delay(5);
			}
		}

		/// <summary>
		/// Step-level debug lines are written only for manual syncs.
		/// </summary>
		private void LogDebug(string msg)
		{
			if (IsManualSync)
				_logger.Debug(msg);
		}

		/// <summary>
		/// Sends an analytics event with the user name and details, and writes the same line to the
		/// debug log whatever the sync mode.
		/// </summary>
		private void LogEvent(string method, string userName, string details)
		{
			_logger.TrackEvent(method, new object[]
			{
				userName, $"User:{userName}, {details},IsManual={IsManualSync}"
			});
			_logger.Debug($"{method} : {userName} : {details} : isManual={IsManualSync} ");
		}

		/// <summary>
		/// Opens a transaction on AppDb by default, or on the given context. The transaction is not
		/// returned, so callers commit or roll back through that context's Database property.
		/// </summary>
		private async Task StartAppDbTransaction(DbContext dbContext = null)
		{
			if (dbContext is null)
				dbContext = AppDb;
			await dbContext.Database.BeginTransactionAsync();
		}

		/// <summary>
		/// Resets the job database contexts when IsFreshSync is set or the caller asks for it;
		/// otherwise does nothing.
		/// </summary>
		public void FinalizeSync(bool manuallyTriggered = false)
		{
			if (IsFreshSync || manuallyTriggered)
				ResetJobDb();
		}
		/// <summary>
		/// A failure to reset is logged and swallowed, so callers carry on.
		/// </summary>
		public void ResetJobDb()
		{
			try
			{
				_deviceDbContextService.ResetInstance();
			}
			catch (Exception e)
			{
				_logger.Error($"ResetInstance Failed: {e}");
			}
		}

		/// <summary>
		/// Forwards the request to the API client and returns its result.
		/// </summary>
		public async Task<bool> RequestJob(AlviLinUser user, GeoPoint location)
		{
			return await _apiClientService.RequestJob(user, location);
		}

		/// <summary>
		/// Runs every step in a fixed order, because later steps read the assigned id lists filled
		/// by earlier ones, and returns true on success. On failure it logs, shows an alert during
		/// a manual sync, reports the error, reverts AppDb changes through SyncHelper and rethrows.
		/// Temp transactions already committed and watermarks already saved by completed steps
		/// remain.
		/// </summary>
		public async Task<bool> SyncAll(AlviLinUser user, bool isManualSync)
		{
			// The flag stays set after the call, so other members read it until the next SyncAll.
			IsManualSync = isManualSync;
			var sw = Stopwatch.StartNew();
			// sw times each step; sw2 runs for the whole sync.
			var sw2 = Stopwatch.StartNew();
			AffectedJobs = 0;
			try
			{
				await UpdateSyncMessage("Syncing Job Details");
				JobHasUpdates = false;
				JobLocationHasUpdates = false;
				AffectedJobs = await SyncJobsAsync(user);
				sw.Stop();
				LogDebug($"Job Details Done {sw.Elapsed.TotalSeconds} secs");

				sw.Restart();
				await UpdateSyncMessage("Syncing Job Locations");
				await SyncLocationsAsync(user.Id);
				sw.Stop();
				LogDebug($"Job Locations Done {sw.Elapsed.TotalSeconds} secs");

				sw.Restart();
				await UpdateSyncMessage("Syncing Job Contacts");
				await SyncContactsAsync(user.Id);
				sw.Stop();
				LogDebug($"Job Contacts Done {sw.Elapsed.TotalSeconds} secs");

				sw.Restart();
				await UpdateSyncMessage("Syncing Job Attributes");
				await SyncAttibutesAsync(user.Id);
				sw.Stop();
				LogDebug($"Job Attributes Done {sw.Elapsed.TotalSeconds} secs");

				sw.Restart();
				await UpdateSyncMessage("Syncing Job Items");
				await SyncJobItemsAsync(user.Id);
				sw.Stop();
				LogDebug($"Job Items Done {sw.Elapsed.TotalSeconds} secs");

				sw.Restart();
				await UpdateSyncMessage("Syncing Job Task Notes");
				await SyncJobTaskNotesAsync(user.Id);
				sw.Stop();
				LogDebug($"Job Task Notes Done {sw.Elapsed.TotalSeconds} secs");

				sw.Restart();
				// Assets and asset attributes are timed as one step, and attributes must follow
				// assets.
				await UpdateSyncMessage("Syncing Job Assets");
				await SyncAssetsAsync(user.Id);
				await UpdateSyncMessage("Syncing Job Asset Attributes");
				await SyncJobAssetAttributesAsync(user.Id);
				sw.Stop();
				LogDebug($"Job Assets Done {sw.Elapsed.TotalSeconds} secs");

				sw.Restart();
				await UpdateSyncMessage("Syncing Job Task Items");
				// Task items run last, after SyncJobItemsAsync has stored the job item watermark
				// that can widen their fetch window.
				await SyncJobTaskItemsAsync(user.Id);
				sw.Stop();
				LogDebug($"Job Task Items Done {sw.Elapsed.TotalSeconds} secs");

				_logger.Debug($"Jobs sync done ... Duration {sw2.Elapsed.TotalSeconds} seconds");
			}
			catch (Exception e)
			{
				_logger.Error($"Job Sync Failed: {e}");
				if (IsManualSync)
					await _pageDialogService.DisplayAlertAsync("Job Sync Failed", $"Reason: {e.Message}\nCheck Logs for more details.", "OK");
				_logger.TrackError(e,
					new Dictionary<string, string>
					{
						{"Method", "JobBackgroundSyncDataStore.SyncAll"},
						{"User", user?.UserName}
					});
				// Only the main context is reverted here; committed temp writes are left as they
				// are.
				SyncHelper.RevertChanges(AppDb);
				throw;
			}
			finally
			{
				sw.Stop();
				sw2.Stop();
			}

			return true;
		}

		/// <summary>
		/// Upserts locations into the staging table in one temp transaction. A missing row is
		/// inserted as Added, and an existing row is rewritten only when the incoming ModifiedTime
		/// is strictly newer. Example: with a staged time of 10:00, an incoming 10:00 is skipped
		/// and 10:01 is written. On failure the transaction is rolled back and the exception
		/// rethrown.
		/// </summary>
		private async Task AddOrUpdateTempJobLocations(ICollection<JobLocation> data)
		{
			try
			{
				await StartAppDbTransaction(SyncDb);
				// Staged rows are read once before the loop, and rows inserted during the loop are
				// not added to tempData, so a duplicate id in data is treated as missing both
				// times.
				var tempData = await SyncDb.JobLocations.AsNoTracking().ToListAsync();
				foreach (var attachment in data)
				{
					var temp = tempData.FirstOrDefault(j => j.Id == attachment.Id);
					if (temp is null)
					{
						temp = new TempJobLocationModel
						{
							Id = attachment.Id,
							ModifiedTime = attachment.ModifiedTime,
							CreatedTime = attachment.CreatedTime,
							State = AbstractTempModel.Added,
							ModifiedBy = attachment.ModifiedBy,
							IsDeleted = attachment.IsDeleted,
							Data = JsonConvert.SerializeObject(attachment),
							JobId = attachment.JobId
						};
						await _rawSqlHelper.AddJobLocationTempRawSql(temp, SyncDb);
					}
					else
					{
						if (attachment.ModifiedTime <= temp.ModifiedTime)
							continue;
						temp.JobId = attachment.JobId;
						temp.ModifiedTime = attachment.ModifiedTime;
						temp.ModifiedBy = attachment.ModifiedBy;
						temp.IsDeleted = attachment.IsDeleted;
						temp.Data = JsonConvert.SerializeObject(attachment);
						await _rawSqlHelper.UpdateJobLocationTempRawSql(temp, SyncDb);
					}
				}

				SyncDb.Database.CommitTransaction();
			}
			catch (Exception)
			{
				SyncDb.Database.RollbackTransaction();
				throw;
			}
		}

		/// <summary>
		/// Upserts contacts with the same strictly-newer rule and one-time load of staged rows.
		/// </summary>
		private async Task AddOrUpdateTempJobContacts(ICollection<JobContact> data)
		{
			try
			{
				await StartAppDbTransaction(SyncDb);
				var tempData = await SyncDb.JobContacts.AsNoTracking().ToListAsync();
				foreach (var attachment in data)
				{
					var temp = tempData.FirstOrDefault(j => j.Id == attachment.Id);
					if (temp is null)
					{
						temp = new TempJobContactModel
						{
							Id = attachment.Id,
							ModifiedTime = attachment.ModifiedTime,
							CreatedTime = attachment.CreatedTime,
							State = AbstractTempModel.Added,
							ModifiedBy = attachment.ModifiedBy,
							IsDeleted = attachment.IsDeleted,
							Data = JsonConvert.SerializeObject(attachment),
							JobId = attachment.JobId
						};
						await _rawSqlHelper.AddJobContactTempRawSql(temp, SyncDb);
					}
					else
					{
						if (attachment.ModifiedTime <= temp.ModifiedTime)
							continue;
						temp.JobId = attachment.JobId;
						temp.ModifiedTime = attachment.ModifiedTime;
						temp.ModifiedBy = attachment.ModifiedBy;
						temp.IsDeleted = attachment.IsDeleted;
						temp.Data = JsonConvert.SerializeObject(attachment);
						await _rawSqlHelper.UpdateJobContactTempRawSql(temp, SyncDb);
					}
				}

				SyncDb.Database.CommitTransaction();
			}
			catch (Exception)
			{
				SyncDb.Database.RollbackTransaction();
				throw;
			}
		}

		/// <summary>
		/// Upserts attributes, looking each id up in the database inside the transaction rather
		/// than in a list loaded in advance.
		/// </summary>
		private async Task AddOrUpdateTempJobAttributes(ICollection<JobAttribute> data)
		{
			try
			{
				await StartAppDbTransaction(SyncDb);
				foreach (var attachment in data)
				{
					var temp = await SyncDb.JobsAttributes.AsNoTracking().FirstOrDefaultAsync(j => j.Id == attachment.Id);
					if (temp is null)
					{
						temp = new TempJobAttributeModel
						{
							Id = attachment.Id,
							ModifiedTime = attachment.ModifiedTime,
							CreatedTime = attachment.CreatedTime,
							State = AbstractTempModel.Added,
							ModifiedBy = attachment.ModifiedBy,
							IsDeleted = attachment.IsDeleted,
							Data = JsonConvert.SerializeObject(attachment),
							JobId = attachment.JobId
						};
						await _rawSqlHelper.AddJoAttributeTempRawSql(temp, SyncDb);
					}
					else
					{
						if (attachment.ModifiedTime <= temp.ModifiedTime)
							continue;
						temp.JobId = attachment.JobId;
						temp.ModifiedTime = attachment.ModifiedTime;
						temp.ModifiedBy = attachment.ModifiedBy;
						temp.IsDeleted = attachment.IsDeleted;
						temp.Data = JsonConvert.SerializeObject(attachment);
						await _rawSqlHelper.UpdateJobAttributeTempRawSql(temp, SyncDb);
					}
				}

				SyncDb.Database.CommitTransaction();
			}
			catch (Exception)
			{
				SyncDb.Database.RollbackTransaction();
				throw;
			}
		}

		/// <summary>
		/// Upserts jobs; Owner follows AssignedUserId on both insert and update.
		/// </summary>
		private async Task AddOrUpdateTempJob(ICollection<Job> jobs)
		{
			try
			{
				await StartAppDbTransaction(SyncDb);
				foreach (var attachment in jobs)
				{
					var temp = await SyncDb.Jobs.AsNoTracking().FirstOrDefaultAsync(j => j.Id == attachment.Id);
					if (temp is null)
					{
						temp = new TempJobModel
						{
							Id = attachment.Id,
							ModifiedTime = attachment.ModifiedTime,
							CreatedTime = attachment.CreatedTime,
							State = AbstractTempModel.Added,
							ModifiedBy = attachment.ModifiedBy,
							Owner = attachment.AssignedUserId,
							IsDeleted = attachment.IsDeleted,
							Data = JsonConvert.SerializeObject(attachment)
						};
						await _rawSqlHelper.AddJobTempRawSql(temp, SyncDb);
					}
					else
					{
						if (attachment.ModifiedTime <= temp.ModifiedTime)
							continue;
						temp.Owner = attachment.AssignedUserId;
						temp.ModifiedTime = attachment.ModifiedTime;
						temp.ModifiedBy = attachment.ModifiedBy;
						temp.IsDeleted = attachment.IsDeleted;
						temp.Data = JsonConvert.SerializeObject(attachment);
						await _rawSqlHelper.UpdateJobTempRawSql(temp, SyncDb);
					}
				}

				SyncDb.Database.CommitTransaction();
			}
			catch (Exception)
			{
				SyncDb.Database.RollbackTransaction();
				throw;
			}
		}

		/// <summary>
		/// Upserts job items; IsTask is set on insert only, and an equal or older ModifiedTime
		/// leaves the row alone.
		/// </summary>
		private async Task AddOrUpdateTempJobItems(ICollection<JobItem> data)
		{
			try
			{
				await StartAppDbTransaction(SyncDb);
				foreach (var attachment in data)
				{
					var temp = await SyncDb.JobItems.AsNoTracking().FirstOrDefaultAsync(j => j.Id == attachment.Id);
					if (temp is null)
					{
						temp = new TempTaskModel
						{
							Id = attachment.Id,
							ModifiedTime = attachment.ModifiedTime,
							CreatedTime = attachment.CreatedTime,
							State = AbstractTempModel.Added,
							ModifiedBy = attachment.ModifiedBy,
							JobId = attachment.JobId,
							IsDeleted = attachment.IsDeleted,
							Data = JsonConvert.SerializeObject(attachment),
							IsTask = attachment is JobTask
						};
						await _rawSqlHelper.AddJobItemTempRawSql(temp, SyncDb);
					}
					else if (attachment.ModifiedTime > temp.ModifiedTime)
					{
						temp.JobId = attachment.JobId;
						temp.ModifiedTime = attachment.ModifiedTime;
						temp.ModifiedBy = attachment.ModifiedBy;
						temp.IsDeleted = attachment.IsDeleted;
						temp.Data = JsonConvert.SerializeObject(attachment);
						await _rawSqlHelper.UpdateJobItemTempRawSql(temp, SyncDb);
					}
				}

				SyncDb.Database.CommitTransaction();
			}
			catch (Exception)
			{
				SyncDb.Database.RollbackTransaction();
				throw;
			}
		}

		/// <summary>
		/// Upserts task items during automatic syncs; rows that get updated are marked State
		/// Updated.
		/// </summary>
		private async Task AddOrUpdateTempTaskItems(ICollection<ISyncEntity<Guid>> data)
		{
			try
			{
				await StartAppDbTransaction(SyncDb);
				// The foreach casts each element to JobTaskItem, so any other element type throws
				// InvalidCastException and the batch is rolled back.
				foreach (JobTaskItem attachment in data)
				{
					var temp = await SyncDb.JobTaskItems.AsNoTracking().FirstOrDefaultAsync(j => j.Id == attachment.Id);
					if (temp is null)
					{
						temp = new TempTaskItemModel
						{
							Id = attachment.Id,
							ModifiedTime = attachment.ModifiedTime,
							CreatedTime = attachment.CreatedTime,
							State = AbstractTempModel.Added,
							ModifiedBy = attachment.ModifiedBy,
							JobItemId = attachment.JobItemId,
							IsDeleted = attachment.IsDeleted,
							Data = JsonConvert.SerializeObject(attachment)
						};
						await _rawSqlHelper.AddTaskItemTempRawSql(temp, SyncDb);
					}
					else if (attachment.ModifiedTime > temp.ModifiedTime)
					{
						temp.State = AbstractTempModel.Updated;
						temp.JobItemId = attachment.JobItemId;
						temp.ModifiedTime = attachment.ModifiedTime;
						temp.ModifiedBy = attachment.ModifiedBy;
						temp.IsDeleted = attachment.IsDeleted;
						temp.Data = JsonConvert.SerializeObject(attachment);
						await _rawSqlHelper.UpdateTaskItemTempRawSql(temp, SyncDb);
					}
				}

				SyncDb.Database.CommitTransaction();
			}
			catch (Exception)
			{
				SyncDb.Database.RollbackTransaction();
				throw;
			}
		}

		/// <summary>
		/// Upserts notes; updated rows are marked State Updated and their attachments are not
		/// queued here.
		/// </summary>
		private async Task AddOrUpdateTempTaskNotes(ICollection<JobTaskNote> data)
		{
			try
			{
				await StartAppDbTransaction(SyncDb);
				foreach (var attachment in data)
				{
					var temp = await SyncDb.JobTaskNotes.AsNoTracking().FirstOrDefaultAsync(j => j.Id == attachment.Id);
					if (temp is null)
					{
						temp = new TempNoteModel
						{
							Id = attachment.Id,
							ModifiedTime = attachment.ModifiedTime,
							CreatedTime = attachment.CreatedTime,
							State = AbstractTempModel.Added,
							ModifiedBy = attachment.ModifiedBy,
							JobItemId = attachment.JobItemId,
							IsDeleted = attachment.IsDeleted,
							Data = JsonConvert.SerializeObject(attachment)
						};
						await _rawSqlHelper.AddJobNotesTempRawSql(temp, SyncDb);
					}
					else if (attachment.ModifiedTime > temp.ModifiedTime)
					{
						temp.State = AbstractTempModel.Updated;
						temp.JobItemId = attachment.JobItemId;
						temp.ModifiedTime = attachment.ModifiedTime;
						temp.ModifiedBy = attachment.ModifiedBy;
						temp.IsDeleted = attachment.IsDeleted;
						temp.Data = JsonConvert.SerializeObject(attachment);
						await _rawSqlHelper.UpdateJobNotesTempRawSql(temp, SyncDb);
					}
				}

				SyncDb.Database.CommitTransaction();
			}
			catch (Exception)
			{
				SyncDb.Database.RollbackTransaction();
				throw;
			}
		}

		/// <summary>
		/// Upserts assets; the update keeps JobId as staged and refreshes Owner from ParentAssetId.
		/// </summary>
		private async Task AddOrUpdateTempJobAssets(ICollection<Asset> data)
		{
			try
			{
				await StartAppDbTransaction(SyncDb);
				foreach (var attachment in data)
				{
					var temp = await SyncDb.Assets.AsNoTracking().FirstOrDefaultAsync(j => j.Id == attachment.Id);
					if (temp is null)
					{
						temp = new TempJobAssetModel
						{
							Id = attachment.Id,
							ModifiedTime = attachment.ModifiedTime,
							CreatedTime = attachment.CreatedTime,
							State = AbstractTempModel.Added,
							ModifiedBy = attachment.ModifiedBy,
							JobId = attachment.JobId,
							IsDeleted = attachment.IsDeleted,
							Data = JsonConvert.SerializeObject(attachment),
							Owner = $"{attachment.ParentAssetId}"
						};
						await _rawSqlHelper.AddJobAssetTempRawSql(temp, SyncDb);
					}
					else if (attachment.ModifiedTime > temp.ModifiedTime)
					{
						temp.ModifiedTime = attachment.ModifiedTime;
						temp.ModifiedBy = attachment.ModifiedBy;
						temp.IsDeleted = attachment.IsDeleted;
						temp.Data = JsonConvert.SerializeObject(attachment);
						temp.Owner = $"{attachment.ParentAssetId}";
						await _rawSqlHelper.UpdateJobAssetTempRawSql(temp, SyncDb);
					}
				}

				SyncDb.Database.CommitTransaction();
			}
			catch (Exception)
			{
				SyncDb.Database.RollbackTransaction();
				throw;
			}
		}

		private async Task AddOrUpdateTempJobAssetAttributes(ICollection<ISyncEntity<Guid>> data)
		{
			try
			{
				await StartAppDbTransaction(SyncDb);
				// as AssetAttribute gives null for any other element type, and reading Id then
				// throws.
				foreach (var attachment in data.Select(a => a as AssetAttribute))
				{
					var temp = await SyncDb.AssetAttributes.AsNoTracking().FirstOrDefaultAsync(j => j.Id == attachment.Id);
					if (temp is null)
					{
						temp = new TempJobAssetAttributesModel
						{
							Id = attachment.Id,
							ModifiedTime = attachment.ModifiedTime,
							CreatedTime = attachment.CreatedTime,
							State = AbstractTempModel.Added,
							ModifiedBy = attachment.ModifiedBy,
							IsDeleted = attachment.IsDeleted,
							Data = JsonConvert.SerializeObject(attachment),
							AssetId = attachment.AssetId
						};
						await _rawSqlHelper.AddJobAssetAttributeTempRawSql(temp, SyncDb);
					}
					else if (attachment.ModifiedTime > temp.ModifiedTime)
					{
						temp.ModifiedTime = attachment.ModifiedTime;
						temp.ModifiedBy = attachment.ModifiedBy;
						temp.IsDeleted = attachment.IsDeleted;
						temp.Data = JsonConvert.SerializeObject(attachment);
						await _rawSqlHelper.UpdateJobAssetAttributeTempRawSql(temp, SyncDb);
					}
				}

				SyncDb.Database.CommitTransaction();
			}
			catch (Exception)
			{
				SyncDb.Database.RollbackTransaction();
				throw;
			}
		}

		/// <summary>
		/// Removes staged jobs with the given ids through EF change tracking and saves. When
		/// nothing matches, no save is made. The other Delete helpers do the same for their own
		/// tables.
		/// </summary>
		private async Task DeleteTempJobs(ICollection<Guid> ids)
		{
			var syncData = await SyncDb.Jobs.Where(t => ids.Contains(t.Id)).ToListAsync();
			if (syncData.Any())
			{
				SyncDb.RemoveRange(syncData);
				await SyncDb.SaveChangesAsync();
			}
		}

		private async Task DeleteTempJobItems(ICollection<Guid> ids)
		{
			var syncData = await SyncDb.JobItems.Where(t => ids.Contains(t.Id)).ToListAsync();
			if (syncData.Any())
			{
				SyncDb.RemoveRange(syncData);
				await SyncDb.SaveChangesAsync();
			}
		}

		/// <summary>
		/// Called after manual task item writes to drop the staged copies that AppDb now holds.
		/// </summary>
		private async Task DeleteTempTaskItems(ICollection<Guid> ids)
		{
			var syncData = await SyncDb.JobTaskItems.Where(t => ids.Contains(t.Id)).ToListAsync();
			if (syncData.Any())
			{
				SyncDb.RemoveRange(syncData);
				await SyncDb.SaveChangesAsync();
			}
		}

		private async Task DeleteTempTaskNotes(ICollection<Guid> ids)
		{
			var syncData = await SyncDb.JobTaskNotes.Where(t => ids.Contains(t.Id)).ToListAsync();
			if (syncData.Any())
			{
				SyncDb.RemoveRange(syncData);
				await SyncDb.SaveChangesAsync();
			}
		}

		private async Task DeleteTempJobLocations(ICollection<Guid> ids)
		{
			var syncData = await SyncDb.JobLocations.Where(t => ids.Contains(t.Id)).ToListAsync();
			if (syncData.Any())
			{
				SyncDb.RemoveRange(syncData);
				await SyncDb.SaveChangesAsync();
			}
		}

		private async Task DeleteTempJobContacts(ICollection<Guid> ids)
		{
			var syncData = await SyncDb.JobContacts.Where(t => ids.Contains(t.Id)).ToListAsync();
			if (syncData.Any())
			{
				SyncDb.RemoveRange(syncData);
				await SyncDb.SaveChangesAsync();
			}
		}

		private async Task DeleteTempJobAttributes(ICollection<Guid> ids)
		{
			var syncData = await SyncDb.JobsAttributes.Where(t => ids.Contains(t.Id)).ToListAsync();
			if (syncData.Any())
			{
				SyncDb.RemoveRange(syncData);
				await SyncDb.SaveChangesAsync();
			}
		}

		private async Task DeleteTempJobAssets(ICollection<Guid> ids)
		{
			var syncData = await SyncDb.Assets.Where(t => ids.Contains(t.Id)).ToListAsync();
			if (syncData.Any())
			{
				SyncDb.RemoveRange(syncData);
				await SyncDb.SaveChangesAsync();
			}
		}

		private async Task DeleteTempJobAssetAttributes(ICollection<Guid> ids)
		{
			var syncData = await SyncDb.AssetAttributes.Where(t => ids.Contains(t.Id)).ToListAsync();
			if (syncData.Any())
			{
				SyncDb.RemoveRange(syncData);
				await SyncDb.SaveChangesAsync();
			}
		}
	}
}
