/*
 * Declares how jobs are filtered by a QueryFilterRule tree, either by fetching matching jobs
 * asynchronously or by testing a queryable.
 */
using AlviLin.DataDomain.Common.AlviLinQueryBuilder.Models;
using AlviLin.DataDomain.Common.Models.JobModels;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace AlviLin.DataDomain.Common.AlviLinQueryBuilder.Interfaces
{
    public interface IAlviLinQueryBuilder
    {
        Task<ICollection<Job>> GetJobs(QueryFilterRule rule);
        /// <summary>
        /// Takes a queryable of jobs rather than a single job, and returns one bool for all of it.
        /// </summary>
        bool IsMatch(IQueryable<Job> job, QueryFilterRule rules); 
    }
}
