/*
 * Writes single rows for offline changes, jobs and their child records, sync settings and job
 * history events straight to the database with raw SQL through EF Core, without going through
 * entity tracking. Each Add method issues one INSERT that lists its columns explicitly, and each
 * Update method issues one UPDATE that rewrites the changeable columns of the row whose Id
 * matches. Values go to ExecuteSqlCommandAsync as arguments, and EF Core turns each {n}
 * placeholder into a database parameter taken from the argument at position n. The class holds no
 * state, so callers supply the context and decide any transaction or parent-before-child ordering.
 */
using System;
using System.Threading.Tasks;
using AlviLin.DataDomain.Common.Models.Auditing;
using AlviLin.DataDomain.DeviceDb;
using AlviLin.DataDomain.DeviceDb.Models;
using AlviLin.Device.Models;
using AlviLin.Device.Services;
using Microsoft.EntityFrameworkCore;

namespace AlviLin.Device.Stores
{
    /// <summary>
    /// Stateless, so one instance can serve any number of contexts; every method depends only on
    /// its two arguments.
    /// </summary>
    public class TempDataStoreRawSqlHelper
    {
        //insert OfflineChanges
        public async Task AddOfflineDataRawSql(TempOfflineModel data,DbContext dbContext)
        {
            // The column list and the placeholder numbers must stay aligned, because {n} binds the
            // nth argument below, not the nth column name.
            var query = "INSERT INTO OfflineChanges (Id,"+
                        "CreatedTime,"+
                        "Data,"+
                        "ModifiedTime,"+
                        "ModifiedBy,"+
                        "IsDeleted,"+
                        "State,"+
                        "ParentId,Type,JobId,JobItemId) "+
                        "VALUES ({0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10});";

            // Arguments are given in the same order as the columns, so {0} is Id and {10} is
            // JobItemId. The affected-row count the call returns is discarded.
            await dbContext.Database.ExecuteSqlCommandAsync(query, data.Id,
                data.CreatedTime,
                data.Data,
                data.ModifiedTime,
                data.ModifiedBy,
                data.IsDeleted,
                data.State, data.ParentId, data.Type, data.JobId,data.JobItemId);


        }

        public async Task UpdateOfflineDataRawSql(TempOfflineModel data,DbContext dbContext)
        {
           // Id is bound through {0} in the WHERE clause. CreatedTime is not in the SET list, so
           // an update keeps the creation time written by the insert.
           var query = "Update OfflineChanges "+
                       "Set Data={1},ModifiedTime={2},ModifiedBy={3},IsDeleted={4},State={5},ParentId={6},Type={7},"+
                       "JobId={8},JobItemId={9} "+
                       " Where Id={0};";


            // Id is passed first so that it fills {0}, even though it is used last in the SQL.
            // With Id first, Data becomes {1} and JobItemId {9}. An Id that matches no row updates
            // zero rows and raises no error here.
            await dbContext.Database.ExecuteSqlCommandAsync(query, data.Id,
                data.Data,
                data.ModifiedTime,
                data.ModifiedBy,
                data.IsDeleted,
                data.State, data.ParentId, data.Type, data.JobId, data.JobItemId);
        }

        //JOB TEMP
        //insert 
        public async Task AddJobTempRawSql(TempJobModel job,DbContext dbContext)
        {
            // The Jobs row carries Owner as its eighth value, {7}, and has no JobId column, unlike
            // the child tables below.
            var query = "INSERT INTO Jobs (Id," +
                        "CreatedTime," +
                        "Data," +
                        "ModifiedTime," +
                        "ModifiedBy," +
                        "IsDeleted," +
                        "State," +
                        "Owner) " +
                        "VALUES ({0},{1},{2},{3},{4},{5},{6},{7});";

            // Awaited directly, so any database exception, such as a rejected value, propagates to
            // the caller unchanged.
            await dbContext.Database.ExecuteSqlCommandAsync(query, job.Id,
                job.CreatedTime,
                job.Data,
                job.ModifiedTime,
                job.ModifiedBy,
                job.IsDeleted,
                job.State,
            job.Owner);


        }

