/*
 * Writes entities straight to the database as raw INSERT or UPDATE statements, bypassing EF change
 * tracking. Each public method hands its entity to InsertRawSql or UpdateRawSql. These read the
 * entity's mapping from the context's model and build the statement from it. GetColumnValues
 * collects the column values in the model's property order: the discriminator, mapped CLR
 * properties, shadow properties given by the caller, and owned values. ToProvider runs each value
 * through its value converter. Where children are written, each parent row is inserted before its
 * children, so a child's foreign key can point at a row that is already written.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AlviLin.DataDomain.Common.Models;
using AlviLin.DataDomain.Common.Models.Abstract;
using AlviLin.DataDomain.Common.Models.JobModels;
using AlviLin.DataDomain.Common.Sync;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

namespace AlviLin.Device.Stores
{
    /// <summary>
    /// The temp database's statements plus the main database's: each method writes one row (and, for
    /// work cycles, option lists and asset types, their live children) with a single SQL statement
    /// through the given context. Table and column names come from the context's model, and every
    /// value is bound as a parameter. Nothing is tracked, and nothing here calls SaveChanges.
    /// </summary>
    public class DataStoreRawSqlHelper : TempDataStoreRawSqlHelper
    {
        /// <summary>
        /// Each Update pair member rewrites every mapped non-key column from the object as it
        /// stands, so an object loaded with only some fields filled overwrites the others with
        /// whatever it holds.
        /// </summary>
        public Task AddJobRawSql(Job job, DbContext dbContext) => InsertRawSql(job, dbContext);
        public Task UpdateJobRawSql(Job job, DbContext dbContext) => UpdateRawSql(job, dbContext);

        public Task AddLocationRawSql(Location location, DbContext dbContext) => InsertRawSql(location, dbContext);
        public Task UpdateLocationRawSql(Location location, DbContext dbContext) => UpdateRawSql(location, dbContext);

        public Task AddContactRawSql(Contact contact, DbContext dbContext) => InsertRawSql(contact, dbContext);
        public Task UpdateContactRawSql(Contact contact, DbContext dbContext) => UpdateRawSql(contact, dbContext);

        public Task AddJobAttributesRawSql(JobAttribute attribute, DbContext dbContext) => InsertRawSql(attribute, dbContext);
        public Task UpdateJobAttributesRawSql(JobAttribute attribute, DbContext dbContext) => UpdateRawSql(attribute, dbContext);

        public Task AddTaskRawSql(JobItem task, DbContext dbContext) => InsertRawSql(task, dbContext);
        public Task UpdateTaskRawSql(JobItem task, DbContext dbContext) => UpdateRawSql(task, dbContext);

        public Task AddTaskItemRawSql(JobTaskItem item, DbContext dbContext) => InsertRawSql(item, dbContext);
        public Task UpdateTaskItemRawSql(JobTaskItem item, DbContext dbContext) => UpdateRawSql(item, dbContext);

        /// <summary>
        /// The note row and its attachments (a photo or file note's media).
        /// </summary>
        public async Task AddJobTaskNoteRawSql(JobTaskNote note, DbContext dbContext)
        {
            // The note goes first so its attachments can refer to its id.
            await InsertRawSql(note, dbContext);
            foreach (var media in Live(note.Attachments))
                await AddAttachmentRawSql(media, dbContext, note);
        }
        /// <summary>
        /// Only the note row is rewritten; its attachments are not touched.
        /// </summary>
        public Task UpdateJobTaskNoteRawSql(JobTaskNote note, DbContext dbContext) => UpdateRawSql(note, dbContext);

        /// <summary>
        /// The attachment row is tied to its note through the note's id.
        /// </summary>
        public Task AddAttachmentRawSql(Media media, DbContext dbContext, JobTaskNote note) =>
            InsertRawSql(media, dbContext, new Dictionary<string, object> { { "JobTaskNoteId", note?.Id }, { "IsDeleted", false } });
        /// <summary>
        /// The dictionary entries take effect only for properties that have no CLR property; a null
        /// note binds a null JobTaskNoteId, and on update IsDeleted is not in the dictionary.
        /// </summary>
        public Task UpdateAttachmentRawSql(Media media, DbContext dbContext, JobTaskNote note) =>
            UpdateRawSql(media, dbContext, new Dictionary<string, object> { { "JobTaskNoteId", note?.Id } });

        public Task AddAssetsRawSql(Asset asset, DbContext dbContext) => InsertRawSql(asset, dbContext);
        public Task UpdateAssetsRawSql(Asset asset, DbContext dbContext) => UpdateRawSql(asset, dbContext);

        public Task AddAssetAttributesRawSql(AssetAttribute attribute, DbContext dbContext) => InsertRawSql(attribute, dbContext);
        public Task UpdateAssetAttributesRawSql(AssetAttribute attribute, DbContext dbContext) => UpdateRawSql(attribute, dbContext);

        public async Task AddWorkCycleRawSql(WorkCycle workCycle, DbContext dbContext)
        {
            // Order is work cycle, then each live status, then that status's live transitions.
            await InsertRawSql(workCycle, dbContext);
            foreach (var status in Live(workCycle.WorkCycleStatuses))
            {
                // A status holds its work cycle's id only as a shadow column.
                await InsertRawSql(status, dbContext, new Dictionary<string, object> { ["WorkCycleId"] = workCycle.Id });
                // Transitions get no shadow values, so any shadow column they have is left out of
                // their INSERT.
                foreach (var transition in Live(status.Transitions))
                    await InsertRawSql(transition, dbContext);
            }
        }

        public async Task AddAssetTypeRawSql(AssetType assetType, DbContext dbContext)
        {
            // Only one level of children is written: the live attributes of the asset type.
            await InsertRawSql(assetType, dbContext);
            foreach (var attribute in Live(assetType.Attributes))
                await InsertRawSql(attribute, dbContext);
        }

        public async Task AddOptionListRawSql(ValidValueList optionList, DbContext dbContext)
        {
            await InsertRawSql(optionList, dbContext);
            // Items of a null list are skipped, since Live treats null as empty.
            foreach (var item in Live(optionList.ValidValueListItems))
                await InsertRawSql(item, dbContext);
        }

        public Task AddWorkflowRawSql(Workflow workflow, DbContext dbContext) => InsertRawSql(workflow, dbContext);
        public Task UpdateWorkflowRawSql(Workflow workflow, DbContext dbContext) => UpdateRawSql(workflow, dbContext);

        public async Task AddWfItemRawSql(WorkflowItem item, DbContext dbContext)
        {
            await InsertRawSql(item, dbContext);
            // Work-cycle status links are inserted as given. Task items pass through Live first.
            foreach (var status in item.WorkflowItemWorkCycleStatuses ?? Enumerable.Empty<WorkflowItemWorkCycleStatus>())
                await InsertRawSql(status, dbContext);
            foreach (var taskItem in Live(item.WorkflowTaskItems))
                await InsertRawSql(taskItem, dbContext);
        }
        /// <summary>
        /// Only the item row is updated; its status links and task items are left as they are.
        /// </summary>
        public Task UpdateWorkflowItem(WorkflowItem item, DbContext dbContext) => UpdateRawSql(item, dbContext);

        public Task AddWorkflowItemStatus(WorkflowItemWorkCycleStatus status, DbContext dbContext) => InsertRawSql(status, dbContext);

        public Task AddWorkflowTaskItem(WorkflowTaskItem item, DbContext dbContext) => InsertRawSql(item, dbContext);
        public Task UpdateWorkflowTaskItem(WorkflowTaskItem item, DbContext dbContext) => UpdateRawSql(item, dbContext);

        public async Task AddWfTaskRulesRawSql(WorkflowTaskRule rule, DbContext dbContext)
        {
            // The rule is inserted first, then its live actions.
            await InsertRawSql(rule, dbContext);
            foreach (var action in Live(rule.Actions))
                await InsertRawSql(action, dbContext);
        }
        public Task UpdateWfTaskRulesRawSql(WorkflowTaskRule rule, DbContext dbContext) => UpdateRawSql(rule, dbContext);

        public Task AddTaskRuleAction(WorkflowTaskRuleAction action, DbContext dbContext) => InsertRawSql(action, dbContext);
        public Task UpdateTaskRuleAction(WorkflowTaskRuleAction action, DbContext dbContext) => UpdateRawSql(action, dbContext);

        public Task AddPrepopAttributesRawSql(PrePopulationAttribute attribute, DbContext dbContext) => InsertRawSql(attribute, dbContext);
        public Task UpdatePrepopAttributesRawSql(PrePopulationAttribute attribute, DbContext dbContext) => UpdateRawSql(attribute, dbContext);

        public Task AddWorkstreamRawSql(Workstream workstream, DbContext dbContext) => InsertRawSql(workstream, dbContext);
        public Task UpdateWorkstreamRawSql(Workstream workstream, DbContext dbContext) => UpdateRawSql(workstream, dbContext);

        public Task AddWsAttributesRawSql(WorkstreamAttribute attribute, DbContext dbContext) => InsertRawSql(attribute, dbContext);
        public Task UpdateWsAttributesRawSql(WorkstreamAttribute attribute, DbContext dbContext) => UpdateRawSql(attribute, dbContext);

        public Task AddValidationRulesRawSql(InputValidationRule rule, DbContext dbContext) => InsertRawSql(rule, dbContext);
        public Task UpdateValidationRulesRawSql(InputValidationRule rule, DbContext dbContext) => UpdateRawSql(rule, dbContext);

        /// <summary>
        /// Children the server marks deleted are left out, as on the change-tracker path.
        /// </summary>
        private static IEnumerable<T> Live<T>(IEnumerable<T> items) =>
            (items ?? Enumerable.Empty<T>()).Where(a => !(a is ISoftDelete s && s.IsDeleted));

        /// <summary>
        /// The key column is always part of the INSERT, so the entity's id must be set before the
        /// call.
        /// </summary>
        private static async Task InsertRawSql(object entity, DbContext dbContext, IDictionary<string, object> shadowValues = null)
        {
            var entityType = dbContext.Model.FindEntityType(entity.GetType());
            var columns = GetColumnValues(entityType, entity, shadowValues, withKey: true);
            // {n} markers are bound as parameters by ExecuteSqlCommandAsync, in the order of the columns.
            var query = $"INSERT INTO \"{entityType.GetTableName()}\" (" +
                        string.Join(",", columns.Select(c => $"\"{c.Key}\"")) + ") VALUES (" +
                        string.Join(",", columns.Select((c, i) => $"{{{i}}}")) + ");";
            // For table X with columns Id and Name the statement reads INSERT INTO "X"
            // ("Id","Name") VALUES ({0},{1}); the values array follows the same order. The
            // affected-row count is not checked.
            await dbContext.Database.ExecuteSqlCommandAsync(query, columns.Select(c => c.Value).ToArray());
        }

        /// <summary>
        /// Every mapped column but the key is written; shadow columns (foreign keys the class does
        /// not hold) are left alone unless given.
        /// </summary>
        private static async Task UpdateRawSql(object entity, DbContext dbContext, IDictionary<string, object> shadowValues = null)
        {
            var entityType = dbContext.Model.FindEntityType(entity.GetType());
            // Single allows exactly one key column; a composite key makes it throw.
            var key = entityType.FindPrimaryKey().Properties.Single();
            var columns = GetColumnValues(entityType, entity, shadowValues, withKey: false);
            // The key is bound as {0}; the Set columns start at {1}.
            var query = $"UPDATE \"{entityType.GetTableName()}\" SET " +
                        string.Join(",", columns.Select((c, i) => $"\"{c.Key}\"={{{i + 1}}}")) +
                        $" WHERE \"{key.GetColumnName()}\"={{0}};";
            // For key Id and columns Name and Code the statement is UPDATE "X" SET
            // "Name"={1},"Code"={2} WHERE "Id"={0}; the values are then [id, name, code]. The key
            // goes through ToProvider like the other columns.
            var values = new List<object> { ToProvider(key, key.PropertyInfo.GetValue(entity)) };
            values.AddRange(columns.Select(c => c.Value));
            // An id with no matching row updates nothing and raises no error, since the returned
            // count is discarded.
            await dbContext.Database.ExecuteSqlCommandAsync(query, values.ToArray());
        }

        private static List<KeyValuePair<string, object>> GetColumnValues(IEntityType entityType, object entity,
            IDictionary<string, object> shadowValues, bool withKey)
        {
            var columns = new List<KeyValuePair<string, object>>();
            // The discriminator's value comes from the model, not the object, so each mapped
            // subtype writes its own value.
            var discriminator = entityType.GetDiscriminatorProperty();
            foreach (var property in entityType.GetProperties())
            {
                // On update the key is only used in WHERE, never in SET.
                if (!withKey && property.IsPrimaryKey())
                    continue;
                // The branches are checked in order. A shadow property with no entry in
                // shadowValues gets no column at all, rather than a null.
                if (property == discriminator)
                    columns.Add(new KeyValuePair<string, object>(property.GetColumnName(), entityType.GetDiscriminatorValue()));
                else if (property.PropertyInfo != null)
                    columns.Add(new KeyValuePair<string, object>(property.GetColumnName(), ToProvider(property, property.PropertyInfo.GetValue(entity))));
                else if (shadowValues != null && shadowValues.TryGetValue(property.Name, out var value))
                    columns.Add(new KeyValuePair<string, object>(property.GetColumnName(), value));
            }

            // Owned values (a GPS point, a version) live in their owner's row.
            foreach (var navigation in entityType.GetNavigations().Where(n => n.GetTargetType().IsOwned()))
            {
                // A null owned object, or a navigation without a CLR property, writes null into
                // every one of the owned type's columns, on update as well as insert.
                var owned = navigation.PropertyInfo?.GetValue(entity);
                // The owned type's key is skipped because it shares the owner's key column. Shadow
                // properties of the owned type are skipped too. Only properties are walked, so
                // owned types nested inside owned types are not written.
                foreach (var property in navigation.GetTargetType().GetProperties().Where(p => !p.IsPrimaryKey() && p.PropertyInfo != null))
                {
                    var value = owned == null ? null : ToProvider(property, property.PropertyInfo.GetValue(owned));
                    columns.Add(new KeyValuePair<string, object>(property.GetColumnName(), value));
                }
            }
            return columns;
        }

        private static object ToProvider(IProperty property, object value)
        {
            // A converter set on the property wins over the one from the type mapping. Null values
            // skip conversion and are bound as null.
            var converter = property.GetValueConverter() ?? property.FindTypeMapping()?.Converter;
            return value != null && converter != null ? converter.ConvertToProvider(value) : value;
        }
    }
}
