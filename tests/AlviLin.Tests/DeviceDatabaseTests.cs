/*
 * Checks the device database's EF Core migrations against its model on a throwaway SQLite file.
 * MigratedDatabase migrates a new file from empty and hands back its path. Each test then opens
 * fresh contexts on that path, so reads come from the file and not from a context's tracked
 * entities. One test compares every mapped property with SQLite's own column list and counts the
 * seed rows; the other stores a job with a task and an item and reads them back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AlviLin.DataDomain.Common.Models.JobModels;
using AlviLin.DataDomain.DeviceDb;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Xunit;

namespace AlviLin.Tests
{
    public class DeviceDatabaseTests
    {
        // Built the way 003's DeviceDbContextService builds its context; "Foreign Keys=False" is
        // EF Core 3.1's form of its SuppressForeignKeyEnforcement(true).
        private static DeviceDataContext NewContext(string path)
        {
            var builder = new DbContextOptionsBuilder();
            builder.EnableSensitiveDataLogging(true);
            builder.UseSqlite($"Filename={path};Foreign Keys=False");
            var context = new DeviceDataContext(builder.Options);
            context.Database.SetCommandTimeout(30);
            return context;
        }

        // A fresh file has the Initial migration pending; DeviceDbContextService deletes and migrates.
        private static async Task<string> MigratedDatabase()
        {
            // The "N" format gives 32 hex digits with no hyphens, so each call gets its own file
            // and tests never share a database.
            var path = Path.Combine(Path.GetTempPath(), $"alvilin-{Guid.NewGuid():N}.db");
            using (var context = NewContext(path))
            {
                Assert.Contains(context.Database.GetPendingMigrations(), m => m.EndsWith("initial", StringComparison.OrdinalIgnoreCase));
                // Clearing the file first means MigrateAsync applies every migration from empty,
                // as on a new phone.
                await context.Database.EnsureDeletedAsync();
                await context.Database.MigrateAsync();
            }
            return path;
        }

        [Fact]
        public async Task MigrationCreatesEveryMappedColumnAndTheSeedRows()
        {
            var path = await MigratedDatabase();
            using (var context = NewContext(path))
            {
                Assert.Empty(context.Database.GetPendingMigrations());
                var connection = context.Database.GetDbConnection();
                await connection.OpenAsync();
                var missing = new List<string>();
                foreach (var entityType in context.Model.GetEntityTypes())
                {
                    var table = entityType.GetTableName();
                    var columns = new Dictionary<string, string>();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "SELECT name, type FROM pragma_table_info(@table)";
                        var parameter = command.CreateParameter();
                        parameter.ParameterName = "@table";
                        parameter.Value = table;
                        command.Parameters.Add(parameter);
                        using (var reader = await command.ExecuteReaderAsync())
                            while (await reader.ReadAsync())
                                columns[reader.GetString(0)] = reader.GetString(1);
                    }
                    foreach (var property in entityType.GetProperties())
                    {
                        // StoreType is the SQLite type EF Core maps the property to, such as TEXT
                        // for a Guid; it is compared case-sensitively with the declared type, so
                        // "text" would not match "TEXT".
                        var storeType = property.FindRelationalMapping().StoreType;
                        if (!columns.TryGetValue(property.GetColumnName(), out var type) || type != storeType)
                            missing.Add($"{table}.{property.GetColumnName()} {storeType} (found {type ?? "nothing"})");
                    }
                }
                // Gathering every mismatch before asserting makes one failure list all of them.
                Assert.Empty(missing);

                Assert.Equal(7, context.AlviLinRoles.Count());
                Assert.Contains(context.AlviLinRoles.ToList(), r => r.Name == "DeviceUser" && r.IsInternal);
                // Identity looks a role up by its name normalised to upper case.
                var roleStore = new Microsoft.AspNetCore.Identity.EntityFrameworkCore.RoleStore<AlviLin.DataDomain.Common.Models.Identity.AlviLinRole>(context);
                // The normalizer turns "DeviceUser" into "DEVICEUSER", and FindByNameAsync looks
                // up that normalized name, so the seed row must carry it.
                Assert.NotNull(await roleStore.FindByNameAsync(new Microsoft.AspNetCore.Identity.UpperInvariantLookupNormalizer().NormalizeName("DeviceUser")));
                Assert.Equal(18, context.ControlTypes.Count());
                // The key is passed as a long; FindAsync needs the key's exact CLR type.
                Assert.Equal("BarcodeScanner", (await context.ControlTypes.FindAsync(18L)).Name);
                // Single fails unless the seed made exactly one group.
                Assert.Equal("Default Group", context.AlviLinGroups.Single().Name);
            }
            File.Delete(path);
        }

        [Fact]
        public async Task AddsAndReadsBackAJobWithATaskAndAnItem()
        {
            var path = await MigratedDatabase();
            var job = new Job { Id = Guid.NewGuid(), Description = "Replace meter" };
            var task = new JobTask { Id = Guid.NewGuid(), Name = "Inspect", TaskKey = "inspect", Job = job };
            task.TaskItems = new List<JobTaskItem>
            {
                new JobTaskItem { Id = Guid.NewGuid(), Name = "Reading", TaskItemKey = "reading", Value = "42", DisplayedControlTypeId = 7 }
            };
            using (var context = NewContext(path))
            {
                context.Jobs.Add(job);
                // The task is added through JobItems; the read below checks it comes back as a
                // JobTask.
                context.JobItems.Add(task);
                await context.SaveChangesAsync();
            }
            // A second context holds no tracked entities, so everything asserted below was read
            // from the file.
            using (var context = NewContext(path))
            {
                // Without Include and ThenInclude, the task and item collections would not be
                // loaded.
                var stored = await context.Jobs.Include(j => j.JobItems).ThenInclude(i => i.TaskItems)
                                         .SingleAsync(j => j.Id == job.Id);
                var storedTask = Assert.IsType<JobTask>(Assert.Single(stored.JobItems));
                Assert.Equal("inspect", storedTask.TaskKey);
                var item = Assert.Single(storedTask.TaskItems);
                Assert.Equal("42", item.Value);
                // The item's control type id has to resolve to a seeded row, and its name is
                // checked against the seed.
                Assert.Equal("Number", (await context.ControlTypes.FindAsync(item.DisplayedControlTypeId)).Name);
            }
            // The file is deleted only when every assertion above has passed.
            File.Delete(path);
        }
    }
}