        public async Task UpdateJobTempRawSql(TempJobModel job,DbContext dbContext)
        {
            // Owner is rewritten along with the other fields, so callers must pass the current
            // owner even when only Data changed.
            var query = "Update Jobs "+
                        "Set Data={1},ModifiedTime={2},ModifiedBy={3},IsDeleted={4},State={5},Owner={6} "+
                        "Where Id={0};";


            await dbContext.Database.ExecuteSqlCommandAsync(query, job.Id,
                job.Data,
                job.ModifiedTime,
                job.ModifiedBy,
                job.IsDeleted,
                job.State,job.Owner);
        }
        /////////////JOB LOCATIONS/////////////
        public async Task AddJobLocationTempRawSql(TempJobLocationModel tmp, TempAlviLinDatabase dbContext)
        {
            // Takes TempAlviLinDatabase rather than a plain DbContext, but only its Database
            // facade is used.
            var query = "INSERT INTO JobLocations (Id," +
                        "CreatedTime," +
                        "Data," +
                        "ModifiedTime," +
                        "ModifiedBy," +
                        "IsDeleted," +
                        "State," +
                        "JobId) " +
                        "VALUES ({0},{1},{2},{3},{4},{5},{6},{7});";

            // Eight arguments fill {0} to {7}; JobId is last and links the location row to its
            // job.
            await dbContext.Database.ExecuteSqlCommandAsync(query, tmp.Id,
                tmp.CreatedTime,
                tmp.Data,
                tmp.ModifiedTime,
                tmp.ModifiedBy,
                tmp.IsDeleted,
                tmp.State, tmp.JobId



);


        }

        public async Task UpdateJobLocationTempRawSql(TempJobLocationModel tmp, TempAlviLinDatabase dbContext)
        {
            // JobId is part of the SET list, so an update can move the location to a different
            // job.
            var query = "Update JobLocations " +
                        "Set Data={1},ModifiedTime={2},ModifiedBy={3},IsDeleted={4},State={5},JobId={6} " +
                        "Where Id={0};";


            // Same order as the SET numbering: Id for {0}, then Data {1} through JobId {6}.
            await dbContext.Database.ExecuteSqlCommandAsync(query, tmp.Id,
                tmp.Data,
                tmp.ModifiedTime,
                tmp.ModifiedBy,
                tmp.IsDeleted,
                tmp.State, tmp.JobId);
        }

        //////////////JOB CONTACT/////////////
        public async Task AddJobContactTempRawSql(TempJobContactModel tmp, TempAlviLinDatabase dbContext)
        {
            // Same column shape as JobLocations, written to the JobContacts table.
            var query = "INSERT INTO JobContacts (Id," +
                        "CreatedTime," +
                        "Data," +
                        "ModifiedTime," +
                        "ModifiedBy," +
                        "IsDeleted," +
                        "State," +
                        "JobId) " +
                        "VALUES ({0},{1},{2},{3},{4},{5},{6},{7});";

            // Eight arguments matching {0} to {7}, with JobId last.
            await dbContext.Database.ExecuteSqlCommandAsync(query, tmp.Id,
                tmp.CreatedTime,
                tmp.Data,
                tmp.ModifiedTime,
                tmp.ModifiedBy,
                tmp.IsDeleted,
                tmp.State, tmp.JobId



            );


        }

        public async Task UpdateJobContactTempRawSql(TempJobContactModel tmp, TempAlviLinDatabase dbContext)
        {
            // Rewrites every column except Id and CreatedTime for the contact whose Id matches.
            var query = "Update JobContacts " +
                        "Set Data={1},ModifiedTime={2},ModifiedBy={3},IsDeleted={4},State={5},JobId={6} " +
                        "Where Id={0};";


            // Id first for the WHERE clause, then the six SET values in placeholder order.
            await dbContext.Database.ExecuteSqlCommandAsync(query, tmp.Id,
                tmp.Data,
                tmp.ModifiedTime,
                tmp.ModifiedBy,
                tmp.IsDeleted,
                tmp.State, tmp.JobId);
        }

