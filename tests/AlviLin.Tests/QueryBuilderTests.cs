/*
 * Tests that AlviLinQueryBuilder selects and matches jobs by filter rules against a real SQLite
 * schema held in memory. The constructor migrates and seeds two jobs for each test. Each test then
 * opens fresh DeviceDataContext instances over that one open connection, so they all see the seed.
 */
using AlviLin.DataDomain.Common.AlviLinQueryBuilder.Models;
using AlviLin.DataDomain.Common.Models;
using AlviLin.DataDomain.Common.Models.JobModels;
using AlviLin.DataDomain.DeviceDb;
using AlviLin.DataDomain.DeviceDb.AlviLinQueryBuilder;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace AlviLin.Tests
{
    /// <summary>
    /// Job rules as the device evaluates them: AlviLinQueryBuilder over a DeviceDataContext.
    /// </summary>
    public class QueryBuilderTests : IDisposable
    {
        /// <summary>
        /// An in-memory SQLite database exists only while its connection stays open, so it is
        /// opened in the constructor, and disposing it discards the schema and seed.
        /// </summary>
        private readonly SqliteConnection _connection = new SqliteConnection("Filename=:memory:;Foreign Keys=False");
        /// <summary>
        /// Id of the seeded INSPECT task, set as CurrentTaskId on every builder here.
        /// </summary>
        private readonly Guid _taskId = Guid.NewGuid();

        public QueryBuilderTests()
        {
            _connection.Open();
            using var db = NewContext();
            db.Database.Migrate();
            var reading = new WorkflowTaskItem { Name = "Reading", TaskItemKey = "READING" };
            // Job 1 has Priority 5, Due 13/03/2024 and a READING value of 42 on the current task;
            // job 2, with Priority 1, is the one the GetJobs rule must leave out.
            db.Jobs.Add(NewJob(1, "5", "13/03/2024", new JobTask
            {
                Id = _taskId,
                TaskKey = "INSPECT",
                TaskItems = new List<JobTaskItem> { new JobTaskItem { Id = Guid.NewGuid(), Value = "42", WorkflowTaskItem = reading } }
            }));
            db.Jobs.Add(NewJob(2, "1", "01/03/2024"));
            db.SaveChanges();
        }

        public void Dispose() => _connection.Dispose();

        private DeviceDataContext NewContext() => new DeviceDataContext(new DbContextOptionsBuilder().UseSqlite(_connection).Options);

        private static Job NewJob(long number, string priority, string due, params JobItem[] items) => new Job("1.0", number)
        {
            Id = Guid.NewGuid(),
            JobAttributes = new List<JobAttribute>
            {
                new JobAttribute { Id = Guid.NewGuid(), Name = "Priority", Value = priority },
                new JobAttribute { Id = Guid.NewGuid(), Name = "Due", Value = due }
            },
            JobItems = items
        };

        /// <summary>
        /// Wraps one rule in an AND group; the value is always written as a JSON string, e.g. "40"
        /// even for a double rule.
        /// </summary>
        private static string Rule(string field, string type, string oper, string value) =>
            $"{{\"condition\":\"AND\",\"rules\":[{{\"id\":\"{field}\",\"field\":\"{field}\",\"type\":\"{type}\",\"operator\":\"{oper}\",\"value\":\"{value}\"}}]}}";

        private bool IsMatch(string condition)
        {
            using var db = NewContext();
            var builder = new AlviLinQueryBuilder(db) { CurrentTaskId = _taskId };
            // Limited to job 1, so IsMatch answers for that seeded job alone, with its attributes
            // and task items loaded.
            var jobs = db.Jobs.Include(j => j.JobAttributes)
                .Include(j => j.JobItems).ThenInclude(t => t.TaskItems).ThenInclude(i => i.WorkflowTaskItem)
                .Where(j => j.Number == 1);
            return builder.IsMatch(jobs, condition);
        }

        [Fact]
        public async Task GetJobsReturnsOnlyJobsMatchingTheRule()
        {
            using var db = NewContext();
            var builder = new AlviLinQueryBuilder(db) { CurrentTaskId = _taskId };
            var rule = new QueryFilterRule
            {
                Condition = "AND",
                Rules = new List<QueryFilterRule> { new QueryFilterRule { Field = "Priority", Type = "integer", Operator = "greater", Value = 3L } }
            };

            var jobs = await builder.GetJobs(rule);

            // Priority 5 is greater than 3 and Priority 1 is not.
            Assert.Equal(new long[] { 1 }, jobs.Select(j => j.Number));
        }

        [Fact]
        public void IsMatchComparesTheCurrentTaskItem()
        {
            // The field joins task key and item key with [->]; 42 is at least 40 but not less than
            // 40.
            Assert.True(IsMatch(Rule("INSPECT[->]READING", "double", "greater_or_equal", "40")));
            Assert.False(IsMatch(Rule("INSPECT[->]READING", "double", "less", "40")));
        }

        [Fact]
        public void IsMatchIsFalseForAMalformedRule()
        {
            // An unknown operator must give false rather than a match.
            Assert.False(IsMatch(Rule("Priority", "integer", "resembles", "5")));
        }

        [Fact]
        public void DatesAreReadInTheRuleDateFormat()
        {
            // 13/03/2024 falls between the bounds only when read day first.
            Assert.True(IsMatch(Rule("Due", "date", "between", "12/03/2024[and]14/03/2024")));
        }
    }
}
