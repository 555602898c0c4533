/*
 * Maps the device's local SQLite database through Entity Framework Core, on top of the ASP.NET
 * Identity schema for AlviLinUser. The context is built either from a file path, which
 * OnConfiguring turns into a SQLite connection, or from ready-made options. OnModelCreating first
 * adds an IsDeleted query filter to the root of each soft-deletable hierarchy. It then sets column
 * lengths, owned value types, discriminators, relationships, composite join keys and seed rows,
 * and finally hands over to the Identity base configuration. Both save paths turn deletions of
 * soft-deletable entities into updates that set IsDeleted. Two static helpers parse strings into
 * dates and numbers with fixed fallbacks.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using AlviLin.DataDomain.Common.Enums;
using AlviLin.DataDomain.Common.Exceptions;
using AlviLin.DataDomain.Common.Models;
using AlviLin.DataDomain.Common.Models.Abstract;
using AlviLin.DataDomain.Common.Models.ActionsMenu;
using AlviLin.DataDomain.Common.Models.Geocode;
using AlviLin.DataDomain.Common.Models.Identity;
using AlviLin.DataDomain.Common.Models.MediaTypes;
using AlviLin.DataDomain.Common.Models.RuleActions;
using AlviLin.DataDomain.Common.Models.Spatial;
using AlviLin.DataDomain.Common.Models.ValidationRules;
using AlviLin.DataDomain.Common.Sync;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;
using AlviLin.DataDomain.DeviceDb.Models;
using AlviLin.DataDomain.Common.Models.JobModels;
using AlviLin.DataDomain.Common.Models.Auditing;
using AlviLin.DataDomain.Common.Models.Enums;
namespace AlviLin.DataDomain.DeviceDb
{
    /// <summary>
    /// Inherits the Identity tables (users, roles, claims, logins, tokens) from IdentityDbContext,
    /// so base.OnModelCreating must keep running for those tables to be mapped.
    /// </summary>
    public class DeviceDataContext : IdentityDbContext<AlviLinUser>
    {
        /// <summary>
        /// Read only by OnConfiguring, and only when the options carry no provider; it stays null
        /// when the options constructor is used.
        /// </summary>
        private string DatabasePath { get; set; }

        /// <summary>
        /// Closed generic EF.Property&lt;bool&gt;, resolved once per process and reused for every
        /// soft-delete filter, so a filter can read IsDeleted by name on a type known only at run
        /// time.
        /// </summary>
        static readonly System.Reflection.MethodInfo PropertyMethod = typeof(EF).GetMethod("Property")
                                                                        .MakeGenericMethod(typeof(bool));
        /// <summary>
        /// Calls the parameterless base constructor, so no provider is set here and OnConfiguring
        /// must supply SQLite from the stored path.
        /// </summary>
        public DeviceDataContext(string databasePath)
        {
            this.DatabasePath = databasePath;
        }

        /// <summary>
        /// Used when the caller already configured the provider, as in dependency injection or
        /// tests; OnConfiguring then leaves the options untouched.
        /// </summary>
        public DeviceDataContext(DbContextOptions options)
            : base(options)
        { }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // IsConfigured is true when options from the second constructor already name a
            // provider, so a path is only applied to an unconfigured builder.
            if (!optionsBuilder.IsConfigured)
            {
                // Lets parameter values and key values appear in EF Core logs and exception
                // messages, which helps when tracing device data problems.
                optionsBuilder.EnableSensitiveDataLogging(true);
                // Builds the SQLite connection string from the path; for example a path of
                // device.db gives Filename=device.db.
                optionsBuilder.UseSqlite("Filename=" + DatabasePath);
            }
        }


        public virtual DbSet<Workstream> Workstreams { get; set; }

        public virtual DbSet<WorkstreamAttribute> WorkstreamAttributes { get; set; }

        public virtual DbSet<Workflow> Workflows { get; set; }

        public virtual DbSet<WorkflowItem> WorkflowItems { get; set; }

        public virtual DbSet<WorkflowTask> WorkflowTasks { get; set; }

        public virtual DbSet<WorkflowTaskItem> WorkflowTaskItems { get; set; }

        public virtual DbSet<WorkflowTaskSet> WorkflowTaskSets { get; set; }

        public virtual DbSet<WorkflowBulkTask> WorkflowBulkTasks { get; set; }

        public virtual DbSet<WorkflowCustomTask> WorkflowCustomTasks { get; set; }

        public virtual DbSet<WorkCycle> WorkCycles { get; set; }

        public virtual DbSet<WorkCycleStatus> WorkCycleStatuses { get; set; }

        public virtual DbSet<ControlType> ControlTypes { get; set; }

        public virtual DbSet<ValidValueList> ValidValueLists { get; set; }

        public virtual DbSet<ValidValueListItem> ValidValueListItems { get; set; }

        public virtual DbSet<WorkflowTaskRule> WorkflowTaskRules { get; set; }

        public virtual DbSet<WorkflowTaskRuleAction> WorkflowTaskRuleActions { get; set; }

        public virtual DbSet<WorkCycleTransition> WorkCycleTransitions { get; set; }

        public virtual DbSet<Contact> Contacts { get; set; }

        public virtual DbSet<Location> Locations { get; set; }

        public virtual DbSet<LocationRegister> LocationRegisters { get; set; }

        public virtual DbSet<LocationVersion> LocationVersions { get; set; }

        public virtual DbSet<LocationReference> LocationReferences { get; set; }

        public virtual DbSet<GeocodeReliabilityMatrix> GeocodeReliabilityMatrices { get; set; }

        public virtual DbSet<AssetType> AssetTypes { get; set; }

        public virtual DbSet<AssetTypeAttribute> AssetTypeAttributes { get; set; }

        public virtual DbSet<ServiceProvider> ServiceProviders { get; set; }

        /// <summary>
        /// The property name differs from the entity type; queries for AttachmentTypeTemplate rows
        /// go through this set.
        /// </summary>
        public virtual DbSet<AttachmentTypeTemplate> GlobalAttachmentTypeTemplates { get; set; }

        public virtual DbSet<Schedule> Schedules { get; set; }

        public virtual DbSet<GlobalAttribute> GlobalAttributes { get; set; }

        public virtual DbSet<UserActivityLog> UserActivityLogs { get; set; }

        public virtual DbSet<Organisation> Organisations { get; set; }

        public virtual DbSet<OrganisationType> OrganisationTypes { get; set; }

        public virtual DbSet<OrganisationLocation> OrganisationLocations { get; set; }

        public virtual DbSet<OrganisationContact> OrganisationContacts { get; set; }

        public virtual DbSet<AlviLinGroup> AlviLinGroups { get; set; }

        public virtual DbSet<AlviLinRole> AlviLinRoles { get; set; }

        public virtual DbSet<AlphaNumericOnlyValidationRule> AlphaNumericOnlyValidationRules { get; set; }

        public virtual DbSet<AlphaOnlyValidationRule> AlphaOnlyValidationRules { get; set; }

        public virtual DbSet<CompareFieldsValidationRule> CompareFieldsValidationRules { get; set; }

        public virtual DbSet<StringLengthValidationRule> StringLengthValidationRules { get; set; }

        public virtual DbSet<MaxLengthValidationRule> MaxLengthValidationRules { get; set; }

        public virtual DbSet<MinLengthValidationRule> MinLengthValidationRules { get; set; }

        public virtual DbSet<NumbersOnlyValidationRule> NumbersOnlyValidationRules { get; set; }

        public virtual DbSet<RequiredValidationRule> RequiredValidationRules { get; set; }

        public virtual DbSet<RegexValidationRule> RegexValidationRules { get; set; }

        public virtual DbSet<ValueRangeValidationRule> ValueRangeValidationRules { get; set; }

        public virtual DbSet<InputValidationRule> InputValidationRules { get; set; }

        public virtual DbSet<Job> Jobs { get; set; }

        public virtual DbSet<JobItem> JobItems { get; set; }

        public virtual DbSet<JobTaskSet> JobTaskSets { get; set; }

        public virtual DbSet<JobTask> JobTasks { get; set; }

        public virtual DbSet<JobBulkTask> JobBulkTasks { get; set; }

        public virtual DbSet<JobCustomTask> JobCustomTasks { get; set; }

        public virtual DbSet<JobTaskItem> JobTaskItems { get; set; }

        public virtual DbSet<JobTaskNote> JobTaskNotes { get; set; }

        public virtual DbSet<JobContact> JobContacts { get; set; }

        public virtual DbSet<JobLocation> JobLocations { get; set; }

        public virtual DbSet<JobAttribute> JobAttributes { get; set; }

        /// <summary>
        /// Media is the base of a table-per-hierarchy mapping (see its discriminator below); the
        /// three sets that follow query its subtypes from the same table.
        /// </summary>
        public virtual DbSet<Media> Attachments { get; set; }

        /// <summary>
        /// With no System.IO import, File resolves to the media type from the imported model
        /// namespaces.
        /// </summary>
        public virtual DbSet<File> MediaFiles { get; set; }

        public virtual DbSet<Video> MediaVideos { get; set; }

        public virtual DbSet<Image> MediaImages { get; set; }

        /// <summary>
        /// Declared without virtual, unlike most sets here, so a derived context or a mocking
        /// library cannot override it.
        /// </summary>
        public DbSet<JobHistoryEvent> JobHistory { get; set; }

        public virtual DbSet<Asset> Assets { get; set; }

        public virtual DbSet<AssetLocation> AssetLocations { get; set; }

        public virtual DbSet<AssetAttribute> AssetAttributes { get; set; }

        public virtual DbSet<PrePopulationAttribute> PrePopulationAttributes { get; set; }

        public virtual DbSet<AlviLinUserGroup> AlviLinUserGroups { get; set; }

        public virtual DbSet<AlviLinUserRole> AlviLinUserRoles { get; set; }

        public virtual DbSet<OrganisationOrganisationType> OrganisationOrganisationTypes { get; set; }

        public virtual DbSet<WorkflowItemWorkCycleStatus> WorkflowItemWorkCycleStatuses { get; set; }

        /// <summary>
        /// Also non-virtual, like JobHistory.
        /// </summary>
        public DbSet<SyncSetting> SyncSettings { get; set; }

        public virtual DbSet<DeviceProfile> DeviceProfiles { get; set; }



        /// <summary>
        /// Builds the lambda it =&gt; EF.Property&lt;bool&gt;(it, "IsDeleted") == false, typed to
        /// the given CLR type. A lambda written in source cannot be used because the entity type is
        /// known only while looping over the model, and the non-generic HasQueryFilter accepts this
        /// untyped LambdaExpression.
        /// </summary>
        private static LambdaExpression GetIsDeletedRestriction(Type type)
        {
            // The parameter must have the entity's exact CLR type, or EF Core rejects the filter
            // for that entity.
            var parm = Expression.Parameter(type, "it");
            // EF.Property only marks the access for translation into SQL, so the filter reads the
            // IsDeleted column instead of calling a CLR getter.
            var prop = Expression.Call(PropertyMethod, parm, Expression.Constant("IsDeleted"));

            // Comparing to the constant false keeps rows whose IsDeleted is false; rows marked
            // true by the soft-delete save path disappear from every query unless
            // IgnoreQueryFilters is used.
            var condition = Expression.MakeBinary(ExpressionType.Equal, prop, Expression.Constant(false));
            return Expression.Lambda(condition, parm);
        }

        /// <summary>
        /// Configuration order matters here. The soft-delete loop sees only entity types already in
        /// the model when it runs, meaning those reached through DbSet properties and their
        /// navigations. A type first added by a later builder.Entity call is not visited. The base
        /// Identity configuration runs last.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder builder)
        {
            // Picks every mapped type whose CLR type implements ISoftDelete, including types that
            // inherit the interface from a base class.
            foreach (var entityType in builder.Model.GetEntityTypes()
                        .Where(t => typeof(ISoftDelete).IsAssignableFrom(t.ClrType)))
            {
                // EF Core accepts a query filter only on the root type of an inheritance
                // hierarchy, and derived types inherit it. Each check below therefore skips strict
                // subclasses of a mapped root. IsSubclassOf is false for the root itself, so
                // WorkflowItem still gets its filter while a type derived from it is skipped. A
                // new derived type in any other soft-deletable hierarchy needs a matching skip
                // here, or model building fails.
                if (entityType.ClrType.IsSubclassOf(typeof(WorkflowItem)))
                {
                    continue;
                }
                if (entityType.ClrType.IsSubclassOf(typeof(JobItem)))
                {
                    continue;
                }
                if(entityType.ClrType.IsSubclassOf(typeof(Location)))
                {
                    continue;
                }
                // Note itself is not mapped, so JobTaskNote is a root and keeps its filter.
                if(entityType.ClrType.IsSubclassOf(typeof(Note)) && entityType.BaseType != null)
                {
                    continue;
                }
                if(entityType.ClrType.IsSubclassOf(typeof(Media)))
                {
                    continue;
                }
                if(entityType.ClrType.IsSubclassOf(typeof(InputValidationRule)))
                {
                    continue;
                }
                if(entityType.ClrType.IsSubclassOf(typeof(Contact)))
                {
                    continue;
                }

                // Attaches the IsDeleted == false filter built for this root type.
                builder.Entity(entityType.ClrType).HasQueryFilter(GetIsDeletedRestriction(entityType.ClrType));
            }

            // Caps every string property named CreatedBy or ModifiedBy at 256 characters, on any
            // entity type present in the model at this point.
            foreach (var property in builder.Model.GetEntityTypes().SelectMany(t => t.GetProperties()).Where(p => p.ClrType == typeof(string) && (p.Name == "CreatedBy" || p.Name == "ModifiedBy")))
            {
                property.SetMaxLength(256);
            }


            // FirstName is the only required Contact name part; middle and last names may be null.
            builder.Entity<Contact>().Property(b => b.FirstName).HasMaxLength(50).IsRequired();
            builder.Entity<Contact>().Property(b => b.MiddleName).HasMaxLength(50);
            builder.Entity<Contact>().Property(b => b.LastName).HasMaxLength(50);
            builder.Entity<Contact>().Property(b => b.ContactDescription).HasMaxLength(1000);
            // FullName allows 150, which is the sum of the three 50-character name parts.
            builder.Entity<Contact>().Property(b => b.FullName).HasMaxLength(150);
            builder.Entity<Contact>().Property(b => b.Type).HasMaxLength(50);

            builder.Entity<Contact>().Property(b => b.PhoneNumber).HasMaxLength(150);
            builder.Entity<Contact>().Property(b => b.MobileNumber).HasMaxLength(150);
            builder.Entity<Contact>().Property(b => b.Email).HasMaxLength(100);
            // Makes Active non-nullable in the column, so every saved contact needs a value.
            builder.Entity<Contact>().Property(b => b.Active).IsRequired();

            // Contact and its subtypes share this one table, told apart by the Discriminator
            // column configured below.
            builder.Entity<Contact>().ToTable("Contact");

            // ValueGeneratedOnAdd leaves the key to the database on insert, so new rows should be
            // added with the default key value.
            builder.Entity<WorkstreamAttribute>().Property(b => b.Id).ValueGeneratedOnAdd();

            builder.Entity<AssetTypeAttribute>().Property(b => b.Id).ValueGeneratedOnAdd();

            builder.Entity<GlobalAttribute>().Property(b => b.Id).ValueGeneratedOnAdd();

            builder.Entity<PrePopulationAttribute>().Property(b => b.Id).ValueGeneratedOnAdd();



            builder.Entity<JobItem>().Property(b => b.Name).HasMaxLength(500);
            builder.Entity<JobItem>().Property(b => b.TaskKey).HasMaxLength(50);

            // Owned types are stored as extra columns in the owner's table rather than in a table
            // of their own; GPS here and the coordinates on the next lines all follow this
            // pattern.
            builder.Entity<JobItem>().OwnsOne(b => b.GPS);
            builder.Entity<UserActivityLog>().OwnsOne(b => b.GPS);
            builder.Entity<LocationRegister>().OwnsOne(b => b.GPSCoordinate);
            builder.Entity<LocationVersion>().OwnsOne(b => b.GPSCoordinate);

            builder.Entity<Location>().Property(b => b.StreetNo).HasMaxLength(15);
            builder.Entity<Location>().Property(b => b.StreetName).HasMaxLength(50);
            builder.Entity<Location>().Property(b => b.Apartment).HasMaxLength(50);
            builder.Entity<Location>().Property(b => b.Suburb).HasMaxLength(50);
            builder.Entity<Location>().Property(b => b.City).HasMaxLength(50);
            builder.Entity<Location>().Property(b => b.State).HasMaxLength(50);
            builder.Entity<Location>().Property(b => b.Country).HasMaxLength(50);
            builder.Entity<Location>().Property(b => b.PostCode).HasMaxLength(10);
            builder.Entity<Location>().Property(b => b.LocationDescription).HasMaxLength(1000);
            builder.Entity<Location>().Property(b => b.Type).HasMaxLength(50);

            builder.Entity<Location>().OwnsOne(b => b.GPS);

            // Like Contact, all Location subtypes share this table; subclasses were skipped by the
            // soft-delete loop so that only Location carries the filter.
            builder.Entity<Location>().ToTable("Location");

            // Type and Name are required on every media row, whatever its subtype.
            builder.Entity<Media>().Property(b => b.Type).HasMaxLength(50).IsRequired();
            builder.Entity<Media>().Property(b => b.Name).HasMaxLength(100).IsRequired();
            builder.Entity<Media>().Property(b => b.Url).HasMaxLength(1000);

            builder.Entity<WorkflowTaskRuleAction>().Property(b => b.Id).ValueGeneratedOnAdd();
            builder.Entity<WorkflowTaskRuleAction>().Property(b => b.Type).HasMaxLength(50).IsRequired();

            // Each rule action belongs to one task rule through WorkflowTaskRuleId, and the rule
            // lists its actions in Actions.
            builder.Entity<WorkflowTaskRuleAction>().HasOne(p => p.WorkflowTaskRule)
                                                     .WithMany(p => p.Actions)
                                                     .HasForeignKey(p => p.WorkflowTaskRuleId);
            

            builder.Entity<WorkflowItem>().Property(b => b.Id).ValueGeneratedOnAdd();
            builder.Entity<WorkflowItem>().Property(b => b.Name).HasMaxLength(100);
            builder.Entity<WorkflowItem>().Property(b => b.Description).HasMaxLength(1000);
            builder.Entity<WorkflowItem>().Property(b => b.TaskKey).HasMaxLength(50);
            // Links each workflow item to its parent Workflow through WorkflowId, with the
            // workflow exposing them in WorkflowItems.
            builder.Entity<WorkflowItem>().HasOne(p => p.Workflow)
                                          .WithMany(p => p.WorkflowItems)
                                          .HasForeignKey(p => p.WorkflowId);

            // All WorkflowItem subtypes are stored in this single table.
            builder.Entity<WorkflowItem>().ToTable("WorkflowItem");
            // Each of these six hierarchies gets a string column named Discriminator that records
            // which subtype a row holds. By EF Core convention its value defaults to the entity
            // type name, so renaming a subtype changes the values stored in rows.
            builder.Entity<JobItem>().HasDiscriminator<string>("Discriminator");
            builder.Entity<WorkflowItem>().HasDiscriminator<string>("Discriminator");
            builder.Entity<Contact>().HasDiscriminator<string>("Discriminator");
            builder.Entity<InputValidationRule>().HasDiscriminator<string>("Discriminator");
            builder.Entity<Location>().HasDiscriminator<string>("Discriminator");
            builder.Entity<Media>().HasDiscriminator<string>("Discriminator");

            // Sets Id as the history event key explicitly; the event is tied to its Job through
            // JobId on the next statement.
            builder.Entity<JobHistoryEvent>().HasKey(h => h.Id);
            builder.Entity<JobHistoryEvent>().HasOne(p => p.Job)
                                             .WithMany(p => p.JobHistoryEvents)
                                             .HasForeignKey(p => p.JobId);

            builder.Entity<AlviLinGroup>().Property(b => b.Id).ValueGeneratedOnAdd();
            builder.Entity<AlviLinGroup>().Property(b => b.Name).HasMaxLength(50).IsRequired();
            builder.Entity<AlviLinGroup>().Property(b => b.Description).HasMaxLength(1000);

            // No foreign key is named, so EF Core uses a matching property found by convention or
            // creates a shadow one.
            builder.Entity<AlviLinGroup>().HasOne(p => p.DataRestriction)
                                       .WithMany(p => p.AlviLinGroups);


            builder.Entity<AlviLinUser>().Property(b => b.FirstName).HasMaxLength(50);
            builder.Entity<AlviLinUser>().Property(b => b.LastName).HasMaxLength(50);

            // Two users with the same Email cannot both be saved; the second insert or update
            // fails in SaveChanges. SQLite treats NULLs as distinct in a unique index, so several
            // users without an email are still allowed.
            builder.Entity<AlviLinUser>().HasIndex(u => u.Email).IsUnique();
            builder.Entity<AlviLinUser>().Property(b => b.MobileNumber).HasMaxLength(150);
            builder.Entity<AlviLinUser>().Property(b => b.Description).HasMaxLength(1000);
            builder.Entity<AlviLinUser>().Property(b => b.ImageUrl).HasMaxLength(500);
            // Leaves the timestamp nullable, so a user with no recorded location has no time
            // value.
            builder.Entity<AlviLinUser>().Property(a => a.LastLocationTimeStamp).IsRequired(false);



            // LastLocation is stored as columns of the user table.
            builder.Entity<AlviLinUser>().OwnsOne(a => a.LastLocation);

            // Seed rows must give their keys explicitly, and these fixed Ids and ConcurrencyStamps
            // keep the seeded rows identical from one model build to the next. Changing any value
            // here changes the model's seed data. Only DeviceUser is marked IsInternal.
            builder.Entity<AlviLinRole>().HasData(
                new AlviLinRole("Coordinator")
                {
                    Id = "1df783e8-0986-4333-a3c1-72a268cedb7a",
                    NormalizedName = "COORDINATOR",
                    IsInternal = false,
                    ConcurrencyStamp = "b2f7c796-200c-4f87-846f-8a8bb403e651",
                    Description = "Can execute all job operations such as creating new jobs, editing master data, job attributes, job task results, changing status, scheduling, archiving etc."},
               new AlviLinRole("Reviewer")
               {
                   Id = "fe7b00ea-0192-4388-8d7a-5ae177446ce7",
                   NormalizedName = "REVIEWER",
                   IsInternal = false,
                   ConcurrencyStamp = "3a5fce64-3829-4b85-8efb-052f0abf62fc",
                   Description = "Has read-only access to jobs and reports."
               },
               new AlviLinRole("Manager")
               {
                   Id = "a3f20579-f206-47ad-bd06-9b45eff76b33",
                   NormalizedName = "MANAGER",
                   IsInternal = false,
                   ConcurrencyStamp = "587ac591-6c32-4f36-808d-32295ea61fc0",
                   Description = "Can manage all job configurations, as well as users, groups and roles configuration."
               },
               new AlviLinRole("Administrator")
               {
                   Id = "41f4caad-a523-4e7d-b78c-efd555ccc500",
                   NormalizedName = "ADMINISTRATOR",
                   IsInternal = false,
                   ConcurrencyStamp = "6fc06802-1931-45ca-ae21-776119966154",
                   Description = "Has full permission to modify all configurations and perform all application operations, including Job Automation and API Key management."
               },
               new AlviLinRole("Operator")
               {
                   Id = "13554dbc-78d8-4d86-bbf7-f2a0982da684",
                   NormalizedName = "OPERATOR",
                   IsInternal = false,
                   ConcurrencyStamp = "960737fb-cfc7-40be-aed3-29c0b6d95fc1",
                   Description= "Can execute job tasks, but cannot edit job master data or properties."
                },
               new AlviLinRole("APIUser")
               {
                   Id = "75689aeb-1230-4f0c-89ce-092697fbba3a",
                   NormalizedName = "APIUSER",
                   IsInternal = false,
                   ConcurrencyStamp = "f376444e-7efc-4f94-8604-b2bb57d471e0",
                   Description= "API User"
                },
                new AlviLinRole("DeviceUser")
                {
                    Id = "b5fa6e82-f899-4b57-9e54-6ec6750f72f1",
                    NormalizedName = "DEVICEUSER",
                    IsInternal = true,
                    ConcurrencyStamp = "779d044a-af72-410c-96e8-f6c33bd97933",
                    Description = "Device User"
                }
            );


            // A constant timestamp keeps the seed data the same on every build; a value such as
            // the current time would differ each time the model is built.
            var seedDate = DateTime.MinValue;
            // Explicit Ids 1 to 18 are given even though ControlType.Id is later set to be
            // generated on add, because seed rows need fixed keys. Other data that stores these
            // Ids depends on them staying the same.
            builder.Entity<ControlType>().HasData(
                new ControlType() { Id = 1, Name = "Label", CreatedTime = seedDate, IsDeleted = false, ModifiedTime = seedDate },
                new ControlType() { Id = 2, Name = "TextBox", CreatedTime = seedDate, IsDeleted = false, ModifiedTime = seedDate },
                new ControlType() { Id = 3, Name = "Memo", CreatedTime = seedDate, IsDeleted = false, ModifiedTime = seedDate },
                new ControlType() { Id = 4, Name = "ComboBox", CreatedTime = seedDate, IsDeleted = false, ModifiedTime = seedDate },
                new ControlType() { Id = 5, Name = "CheckBox", CreatedTime = seedDate, IsDeleted = false, ModifiedTime = seedDate },
                new ControlType() { Id = 6, Name = "DropDownList", CreatedTime = seedDate, IsDeleted = false, ModifiedTime = seedDate },
                new ControlType() { Id = 7, Name = "Number", CreatedTime = seedDate, IsDeleted = false, ModifiedTime = seedDate },
                new ControlType() { Id = 8, Name = "RadioButton", CreatedTime = seedDate, IsDeleted = false, ModifiedTime = seedDate },
                new ControlType() { Id = 9, Name = "DatePicker", CreatedTime = seedDate, IsDeleted = false, ModifiedTime = seedDate },
                new ControlType() { Id = 10, Name = "TimePicker 12hr", CreatedTime = seedDate, IsDeleted = false, ModifiedTime = seedDate },
                new ControlType() { Id = 11, Name = "SignatureBox", CreatedTime = seedDate, IsDeleted = false, ModifiedTime = seedDate },
                new ControlType() { Id = 12, Name = "JobStatus", CreatedTime = seedDate, IsDeleted = false, ModifiedTime = seedDate },
                new ControlType() { Id = 13, Name = "JobOutcome", CreatedTime = seedDate, IsDeleted = false, ModifiedTime = seedDate },
                new ControlType() { Id = 14, Name = "TimePicker 24hr", CreatedTime = seedDate, IsDeleted = false, ModifiedTime = seedDate },
                new ControlType() { Id = 15, Name = "PhotoCapture", CreatedTime = seedDate, IsDeleted = false, ModifiedTime = seedDate },
                new ControlType() { Id = 16, Name = "NumericReference", CreatedTime = seedDate, IsDeleted = false, ModifiedTime = seedDate },
                new ControlType() { Id = 17, Name = "JobAssignee", CreatedTime = seedDate, IsDeleted = false, ModifiedTime = seedDate },
                new ControlType() { Id = 18, Name = "BarcodeScanner", CreatedTime = seedDate, IsDeleted = false, ModifiedTime = seedDate });


            // The single seeded group has Id 1.
            builder.Entity<AlviLinGroup>().HasData(
                new AlviLinGroup() { Id = 1, Name = "Default Group", CreatedTime = seedDate, ModifiedTime = seedDate, IsDeleted = false, Description = "Default Group" }
                );


            builder.Entity<Job>().Property(b => b.Description).HasMaxLength(1000);
            // CreateVersion allows at most 8 characters.
            builder.Entity<Job>().Property(b => b.CreateVersion).HasMaxLength(8);
            builder.Entity<Job>().Property(b => b.Outcome).HasMaxLength(150);

            builder.Entity<JobTaskItem>().Property(b => b.Name).HasMaxLength(50);
            builder.Entity<JobTaskItem>().Property(b => b.TaskItemKey).HasMaxLength(50);
            builder.Entity<JobTaskItem>().Property(b => b.Label).HasMaxLength(50);
            builder.Entity<JobTaskItem>().Property(b => b.Suffix).HasMaxLength(50);
            // The database default is false. EF Core sends false as "not set" and lets the default
            // apply, which gives the same result.
            builder.Entity<JobTaskItem>().Property(b => b.IsHidden).HasDefaultValue(false);
            builder.Entity<JobTaskItem>().Property(b => b.ParentVVLOptionFilter).HasMaxLength(50);
            builder.Entity<JobTaskNote>().Property(b => b.Text).HasMaxLength(1000);

            // IsRequired(false) makes JobTaskSetId nullable, so a JobTask can exist outside any
            // task set.
            builder.Entity<JobTaskSet>().HasMany(p => p.JobTasks)
                                        .WithOne(e => e.JobTaskSet)
                                        .IsRequired(false)
                                        .HasForeignKey(p => p.JobTaskSetId);

            // The rule-action subtypes keep task item keys at 50 characters, matching TaskItemKey
            // on the task item tables, while free-form SourceExpression values get 1000.
            builder.Entity<HideWorkflowTaskRuleAction>().Property(b => b.WorkflowTaskItemKeyToHide).HasMaxLength(50);

            builder.Entity<PopulateWorkflowTaskRuleAction>().Property(b => b.SourceAssignedUserProperty).HasMaxLength(50);
            builder.Entity<PopulateWorkflowTaskRuleAction>().Property(b => b.SourceJobContactProperty).HasMaxLength(50);
            builder.Entity<PopulateWorkflowTaskRuleAction>().Property(b => b.SourceJobLocationProperty).HasMaxLength(50);
            builder.Entity<PopulateWorkflowTaskRuleAction>().Property(b => b.SourceJobOrganisationProperty).HasMaxLength(50);
            builder.Entity<PopulateWorkflowTaskRuleAction>().Property(b => b.SourceStaticValue).HasMaxLength(50);            
            builder.Entity<PopulateWorkflowTaskRuleAction>().Property(b => b.SourceExpression).HasMaxLength(1000);
            builder.Entity<PopulateWorkflowTaskRuleAction>().Property(b => b.SourceWorkflowTaskItemKey).HasMaxLength(50);
            builder.Entity<PopulateWorkflowTaskRuleAction>().Property(b => b.TargetWorkflowTaskItemKey).HasMaxLength(50);

            builder.Entity<ToggleVisibilityWorkflowTaskRuleAction>().Property(b => b.WorkflowTaskItemKeyToToggle).HasMaxLength(50);

            builder.Entity<ToggleVisibilityWorkflowTaskRuleAction>().Property(b => b.SourceAssignedUserProperty).HasMaxLength(50);
            builder.Entity<ToggleVisibilityWorkflowTaskRuleAction>().Property(b => b.SourceJobContactProperty).HasMaxLength(50);
            builder.Entity<ToggleVisibilityWorkflowTaskRuleAction>().Property(b => b.SourceJobLocationProperty).HasMaxLength(50);
            builder.Entity<ToggleVisibilityWorkflowTaskRuleAction>().Property(b => b.SourceJobOrganisationProperty).HasMaxLength(50);
            builder.Entity<ToggleVisibilityWorkflowTaskRuleAction>().Property(b => b.SourceStaticValue).HasMaxLength(50);
            builder.Entity<ToggleVisibilityWorkflowTaskRuleAction>().Property(b => b.SourceExpression).HasMaxLength(1000);
            builder.Entity<ToggleVisibilityWorkflowTaskRuleAction>().Property(b => b.SourceWorkflowTaskItemKey).HasMaxLength(50);

            builder.Entity<ShowWorkflowTaskRuleAction>().Property(b => b.WorkflowTaskItemKeyToShow).HasMaxLength(50);

            // Navigation only from the action side; no inverse collection is configured, and the
            // foreign key comes from convention or a shadow property.
            builder.Entity<AddWorkflowTaskRuleAction>()
                   .HasOne(a => a.WorkflowItemToAdd);

            builder.Entity<DeleteWorkflowTaskRuleAction>()
                   .HasOne(a => a.WorkflowItemToDelete);



            // UserId holds at most 100 characters.
            builder.Entity<ChangeAssigneeWorkflowTaskRuleAction>().Property(b => b.UserId).HasMaxLength(100);
            // A change-status action must always name a target WorkCycleStatusId.
            builder.Entity<ChangeStatusWorkflowTaskRuleAction>().Property(b => b.WorkCycleStatusId).IsRequired();

            // Type, ValidationMessage and ValidationMode are required on every validation rule
            // row, whatever its subtype.
            builder.Entity<InputValidationRule>().Property(b => b.Type).HasMaxLength(50).IsRequired();
            builder.Entity<InputValidationRule>().Property(b => b.ValidationMessage).HasMaxLength(500).IsRequired();
            builder.Entity<InputValidationRule>().Property(b => b.ValidationMode).HasMaxLength(50).IsRequired();

            builder.Entity<RegexValidationRule>().Property(b => b.RegExFormat).HasMaxLength(100);

          
            builder.Entity<StringLengthValidationRule>().Property(b => b.Operation).HasMaxLength(50);


            builder.Entity<AssetType>().Property(b => b.Id).ValueGeneratedOnAdd();
            builder.Entity<AssetType>().Property(b => b.Name).HasMaxLength(50).IsRequired();
            builder.Entity<AssetType>().Property(b => b.Description).HasMaxLength(1000);

            builder.Entity<AttachmentTypeTemplate>().Property(b => b.Id).ValueGeneratedOnAdd();
            builder.Entity<AttachmentTypeTemplate>().Property(b => b.Name).HasMaxLength(50).IsRequired();
            builder.Entity<AttachmentTypeTemplate>().Property(b => b.Type).HasMaxLength(50);

            builder.Entity<ControlType>().Property(b => b.Id).ValueGeneratedOnAdd();
            builder.Entity<ControlType>().Property(b => b.Name).HasMaxLength(50).IsRequired();

            builder.Entity<Schedule>().Property(b => b.Id).ValueGeneratedOnAdd();
            builder.Entity<Schedule>().Property(b => b.Title).HasMaxLength(50).IsRequired();
            builder.Entity<Schedule>().Property(b => b.Description).HasMaxLength(250);
            builder.Entity<Schedule>().Property(b => b.RecurrenceId).HasMaxLength(50);
            builder.Entity<Schedule>().Property(b => b.RecurrenceException).HasMaxLength(256);

            builder.Entity<ServiceProvider>().Property(b => b.Id).ValueGeneratedOnAdd();
            builder.Entity<ServiceProvider>().Property(b => b.Name).HasMaxLength(50).IsRequired();
            builder.Entity<ServiceProvider>().Property(b => b.LandscapeImageUrl).HasMaxLength(500);
            builder.Entity<ServiceProvider>().Property(b => b.PortraitImageUrl).HasMaxLength(500);

            builder.Entity<Organisation>().Property(b => b.Id).ValueGeneratedOnAdd();
            builder.Entity<Organisation>().Property(b => b.Name).HasMaxLength(50).IsRequired();
            builder.Entity<Organisation>().Property(b => b.Description).HasMaxLength(1000);
            builder.Entity<Organisation>().Property(b => b.LandscapeImageUrl).HasMaxLength(500);
            builder.Entity<Organisation>().Property(b => b.PortraitImageUrl).HasMaxLength(500);

            builder.Entity<OrganisationType>().Property(b => b.Id).ValueGeneratedOnAdd();
            builder.Entity<OrganisationType>().Property(b => b.Name).HasMaxLength(50).IsRequired();


            builder.Entity<ValidValueList>().Property(b => b.Id).ValueGeneratedOnAdd();
            builder.Entity<ValidValueList>().Property(b => b.Name).HasMaxLength(100).IsRequired();
            builder.Entity<ValidValueList>().Property(b => b.Description).HasMaxLength(1000);

            // Version is stored as columns of the owner's table; WorkCycle and Workflow below use
            // the same owned pattern.
            builder.Entity<ValidValueList>().OwnsOne(b => b.Version);

            builder.Entity<ValidValueListItem>().Property(b => b.Id).ValueGeneratedOnAdd();
            // Each valid value list item must carry a value of at most 256 characters.
            builder.Entity<ValidValueListItem>().Property(b => b.ItemValue).HasMaxLength(256).IsRequired();

            builder.Entity<WorkCycle>().Property(b => b.Id).ValueGeneratedOnAdd();
            builder.Entity<WorkCycle>().Property(b => b.Name).HasMaxLength(50).IsRequired();
            builder.Entity<WorkCycle>().Property(b => b.Description).HasMaxLength(1000);

            builder.Entity<WorkCycle>().OwnsOne(b => b.Version);

            builder.Entity<WorkCycleStatus>().Property(b => b.Id).ValueGeneratedOnAdd();
            builder.Entity<WorkCycleStatus>().Property(b => b.Name).HasMaxLength(50).IsRequired();
            builder.Entity<WorkCycleStatus>().Property(b => b.Description).HasMaxLength(1000);
            builder.Entity<WorkCycleStatus>().Property(b => b.MarkerColor).HasMaxLength(20);

            // Each status owns its outgoing transitions through WorkCycleStatusId; the key of
            // WorkCycleTransition is set at the end of this method.
            builder.Entity<WorkCycleStatus>().HasMany(p => p.Transitions)
                                             .WithOne(p => p.WorkCycleStatus)
                                             .HasForeignKey(p => p.WorkCycleStatusId);

            builder.Entity<Workflow>().Property(b => b.Id).ValueGeneratedOnAdd();
            builder.Entity<Workflow>().Property(b => b.Name).HasMaxLength(50).IsRequired();
            builder.Entity<Workflow>().Property(b => b.Key).HasMaxLength(50);
            builder.Entity<Workflow>().Property(b => b.Description).HasMaxLength(1000);

            builder.Entity<Workflow>().OwnsOne(b => b.Version);

            builder.Entity<WorkflowTaskItem>().Property(b => b.Id).ValueGeneratedOnAdd();
            builder.Entity<WorkflowTaskItem>().Property(b => b.Name).HasMaxLength(50).IsRequired();
            // TaskItemKey is required here but optional on JobTaskItem.
            builder.Entity<WorkflowTaskItem>().Property(b => b.TaskItemKey).HasMaxLength(50).IsRequired();
            builder.Entity<WorkflowTaskItem>().Property(b => b.Label).HasMaxLength(50);
            builder.Entity<WorkflowTaskItem>().Property(b => b.Suffix).HasMaxLength(50);
            builder.Entity<WorkflowTaskItem>().Property(b => b.ParentVVLOptionFilter).HasMaxLength(50);
            builder.Entity<WorkflowTaskItem>().Property(b => b.DefaultValue).HasMaxLength(256);

            builder.Entity<WorkflowTaskRule>().Property(b => b.Id).ValueGeneratedOnAdd();
            builder.Entity<WorkflowTaskRule>().Property(b => b.Name).HasMaxLength(50).IsRequired();
            builder.Entity<WorkflowTaskRule>().Property(b => b.Description).HasMaxLength(1000);
            builder.Entity<WorkflowTaskRule>().Property(b => b.TaskItemKey).HasMaxLength(50);

            // The foreign key property is named WorkflowTask_Id, with an underscore, so it has to
            // be named explicitly.
            builder.Entity<WorkflowTaskRule>().HasOne(p => p.WorkflowTask)
                                              .WithMany(p => p.WorkflowTaskRules)
                                              .HasForeignKey(p => p.WorkflowTask_Id);

            builder.Entity<Workstream>().Property(b => b.Id).ValueGeneratedOnAdd();
            builder.Entity<Workstream>().Property(b => b.WorkstreamName).HasMaxLength(50).IsRequired();
            builder.Entity<Workstream>().Property(b => b.Code).HasMaxLength(100);
            builder.Entity<Workstream>().Property(b => b.Description).HasMaxLength(1000);

            // The composite key allows at most one row per pair of workflow item and work cycle
            // status; adding the same pair twice fails on save.
            builder.Entity<WorkflowItemWorkCycleStatus>()
                .HasKey(s => new { s.WorkflowItemId, s.WorkCycleStatusId });



            // The two relationships below make this a many-to-many join between WorkflowItem and
            // WorkCycleStatus.
            builder.Entity<WorkflowItemWorkCycleStatus>()
                .HasOne(pt => pt.WorkflowItem)
                .WithMany(p => p.WorkflowItemWorkCycleStatuses)
                .HasForeignKey(pt => pt.WorkflowItemId);

            builder.Entity<WorkflowItemWorkCycleStatus>()
                .HasOne(pt => pt.WorkCycleStatus)
                .WithMany(t => t.WorkflowItemWorkCycleStatuses)
                .HasForeignKey(pt => pt.WorkCycleStatusId);


            // Same join pattern: one row per organisation and organisation type pair, with both
            // sides navigable.
            builder.Entity<OrganisationOrganisationType>()
                .HasKey(s => new { s.OrganisationId, s.OrganisationTypeId });

            builder.Entity<OrganisationOrganisationType>()
                .HasOne(pt => pt.Organisation)
                .WithMany(p => p.OrganisationOrganisationTypes)
                .HasForeignKey(pt => pt.OrganisationId);

            builder.Entity<OrganisationOrganisationType>()
                .HasOne(pt => pt.OrganisationType)
                .WithMany(t => t.OrganisationOrganisationTypes)
                .HasForeignKey(pt => pt.OrganisationTypeId);

            // Only the composite key is configured for the user-role link; the property is spelled
            // AlvilinRoleId with a lower-case l.
            builder.Entity<AlviLinUserRole>()
                .HasKey(s => new { s.AlviLinUserId, s.AlvilinRoleId });

            // At most one membership row per user and group.
            builder.Entity<AlviLinUserGroup>()
                .HasKey(s => new { s.AlviLinUserId, s.AlviLinGroupId });

            builder.Entity<AlviLinUserGroup>()
                .HasOne(pt => pt.AlviLinUser)
                .WithMany(p => p.AlviLinUserGroups)
                .HasForeignKey(pt => pt.AlviLinUserId);

            builder.Entity<AlviLinUserGroup>()
                .HasOne(pt => pt.AlviLinGroup)
                .WithMany(t => t.AlviLinUserGroups)
                .HasForeignKey(pt => pt.AlviLinGroupId);

            // The key is the (from, to) status pair, so at most one transition can exist between
            // two given statuses.
            builder.Entity<WorkCycleTransition>()
                .HasKey(s => new { s.WorkCycleStatusId, s.WorkCycleStatusToId });

            // Keeps ActionsMenuValidation out of the model even when it is reachable through a
            // navigation property.
            builder.Ignore<ActionsMenuValidation>();

            // Identity's own table, key and index configuration is applied after everything above,
            // so where both set the same facet the base setting is the one that applies.
            base.OnModelCreating(builder);
        }

        /// <summary>
        /// The soft-delete pass runs before the base save, so the rewritten entry states are what
        /// gets written. Only this overload and the token-taking SaveChangesAsync run it; the
        /// overloads that take acceptAllChangesOnSuccess go straight to the base.
        /// </summary>
        public override int SaveChanges()
        {
            DoSaveWithSoftDelete();
            return base.SaveChanges();
        }

        /// <summary>
        /// Same order as SaveChanges: states are rewritten synchronously, then the base save runs
        /// with the caller's token.
        /// </summary>
        public override async Task<int> SaveChangesAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            DoSaveWithSoftDelete();
            return await base.SaveChangesAsync(cancellationToken);
        }

        /// <summary>
        /// True only when the workflow has no workstreams and no jobs; it reads the in-memory
        /// collections, so the result depends on what has been loaded into them.
        /// </summary>
        private bool IsDraft(Workflow workflow)
        {
            return !workflow.Workstreams.Any()
                   && !workflow.Jobs.Any();
        }

        /// <summary>
        /// Each soft-deletable type must have IsDeleted and ModifiedTime properties, because they
        /// are set by name. Entries in the Modified or Unchanged state are left alone, so restoring
        /// an entity by setting IsDeleted to false is a normal update.
        /// </summary>
        private void DoSaveWithSoftDelete()
        {
            // Entries<ISoftDelete>() runs change detection first, so entities removed with Remove
            // already show the Deleted state here.
            foreach (EntityEntry entry in this.ChangeTracker.Entries<ISoftDelete>())
            {
                switch (entry.State)
                {
                    case EntityState.Added:
                        // Forces new rows to start visible, whatever value the caller left in
                        // IsDeleted.
                        entry.CurrentValues["IsDeleted"] = false;
                        break;
                    // Switching Deleted to Modified turns the SQL DELETE into an UPDATE, so the
                    // row stays in the table and is then hidden by the query filter. For example,
                    // removing a Contact and saving writes IsDeleted = true and a fresh
                    // ModifiedTime instead of deleting the row. Setting the state to Modified
                    // marks every property as modified, so the UPDATE writes all columns.
                    case EntityState.Deleted:
                        // update the modified timestamp
                        entry.State = EntityState.Modified;
                        // Uses UTC for the deletion timestamp.
                        entry.CurrentValues["ModifiedTime"] = DateTime.UtcNow;
                        entry.CurrentValues["IsDeleted"] = true;

                        break;
                }
            }
        }

        /// <summary>
        /// Writes the raw value to the console on every call. Both null or empty input and
        /// unparseable input return DateTime.MinValue, and every path returns a value, so the
        /// nullable result is never null. Parsing uses the current culture, so the same numeric
        /// day/month string can give different dates on devices with different regional settings.
        /// </summary>
        public static DateTime? ConvertStringToDate(string value)
        {
            Console.WriteLine($"ConvertStringToDate Attr = {value}");
            if (String.IsNullOrEmpty(value))
                return DateTime.MinValue;

            DateTime dateValue;
            if (DateTime.TryParse(value, out dateValue) == true)
            {
                return dateValue;
            }
            else
                return DateTime.MinValue;

        }

        /// <summary>
        /// Logs the raw value to the console. Null, empty and unparseable input all return 0, so a
        /// result of 0 cannot tell a real zero from bad input. Parsing follows the current culture;
        /// under a culture with '.' as decimal separator "12.5" gives 12.5, and "abc" gives 0.
        /// </summary>
        public static double ConvertStringToNumber(string value)
        {
            Console.WriteLine($"ConvertStringToNumber Attr = {value}");
            if (String.IsNullOrEmpty(value))
                return 0;

            double numberValue;
            if (double.TryParse(value, out numberValue) == true)
            {
                return numberValue;
            }
            else
                return 0;

        }


    }
}
