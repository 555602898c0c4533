/*
 * Evaluates client-defined rule trees against jobs held in the device database. GetJobs turns a
 * QueryFilterRule into a predicate with AlviLinQueryExpressionBuilder, loads jobs with their
 * related data, and filters them in memory. IsMatch hands a job set and a rule, either parsed or
 * given as JSON text, to the same expression builder. Every call creates a fresh expression
 * builder from CurrentUser, CurrentTaskId and FromDateFormat, so those properties must be set
 * before the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AlviLin.DataDomain.Common.AlviLinQueryBuilder;
using AlviLin.DataDomain.Common.AlviLinQueryBuilder.Interfaces;
using AlviLin.DataDomain.Common.AlviLinQueryBuilder.Models;
using AlviLin.DataDomain.Common.Models.Identity;
using AlviLin.DataDomain.Common.Models.JobModels;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace AlviLin.DataDomain.DeviceDb.AlviLinQueryBuilder
{
    /// <summary>
    /// Query Builder to be used by RuleEngine helper class where clients define
    /// queries Json objects
    /// </summary>
    public class AlviLinQueryBuilder : IAlviLinQueryBuilder, IDisposable
    {
        /// <summary>
        /// Current DbContext
        /// </summary>
        public DeviceDataContext AlviLinDataContext { get; set; }
        /// <summary>
        /// Currently logend-In use whose org and license apply
        /// </summary>
        public AlviLinUser CurrentUser { get; set; }

        /// <summary>
        /// If a Job is in a workflow, the current task is the one that has just been
        /// submitted
        /// </summary>
        public Guid CurrentTaskId { get; set; }

        /// <summary>
        /// Date format copied into each expression builder; changing it affects only later calls.
        /// </summary>
        public string FromDateFormat { get; set; } = "dd/MM/yyyy HH:mm";
        
        public AlviLinQueryBuilder(DeviceDataContext dbContext, AlviLinUser user=null)
        {
            AlviLinDataContext = dbContext;
            // A null user leaves CurrentUser unset, so it stays null unless assigned later through
            // the property.
            if (user!=null)
            {
                CurrentUser = user;
            }
        }
        
         public async Task<ICollection<Job>> GetJobs(QueryFilterRule rule)
        {
            // A null rule, or one with no child rules, returns an empty list without querying the
            // database, rather than returning every job.
            if (rule?.Rules != null && rule.Rules.Any())
            {
                var expBuilder = new AlviLinQueryExpressionBuilder(CurrentUser,CurrentTaskId)
                {
                    FromDateFormat = FromDateFormat
                };
                
                var queryCondition = expBuilder.Parse(rule);
                // The eager loads bring in the related data the in-memory predicate may read.
                // JobItems is included three times to reach task items with their control types,
                // asset attributes, and parent asset attributes.
                var query = AlviLinDataContext.Jobs
                    .Include(j => j.Workstream)
                    .Include(j => j.CurrentStatus)
                    .Include(j => j.JobContacts)
                    .Include(j => j.JobLocations)
                    .ThenInclude(j => j.GPS)
                    .Include(j => j.Workflow)
                        .ThenInclude(t => t.Workcycle)
                    .Include(j => j.JobAttributes)
                    .Include(j => j.JobItems)
                        .ThenInclude(b => b.TaskItems)
                            .ThenInclude(x => x.WorkflowTaskItem)
                                .ThenInclude(c => c.DisplayedControlType)
                    .Include(j=>j.JobItems)
                    .ThenInclude(c => c.Asset)
                    .ThenInclude(c => c.Attributes)
                    .Include(j => j.JobItems)
                    .ThenInclude(c => c.Asset)
                    .ThenInclude(c=> c.ParentAsset)
                    .ThenInclude(c => c.Attributes);
                // The parsed condition calls the builders' comparers, which the database cannot
                // run, so it is applied to the loaded jobs.
                return (await query.ToListAsync()).Where(queryCondition.Compile()).ToList();
            }
            else
            {
                return new List<Job>();
            }
        }

        /// <summary>
        /// Unlike GetJobs, this overload also forwards EnableLogs and runs the whole query with
        /// ToList before matching.
        /// </summary>
        public bool IsMatch(IQueryable<Job> jobs, QueryFilterRule rules)
        {
            var helper = new AlviLinQueryExpressionBuilder(CurrentUser, CurrentTaskId)
            {
                FromDateFormat = FromDateFormat,
                WriteLogs = EnableLogs
            };
            return helper.IsMatch(jobs.ToList(), rules);
        }

        public bool IsMatch(IQueryable<Job> jobs, string condition)
        {
            // The JSON text is deserialized into a QueryFilterRule and then evaluated by the
            // overload above.
            var rules = JsonConvert.DeserializeObject<QueryFilterRule>(condition);
            return IsMatch(jobs,rules);
        }

        /// <summary>
        /// Only IsMatch reads this; GetJobs does not pass it on.
        /// </summary>
        public bool EnableLogs { get; set; } = false;

        /// <summary>
        /// Does nothing, so the context given to the constructor stays open and remains the
        /// caller's to dispose.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