        //////////////JOB ATTRIBUTES/////////////
        public async Task AddJoAttributeTempRawSql(TempJobAttributeModel tmp, TempAlviLinDatabase dbContext)
        {
            // Targets the table named JobsAttributes, with Jobs in the plural, which differs from
            // the method name.
            var query = "INSERT INTO JobsAttributes (Id," +
                        "CreatedTime," +
                        "Data," +
                        "ModifiedTime," +
                        "ModifiedBy," +
                        "IsDeleted," +
                        "State," +
                        "JobId) " +
                        "VALUES ({0},{1},{2},{3},{4},{5},{6},{7});";

            // Eight arguments in column order; JobId fills {7}.
            await dbContext.Database.ExecuteSqlCommandAsync(query, tmp.Id,
                tmp.CreatedTime,
                tmp.Data,
                tmp.ModifiedTime,
                tmp.ModifiedBy,
                tmp.IsDeleted,
                tmp.State, tmp.JobId



            );


        }

        public async Task UpdateJobAttributeTempRawSql(TempJobAttributeModel tmp, TempAlviLinDatabase dbContext)
        {
            // Same update shape as job contacts, on JobsAttributes.
            var query = "Update JobsAttributes " +
                        "Set Data={1},ModifiedTime={2},ModifiedBy={3},IsDeleted={4},State={5},JobId={6} " +
                        "Where Id={0};";


            // The placeholder numbers assume exactly this argument order; swapping two arguments
            // would write each value into the other's column.
            await dbContext.Database.ExecuteSqlCommandAsync(query, tmp.Id,
                tmp.Data,
                tmp.ModifiedTime,
                tmp.ModifiedBy,
                tmp.IsDeleted,
                tmp.State, tmp.JobId);
        }

        //////////////////JOB ASSETS////////////////
        public async Task AddJobAssetTempRawSql(TempJobAssetModel tmp, TempAlviLinDatabase dbContext)
        {
            // Asset rows carry both JobId and Owner, so nine placeholders, {0} to {8}, are needed.
            var query = "INSERT INTO Assets (Id," +
                        "CreatedTime," +
                        "Data," +
                        "ModifiedTime," +
                        "ModifiedBy," +
                        "IsDeleted," +
                        "State," +
                        "JobId,Owner) " +
                        "VALUES ({0},{1},{2},{3},{4},{5},{6},{7},{8});";

            // Nine arguments: Owner is last and fills {8}.
            await dbContext.Database.ExecuteSqlCommandAsync(query, tmp.Id,
                tmp.CreatedTime,
                tmp.Data,
                tmp.ModifiedTime,
                tmp.ModifiedBy,
                tmp.IsDeleted,
                tmp.State, tmp.JobId,tmp.Owner



            );


        }

        public async Task UpdateJobAssetTempRawSql(TempJobAssetModel tmp, TempAlviLinDatabase dbContext)
        {
            // Owner becomes {7} here because CreatedTime is left out of the update, which shifts
            // each later value down by one.
            var query = "Update Assets " +
                        "Set Data={1},ModifiedTime={2},ModifiedBy={3},IsDeleted={4},State={5},JobId={6},Owner={7} " +
                        "Where Id={0};";


            // Id {0}, Data {1}, through JobId {6} and Owner {7}.
            await dbContext.Database.ExecuteSqlCommandAsync(query, tmp.Id,
                tmp.Data,
                tmp.ModifiedTime,
                tmp.ModifiedBy,
                tmp.IsDeleted,
                tmp.State, tmp.JobId,tmp.Owner);
        }

        //////////////////JOB ASSETS Attributes////////////////
        public async Task AddJobAssetAttributeTempRawSql(TempJobAssetAttributesModel tmp, TempAlviLinDatabase dbContext)
        {
            // Asset attributes link to their asset through AssetId rather than to a job.
            var query = "INSERT INTO AssetAttributes (Id," +
                        "CreatedTime," +
                        "Data," +
                        "ModifiedTime," +
                        "ModifiedBy," +
                        "IsDeleted," +
                        "State," +
                        "AssetId) " +
                        "VALUES ({0},{1},{2},{3},{4},{5},{6},{7});";

            // AssetId fills {7}, the last placeholder.
            await dbContext.Database.ExecuteSqlCommandAsync(query, tmp.Id,
                tmp.CreatedTime,
                tmp.Data,
                tmp.ModifiedTime,
                tmp.ModifiedBy,
                tmp.IsDeleted,
                tmp.State, tmp.AssetId

            );


        }

        public async Task UpdateJobAssetAttributeTempRawSql(TempJobAssetAttributesModel tmp, TempAlviLinDatabase dbContext)
        {
            // AssetId can be changed by an update, which moves the attribute under another asset.
            var query = "Update AssetAttributes " +
                        "Set Data={1},ModifiedTime={2},ModifiedBy={3},IsDeleted={4},State={5},AssetId={6} " +
                        " Where Id={0};";


            // Seven arguments for {0} to {6}, Id first.
            await dbContext.Database.ExecuteSqlCommandAsync(query, tmp.Id,
                tmp.Data,
                tmp.ModifiedTime,
                tmp.ModifiedBy,
                tmp.IsDeleted,
                tmp.State, tmp.AssetId);
        }



        //////////////////JOB Items////////////////

        public async Task AddJobItemTempRawSql(TempTaskModel tmp, TempAlviLinDatabase dbContext)
        {
            // IsTask is the ninth value, {8}, and is written only by this insert.
            var query = "INSERT INTO JobItems (Id," +
                        "CreatedTime," +
                        "Data," +
                        "ModifiedTime," +
                        "ModifiedBy," +
                        "IsDeleted," +
                        "State," +
                        "JobId,IsTask) " +
                        "VALUES ({0},{1},{2},{3},{4},{5},{6},{7},{8});";

            await dbContext.Database.ExecuteSqlCommandAsync(query, tmp.Id,
                tmp.CreatedTime,
                tmp.Data,
                tmp.ModifiedTime,
                tmp.ModifiedBy,
                tmp.IsDeleted,
                tmp.State, tmp.JobId,tmp.IsTask



            );


        }

        public async Task UpdateJobItemTempRawSql(TempTaskModel tmp, TempAlviLinDatabase dbContext)
        {
            // IsTask is not in the SET list, so it keeps the value from the insert; for example, a
            // row inserted with IsTask true stays true even if a later model passed here has
            // false.
            var query = "Update JobItems " +
                        "Set Data={1},ModifiedTime={2},ModifiedBy={3},IsDeleted={4},State={5},JobId={6} " +
                        "Where Id={0};";


            // Seven arguments for {0} to {6}; tmp.IsTask is not read.
            await dbContext.Database.ExecuteSqlCommandAsync(query, tmp.Id,
                tmp.Data,
                tmp.ModifiedTime,
                tmp.ModifiedBy,
                tmp.IsDeleted,
                tmp.State, tmp.JobId);
        }

        //////////////////JOB Task items////////////////


        public async Task AddTaskItemTempRawSql(TempTaskItemModel tmp, TempAlviLinDatabase dbContext)
        {
            // Task items reference both the job and the job item, as {7} and {8}.
            var query = "INSERT INTO JobTaskItems (Id," +
                        "CreatedTime," +
                        "Data," +
                        "ModifiedTime," +
                        "ModifiedBy," +
                        "IsDeleted," +
                        "State," +
                        "JobId,JobItemId) " +
                        "VALUES ({0},{1},{2},{3},{4},{5},{6},{7},{8});";

            // Nine arguments in column order, ending with JobId and JobItemId.
            await dbContext.Database.ExecuteSqlCommandAsync(query, tmp.Id,
                tmp.CreatedTime,
                tmp.Data,
                tmp.ModifiedTime,
                tmp.ModifiedBy,
                tmp.IsDeleted,
                tmp.State, tmp.JobId, tmp.JobItemId 



            );


        }

        public async Task UpdateTaskItemTempRawSql(TempTaskItemModel tmp, TempAlviLinDatabase dbContext)
        {
            // Both parent links are rewritten, JobId as {6} and JobItemId as {7}.
            var query = "Update JobTaskItems " +
                        "Set Data={1},ModifiedTime={2},ModifiedBy={3},IsDeleted={4},State={5},JobId={6},JobItemId={7} " +
                        "Where Id={0};";


            // Id first for the WHERE clause, then the seven SET values.
            await dbContext.Database.ExecuteSqlCommandAsync(query, tmp.Id,
                tmp.Data,
                tmp.ModifiedTime,
                tmp.ModifiedBy,
                tmp.IsDeleted,
                tmp.State, tmp.JobId, tmp.JobItemId);
        }



        //////////////////JOB Task notes////////////////

        public async Task AddJobNotesTempRawSql(TempNoteModel tmp, TempAlviLinDatabase dbContext)
        {
            // Notes have the same columns as task items, written to JobTaskNotes.
            var query = "INSERT INTO JobTaskNotes (Id," +
                        "CreatedTime," +
                        "Data," +
                        "ModifiedTime," +
                        "ModifiedBy," +
                        "IsDeleted," +
                        "State," +
                        "JobId,JobItemId) " +
                        "VALUES ({0},{1},{2},{3},{4},{5},{6},{7},{8});";

            // Nine arguments matching {0} to {8}.
            await dbContext.Database.ExecuteSqlCommandAsync(query, tmp.Id,
                tmp.CreatedTime,
                tmp.Data,
                tmp.ModifiedTime,
                tmp.ModifiedBy,
                tmp.IsDeleted,
                tmp.State, tmp.JobId, tmp.JobItemId



            );


        }

        public async Task UpdateJobNotesTempRawSql(TempNoteModel tmp, TempAlviLinDatabase dbContext)
        {
            // Rewrites both parent links along with the note data for the row whose Id matches.
            var query = "Update JobTaskNotes " +
                        "Set Data={1},ModifiedTime={2},ModifiedBy={3},IsDeleted={4},State={5},JobId={6},JobItemId={7} " +
                        "Where Id={0};";


            // Same argument order as UpdateTaskItemTempRawSql.
            await dbContext.Database.ExecuteSqlCommandAsync(query, tmp.Id,
                tmp.Data,
                tmp.ModifiedTime,
                tmp.ModifiedBy,
                tmp.IsDeleted,
                tmp.State, tmp.JobId, tmp.JobItemId);
        }

        /// <summary>
        /// Writes a SyncSettings row, which has Name, Value and InQueue but no CreatedTime,
        /// IsDeleted or State columns.
        /// </summary>
        public async Task AddTaskQueue(SyncSetting data, DbContext dbContext)
        {
            // Six placeholders, {0} to {5}, in the same order as the arguments below.
            var query = "INSERT INTO SyncSettings (" +
                        "Id," +
                        "Name," +
                        "Value," +
                        "ModifiedTime," +
                        "ModifiedBy," +
                        "InQueue) VALUES ({0},{1},{2},{3},{4},{5});";

            await dbContext.Database.ExecuteSqlCommandAsync(query,
                data.Id,
                data.Name,
                data.Value,
                data.ModifiedTime,
                data.ModifiedBy,
                data.InQueue);
        }

        public async Task UpdateTaskQueue(SyncSetting data, DbContext dbContext)
        {

            // Name is also rewritten, so an update can rename the setting for the given Id.
            var query = "Update SyncSettings Set Name={1}," +
                        "Value={2}," +
                        "ModifiedTime={3}," +
                        "ModifiedBy={4}," +
                        "InQueue={5} " +
                        "Where Id={0};";


            // Id is passed first to fill {0} in the WHERE clause.
            await dbContext.Database.ExecuteSqlCommandAsync(query,
                data.Id,
                data.Name,
                data.Value,
                data.ModifiedTime,
                data.ModifiedBy,
                data.InQueue);
        }

        ///EVENT HISTORY
        public async Task AddEventHistory(AlviLin.DataDomain.Common.Models.Auditing.JobHistoryEvent data, DeviceDataContext dbContext)
        {
            // The history row has no ModifiedTime or State; it records who acted, when, and the
            // event details, plus OfflineId and VersionInfo.
            var query = "INSERT INTO JobHistory (" +
                        "Id," +
                        "JobId," +
                        "UserId," +
                        "TimeStamp," +
                        "EventType," +
                        "EventSource," +
                        "Data," +
                        "JobItemId," +
                        "JobTaskState," +
                        "VersionInfo," +
                        "OfflineId) VALUES ({0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10});";

            // data.Timestamp fills the TimeStamp column as {3}. The eleven arguments must stay in
            // the column order above, from Id {0} to OfflineId {10}.
            await dbContext.Database.ExecuteSqlCommandAsync(query,
                data.Id, data.JobId, data.UserId,data.Timestamp,data.EventType,data.EventSource,data.Data,
                data.JobItemId,data.JobTaskState,data.VersionInfo,data.OfflineId);
        }
    }
}
