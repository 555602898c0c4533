/*
 * Declares, by name only, the whole relational model of DeviceDataContext: each entity's columns
 * with their CLR types and length limits, its keys, indexes and table, the discriminator strings
 * of its inheritance hierarchy, the value types it owns, its seed rows and its relationships with
 * their delete rules. EF Core's migrations tooling calls BuildModel to get the schema that the
 * existing migrations add up to. It compares that schema with the model the context builds now,
 * and every difference goes into the next migration. BuildModel works in two passes: properties,
 * keys, indexes and tables for every type first, then relationships and owned types, so each type
 * a relationship names is already declared.
 */
using System;
using AlviLin.DataDomain.Common.Models;
using AlviLin.DataDomain.Common.Models.Abstract;
using AlviLin.DataDomain.Common.Models.Auditing;
using AlviLin.DataDomain.Common.Models.Geocode;
using AlviLin.DataDomain.Common.Models.Identity;
using AlviLin.DataDomain.Common.Models.JobModels;
using AlviLin.DataDomain.Common.Models.MediaTypes;
using AlviLin.DataDomain.Common.Models.RuleActions;
using AlviLin.DataDomain.Common.Models.Spatial;
using AlviLin.DataDomain.Common.Models.ValidationRules;
using AlviLin.DataDomain.DeviceDb;
using AlviLin.DataDomain.DeviceDb.Migrations;
using AlviLin.DataDomain.DeviceDb.Models;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace AlviLin.DataDomain.DeviceDb.Migrations
{
    [DbContext(typeof(DeviceDataContext))]
    partial class DeviceDataContextModelSnapshot : ModelSnapshot
    {
        /// <summary>
        /// Entity types appear as full type-name strings and properties as a name plus a CLR type,
        /// so this method holds a picture of the schema that stays fixed when the model classes
        /// change. Renaming a class or property in code leaves these strings alone, and the rename
        /// shows up as a difference against them when the next migration is worked out. Any edit
        /// here must therefore match the schema the migrations actually create.
        /// </summary>
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
            // Stores the EF Core product version as a model-level annotation; it is metadata for
            // the tooling and adds no table, column or constraint.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.1.2-rtm-30932");

#pragma warning disable 612, 618
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Abstract.Contact", b =>
                {
                    // EF Core itself supplies a Guid key marked as produced on add when the entity
                    // is added to the context with its key unset, so new contacts need no round
                    // trip to the database for an id.
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    // Active and IsDeleted are two independent bool columns; nothing in the model
                    // ties them together, so a row can be inactive without being deleted, or the
                    // reverse.
                    b.Property<bool>("Active");

                    b.Property<string>("ContactDescription")
                        .HasMaxLength(1000);

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    // Discriminator is required because every row must carry a type string; a row
                    // whose value matches no HasValue declared in the hierarchy cannot be turned
                    // back into an object.
                    b.Property<string>("Discriminator")
                        .IsRequired();

                    b.Property<string>("Email")
                        .HasMaxLength(100);

                    // FirstName is the only required name column, so a contact needs at least a
                    // first name of up to 50 characters; LastName and MiddleName may be null.
                    b.Property<string>("FirstName")
                        .IsRequired()
                        .HasMaxLength(50);

                    // FullName allows 150 characters, the same as the three 50-character name
                    // parts together (50 + 50 + 50 = 150); nothing in the model computes it from
                    // them.
                    b.Property<string>("FullName")
                        .HasMaxLength(150);

                    b.Property<bool>("IsDeleted");

                    b.Property<string>("LastName")
                        .HasMaxLength(50);

                    b.Property<string>("MiddleName")
                        .HasMaxLength(50);

                    b.Property<string>("MobileNumber")
                        .HasMaxLength(150);

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    b.Property<string>("PhoneNumber")
                        .HasMaxLength(150);

                    // Type is optional free text of up to 50 characters and is separate from
                    // Discriminator, which alone decides the CLR type a row becomes.
                    b.Property<string>("Type")
                        .HasMaxLength(50);

                    b.HasKey("Id");

                    b.ToTable("Contact");

                    // Plain Contact rows are written with the discriminator string Contact; each
                    // derived type sets its own string further down.
                    b.HasDiscriminator<string>("Discriminator").HasValue("Contact");
                });

            // InputValidationRule is the root of the validation-rule hierarchy. The ten concrete
            // rule types declared further down add their own settings, and all of them share the
            // audit columns, the required Type and ValidationMessage, and the optional link to a
            // WorkflowTaskItem.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Abstract.InputValidationRule", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<string>("Discriminator")
                        .IsRequired();

                    b.Property<bool>("IsDeleted");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    b.Property<string>("Type")
                        .IsRequired()
                        .HasMaxLength(50);

                    // ValidationMessage is required and capped at 500 characters, so every stored
                    // rule carries its own text; saving a rule with a null message is rejected by
                    // the column's NOT NULL rule.
                    b.Property<string>("ValidationMessage")
                        .IsRequired()
                        .HasMaxLength(500);

                    b.Property<int>("ValidationMode")
                        .HasMaxLength(50);

                    // Nullable, so a rule may exist without a task item; the second pass turns
                    // this into a foreign key to WorkflowTaskItem, with the ValidateRules
                    // collection on the other side.
                    b.Property<long?>("WorkflowTaskItemId");

                    b.HasKey("Id");

                    // The index on WorkflowTaskItemId speeds up fetching all rules of one task
                    // item, which is how the ValidateRules collection is loaded.
                    b.HasIndex("WorkflowTaskItemId");

                    b.ToTable("InputValidationRules");

                    b.HasDiscriminator<string>("Discriminator").HasValue("InputValidationRule");
                });

            // Location is the root of the address hierarchy shared by AssetLocation, JobLocation
            // and OrganisationLocation. It also owns a GPS point whose columns live in this same
            // table, as the second pass declares.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Abstract.Location", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Apartment")
                        .HasMaxLength(50);

                    b.Property<string>("City")
                        .HasMaxLength(50);

                    b.Property<string>("Country")
                        .HasMaxLength(50);

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<string>("Discriminator")
                        .IsRequired();

                    b.Property<bool>("IsDeleted");

                    b.Property<string>("LocationDescription")
                        .HasMaxLength(1000);

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    // PostCode is limited to 10 characters here, while LocationRegister and
                    // LocationVersion allow 25, so any value moved from a register row into a
                    // location must fit the smaller limit.
                    b.Property<string>("PostCode")
                        .HasMaxLength(10);

                    b.Property<string>("State")
                        .HasMaxLength(50);

                    b.Property<string>("StreetName")
                        .HasMaxLength(50);

                    // StreetNo allows 15 characters and StreetName 50; both are free text, so
                    // numbers with letters or ranges are stored exactly as given.
                    b.Property<string>("StreetNo")
                        .HasMaxLength(15);

                    b.Property<string>("Suburb")
                        .HasMaxLength(50);

                    // Type is optional free text of up to 50 characters and plays no part in
                    // choosing the stored subtype; Discriminator does that.
                    b.Property<string>("Type")
                        .HasMaxLength(50);

                    b.HasKey("Id");

                    b.ToTable("Location");

                    b.HasDiscriminator<string>("Discriminator").HasValue("Location");
                });

            // Media is the root of the attachment hierarchy; File, Image and Video add no columns
            // of their own, so they differ from one another only in the Discriminator string.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Abstract.Media", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<string>("Discriminator")
                        .IsRequired();

                    b.Property<bool>("IsDeleted");

                    // Three nullable parent keys let an attachment hang off a Job, a JobItem or a
                    // JobTaskNote; the model does not require exactly one of them to be set, so a
                    // row may carry several or none.
                    b.Property<Guid?>("JobId");

                    b.Property<Guid?>("JobItemId");

                    b.Property<Guid?>("JobTaskNoteId");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    // Name and Type are both required, so an attachment row cannot be saved
                    // without a name of up to 100 characters and a type of up to 50.
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(100);

                    b.Property<string>("Type")
                        .IsRequired()
                        .HasMaxLength(50);

                    // Url is optional and holds up to 1000 characters.
                    b.Property<string>("Url")
                        .HasMaxLength(1000);

                    b.HasKey("Id");

                    // Each of the three parent keys gets its own index, so loading the Attachments
                    // collection of a job, a job item or a note reads only the matching rows.
                    b.HasIndex("JobId");

                    b.HasIndex("JobItemId");

                    b.HasIndex("JobTaskNoteId");

                    // The table is named Attachments rather than after the class, so raw SQL
                    // against this hierarchy must use that name.
                    b.ToTable("Attachments");

                    b.HasDiscriminator<string>("Discriminator").HasValue("Media");
                });

            // WorkflowItem is the root of the workflow-step hierarchy: WorkflowBulkTask,
            // WorkflowCustomTask, WorkflowTask and WorkflowTaskSet derive from it, and every one
            // of them belongs to one Workflow through the required WorkflowId.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Abstract.WorkflowItem", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    // AssetTypeFilterId is optional; when set it points at an AssetType through a
                    // relationship that has no collection on the AssetType side.
                    b.Property<long?>("AssetTypeFilterId");

                    b.Property<bool>("CanAppend");

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<string>("Description")
                        .HasMaxLength(1000);

                    b.Property<string>("Discriminator")
                        .IsRequired();

                    // IsDefault, IsDeleted, IsRepeated and CanAppend are independent bool flags
                    // with no constraint linking them.
                    b.Property<bool>("IsDefault");

                    b.Property<bool>("IsDeleted");

                    b.Property<bool>("IsRepeated");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    b.Property<string>("Name")
                        .HasMaxLength(100);

                    // Sequence is a plain int with no unique index, so two items in the same
                    // workflow may hold the same value, and any ordering by it has to settle ties
                    // on its own.
                    b.Property<int>("Sequence");

                    // TaskKey is optional text of up to 50 characters with no uniqueness rule in
                    // this model.
                    b.Property<string>("TaskKey")
                        .HasMaxLength(50);

                    // WorkflowId is non-nullable, which makes the relationship to Workflow
                    // required; the second pass declares that relationship with cascade delete.
                    b.Property<long>("WorkflowId");

                    b.HasKey("Id");

                    b.HasIndex("AssetTypeFilterId");

                    b.HasIndex("WorkflowId");

                    b.ToTable("WorkflowItem");

                    b.HasDiscriminator<string>("Discriminator").HasValue("WorkflowItem");
                });

            // WorkflowTaskRuleAction is the root of the rule-action hierarchy. Eight concrete
            // actions derive from it, and each action belongs to exactly one WorkflowTaskRule
            // through the required, cascading WorkflowTaskRuleId.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Abstract.WorkflowTaskRuleAction", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<string>("Discriminator")
                        .IsRequired();

                    b.Property<bool>("IsDeleted");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    // Type is required here, unlike the optional Type on Contact and Location, so
                    // every action row must carry a type string of up to 50 characters beside its
                    // Discriminator.
                    b.Property<string>("Type")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<long>("WorkflowTaskRuleId");

                    b.HasKey("Id");

                    b.HasIndex("WorkflowTaskRuleId");

                    b.ToTable("WorkflowTaskRuleActions");

                    b.HasDiscriminator<string>("Discriminator").HasValue("WorkflowTaskRuleAction");
                });

            // Asset uses a Guid key and three optional links: to its AssetType, to the Job that
            // lists it in JobAssets, and to a parent asset. A top-level asset leaves ParentAssetId
            // null, and a sub-asset stores its parent's Id there, which the parent then sees in
            // SubAssets.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Asset", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    // AssetTypeId is a nullable long because AssetType keys are longs, while the
                    // asset itself is keyed by Guid.
                    b.Property<long?>("AssetTypeId");

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<bool>("IsDeleted");

                    b.Property<Guid?>("JobId");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    b.Property<Guid?>("ParentAssetId");

                    b.HasKey("Id");

                    b.HasIndex("AssetTypeId");

                    b.HasIndex("JobId");

                    // Indexes on all three foreign-key columns let lookups by type, by job and by
                    // parent asset skip a full table scan.
                    b.HasIndex("ParentAssetId");

                    b.ToTable("Assets");
                });

            // AssetAttribute is a name, type and value triple (50, 32 and 1000 characters)
            // attached to an asset. AssetTypeAttribute, GlobalAttribute, PrePopulationAttribute
            // and WorkstreamAttribute use the same three limits, so a value copied between them
            // always fits.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.AssetAttribute", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    // AssetId is nullable, so an attribute row can exist with no asset; the
                    // relationship declares no cascade, so attributes are not deleted with their
                    // asset.
                    b.Property<Guid?>("AssetId");

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<bool>("IsDeleted");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    b.Property<string>("Name")
                        .HasMaxLength(50);

                    b.Property<string>("Type")
                        .HasMaxLength(32);

                    b.Property<string>("Value")
                        .HasMaxLength(1000);

                    b.HasKey("Id");

                    b.HasIndex("AssetId");

                    b.ToTable("AssetAttributes");
                });

            // AssetType forms a tree through the nullable ParentAssetTypeId: a root type leaves it
            // null, and each child stores its parent's Id, which the parent sees as
            // ChildAssetTypes.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.AssetType", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<string>("Description")
                        .HasMaxLength(1000);

                    b.Property<bool>("IsDeleted");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    // Name is required for asset types, while the attribute names elsewhere in
                    // this model are optional.
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<long?>("ParentAssetTypeId");

                    b.HasKey("Id");

                    b.HasIndex("ParentAssetTypeId");

                    b.ToTable("AssetTypes");
                });

            // AssetTypeAttribute attaches name, type and value triples to an asset type rather
            // than to a single asset, through the nullable AssetTypeId.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.AssetTypeAttribute", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<long?>("AssetTypeId");

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<bool>("IsDeleted");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    b.Property<string>("Name")
                        .HasMaxLength(50);

                    b.Property<string>("Type")
                        .HasMaxLength(32);

                    b.Property<string>("Value")
                        .HasMaxLength(1000);

                    b.HasKey("Id");

                    b.HasIndex("AssetTypeId");

                    b.ToTable("AssetTypeAttributes");
                });

            // AttachmentTypeTemplate has audit columns but no IsDeleted flag, and its table is
            // named GlobalAttachmentTypeTemplates. Groups point back at it through
            // AlviLinGroup.AttachmentTypeTemplateId, which the second pass exposes as
            // SecurityOptions.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.AttachmentTypeTemplate", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<string>("Type")
                        .HasMaxLength(50);

                    // WorkflowTaskId is nullable and links a template to a WorkflowTask, one of
                    // the WorkflowItem subtypes, which lists it under Attachments.
                    b.Property<long?>("WorkflowTaskId");

                    b.HasKey("Id");

                    b.HasIndex("WorkflowTaskId");

                    b.ToTable("GlobalAttachmentTypeTemplates");
                });

            // JobHistoryEvent carries a single Timestamp instead of the audit columns most other
            // entities have. Each event must name a job, and events are removed with their job by
            // the cascade declared in the second pass.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Auditing.JobHistoryEvent", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    // Data and VersionInfo are unbounded strings, so the column sets no length
                    // limit on the text stored in them.
                    b.Property<string>("Data");

                    // EventSource, EventType and the nullable JobTaskState are stored as ints; the
                    // model records no mapping from number to meaning.
                    b.Property<int>("EventSource");

                    b.Property<int>("EventType");

                    // JobId is a non-nullable Guid, so every event belongs to a job, and the
                    // relationship built on it cascades.
                    b.Property<Guid>("JobId");

                    // JobItemId is a plain nullable column with no relationship declared, so the
                    // database does not check that it names an existing job item.
                    b.Property<Guid?>("JobItemId");

                    b.Property<int?>("JobTaskState");

                    b.Property<Guid?>("OfflineId");

                    b.Property<DateTime>("Timestamp");

                    // UserId is a Guid while AlviLinUser keys are strings, and no relationship is
                    // declared on it, so it is stored as a bare value the database does not check.
                    b.Property<Guid>("UserId");

                    b.Property<string>("VersionInfo");

                    // The only index is on JobId, which serves reading one job's history.
                    b.HasKey("Id");

                    b.HasIndex("JobId");

                    b.ToTable("JobHistory");
                });

            // ControlType is a lookup table of named control kinds, filled by the seed rows below;
            // WorkflowTaskItem and JobTaskItem refer to it through DisplayedControlTypeId.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.ControlType", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<bool>("IsDeleted");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.HasKey("Id");

                    b.ToTable("ControlTypes");

                    // Seed rows carry explicit Ids from 1 to 18 because migrations match seeded
                    // rows by key. Changing a Name here makes the next migration update that row,
                    // while changing or removing an Id turns into a delete and an insert that
                    // clashes with any DisplayedControlTypeId still holding the old number.
                    // CreatedTime and ModifiedTime are left at the default DateTime value, and
                    // CreatedBy and ModifiedBy are not given, so they are null.
                    b.HasData(
                        new { Id = 1L, CreatedTime = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), IsDeleted = false, ModifiedTime = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), Name = "Label" },
                        new { Id = 2L, CreatedTime = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), IsDeleted = false, ModifiedTime = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), Name = "TextBox" },
                        new { Id = 3L, CreatedTime = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), IsDeleted = false, ModifiedTime = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), Name = "Memo" },
                        new { Id = 4L, CreatedTime = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), IsDeleted = false, ModifiedTime = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), Name = "ComboBox" },
                        new { Id = 5L, CreatedTime = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), IsDeleted = false, ModifiedTime = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), Name = "CheckBox" },
                        new { Id = 6L, CreatedTime = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), IsDeleted = false, ModifiedTime = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), Name = "DropDownList" },
                        new { Id = 7L, CreatedTime = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), IsDeleted = false, ModifiedTime = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), Name = "Number" },
                        new { Id = 8L, CreatedTime = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), IsDeleted = false, ModifiedTime = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), Name = "RadioButton" },
                        new { Id = 9L, CreatedTime = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), IsDeleted = false, ModifiedTime = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), Name = "DatePicker" },
                        new { Id = 10L, CreatedTime = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), IsDeleted = false, ModifiedTime = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), Name = "TimePicker 12hr" },
                        new { Id = 11L, CreatedTime = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), IsDeleted = false, ModifiedTime = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), Name = "SignatureBox" },
                        new { Id = 12L, CreatedTime = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), IsDeleted = false, ModifiedTime = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), Name = "JobStatus" },
                        new { Id = 13L, CreatedTime = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), IsDeleted = false, ModifiedTime = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), Name = "JobOutcome" },
                        new { Id = 14L, CreatedTime = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), IsDeleted = false, ModifiedTime = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), Name = "TimePicker 24hr" },
                        new { Id = 15L, CreatedTime = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), IsDeleted = false, ModifiedTime = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), Name = "PhotoCapture" },
                        new { Id = 16L, CreatedTime = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), IsDeleted = false, ModifiedTime = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), Name = "NumericReference" },
                        new { Id = 17L, CreatedTime = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), IsDeleted = false, ModifiedTime = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), Name = "JobAssignee" },
                        new { Id = 18L, CreatedTime = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), IsDeleted = false, ModifiedTime = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), Name = "BarcodeScanner" }
                    );
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.DataRestriction", b =>
                {
                    // DataRestriction uses an int key, unlike most entities here, and
                    // AlviLinGroup.DataRestrictionId is an int to match.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    // ClaimType and ClaimValue are unbounded strings with no index, so any search
                    // by claim reads the whole table.
                    b.Property<string>("ClaimType");

                    b.Property<string>("ClaimValue");

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    // Name is optional and has no length limit, unlike the required, length-capped
                    // names on most other entities.
                    b.Property<string>("Name");

                    b.HasKey("Id");

                    b.ToTable("DataRestriction");
                });

            // DeviceProfile stores AppSettings, Views and Groups as text. AppSettings and Views
            // are required and unbounded, Groups is optional and unbounded, and the model neither
            // parses nor checks their contents.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.DeviceProfile", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("AppSettings")
                        .IsRequired();

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<string>("Description")
                        .HasMaxLength(500);

                    b.Property<string>("Groups");

                    // IsDefault has no unique or filtered index, so the database allows several
                    // profiles to be marked default at once.
                    b.Property<bool>("IsDefault");

                    b.Property<bool>("IsDeleted");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<string>("Views")
                        .IsRequired();

                    b.HasKey("Id");

                    b.ToTable("DeviceProfiles");
                });

            // GeocodeReliabilityMatrix is a flat table of Category, Name and a float Rate, with no
            // audit columns and no relationships.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Geocode.GeocodeReliabilityMatrix", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Category")
                        .HasMaxLength(100);

                    b.Property<string>("Name")
                        .HasMaxLength(100);

                    // Rate is a single-precision float, so it keeps about seven significant
                    // digits.
                    b.Property<float>("Rate");

                    b.HasKey("Id");

                    b.ToTable("GeocodeReliabilityMatrices");
                });

            // GlobalAttribute is a standalone name, type and value triple; no foreign key ties it
            // to any other row.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.GlobalAttribute", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<bool>("IsDeleted");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    b.Property<string>("Name")
                        .HasMaxLength(50);

                    b.Property<string>("Type")
                        .HasMaxLength(32);

                    b.Property<string>("Value")
                        .HasMaxLength(1000);

                    b.HasKey("Id");

                    b.ToTable("GlobalAttributes");
                });

            // AlviLinEntityGroup links a group to some entity by number. AlviLinEntityId and
            // AlviLinEntityType are plain long columns, and only AlviLinGroupId takes part in a
            // relationship, so the database checks the group but not the entity.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Identity.AlviLinEntityGroup", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<long>("AlviLinEntityId");

                    b.Property<long>("AlviLinEntityType");

                    b.Property<long>("AlviLinGroupId");

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    // Flags is a plain long; the model gives its bits no meaning.
                    b.Property<long>("Flags");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    b.HasKey("Id");

                    // The index on AlviLinGroupId serves loading a group's AlviLinEntityGroups and
                    // the cascade that deletes these rows with their group.
                    b.HasIndex("AlviLinGroupId");

                    b.ToTable("AlviLinEntityGroup");
                });

            // AlviLinGroup has two optional links, to an AttachmentTypeTemplate and to a
            // DataRestriction, both set up in the second pass without cascade.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Identity.AlviLinGroup", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    // AttachmentTypeTemplateId is a single nullable column, so a group can appear
                    // in the SecurityOptions of at most one template at a time.
                    b.Property<long?>("AttachmentTypeTemplateId");

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<int?>("DataRestrictionId");

                    b.Property<string>("Description")
                        .HasMaxLength(1000);

                    b.Property<bool>("IsDeleted");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    // Name is required and capped at 50 characters, with no unique index, so two
                    // groups may share a name.
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.HasKey("Id");

                    b.HasIndex("AttachmentTypeTemplateId");

                    b.HasIndex("DataRestrictionId");

                    b.ToTable("AlviLinGroups");

                    // The default group is seeded with Id 1 so other rows can point at it by a
                    // known number. It has no data restriction.
                    b.HasData(
                        new { Id = 1L, CreatedTime = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), Description = "Default Group", IsDeleted = false, ModifiedTime = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), Name = "Default Group" }
                    );
                });

            // AlviLinUser extends the ASP.NET Core Identity user columns with profile, audit and
            // location data and maps to the standard AspNetUsers table. Its key is a string, which
            // is why each foreign key to a user in this model is a string column.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Identity.AlviLinUser", b =>
                {
                    b.Property<string>("Id")
                        .ValueGeneratedOnAdd();

                    // AccessFailedCount, LockoutEnabled and LockoutEnd hold ASP.NET Core
                    // Identity's lockout state: failed sign-ins raise the count, a lockout sets
                    // LockoutEnd, and a null LockoutEnd means the user is not locked out.
                    b.Property<int>("AccessFailedCount");

                    // ConcurrencyStamp is a concurrency token. EF Core adds its original value to
                    // the WHERE clause of every update or delete of a user, so if another writer
                    // changed the stamp in between, no row matches and the save fails with a
                    // concurrency exception.
                    b.Property<string>("ConcurrencyStamp")
                        .IsConcurrencyToken();

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<string>("Description")
                        .HasMaxLength(1000);

                    b.Property<string>("Email")
                        .HasMaxLength(256);

                    b.Property<bool>("EmailConfirmed");

                    b.Property<string>("FirstName")
                        .HasMaxLength(50);

                    b.Property<string>("ImageUrl")
                        .HasMaxLength(500);

                    // IsActive and IsDeleted are separate flags beside Identity's own lockout
                    // columns; the model does not relate them.
                    b.Property<bool>("IsActive");

                    b.Property<bool>("IsDeleted");

                    // LastLocationTimeStamp is nullable and sits beside the owned LastLocation
                    // point, whose columns share this table; the database does not keep the two in
                    // step.
                    b.Property<DateTime?>("LastLocationTimeStamp");

                    b.Property<string>("LastName")
                        .HasMaxLength(50);

                    b.Property<bool>("LockoutEnabled");

                    // LockoutEnd is a DateTimeOffset, so the moment a lockout ends is stored
                    // together with its offset.
                    b.Property<DateTimeOffset?>("LockoutEnd");

                    b.Property<string>("MobileNumber")
                        .HasMaxLength(150);

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    b.Property<string>("NormalizedEmail")
                        .HasMaxLength(256);

                    b.Property<string>("NormalizedUserName")
                        .HasMaxLength(256);

                    // PasswordHash and SecurityStamp are unbounded strings managed by Identity;
                    // PhoneNumber here also has no limit, unlike MobileNumber's 150.
                    b.Property<string>("PasswordHash");

                    b.Property<string>("PhoneNumber");

                    b.Property<bool>("PhoneNumberConfirmed");

                    b.Property<string>("SecurityStamp");

                    b.Property<bool>("TwoFactorEnabled");

                    b.Property<string>("UserName")
                        .HasMaxLength(256);

                    b.HasKey("Id");

                    // Email has its own unique index in addition to Identity's NormalizedEmail
                    // index, so two users cannot store the same Email string.
                    b.HasIndex("Email")
                        .IsUnique();

                    // EmailIndex on NormalizedEmail is not unique, so the uniqueness of e-mail
                    // addresses in this table rests on the Email index above.
                    b.HasIndex("NormalizedEmail")
                        .HasName("EmailIndex");

                    // UserNameIndex makes NormalizedUserName unique, so Identity's lookup by the
                    // upper-cased user name finds at most one row.
                    b.HasIndex("NormalizedUserName")
                        .IsUnique()
                        .HasName("UserNameIndex");

                    b.ToTable("AspNetUsers");
                });

            // AlviLinUserGroup is the join row between users and groups, with no surrogate key and
            // no audit columns.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Identity.AlviLinUserGroup", b =>
                {
                    b.Property<string>("AlviLinUserId");

                    b.Property<long>("AlviLinGroupId");

                    // The composite key of user and group lets a user join a given group only
                    // once; adding the same pair twice fails on the key.
                    b.HasKey("AlviLinUserId", "AlviLinGroupId");

                    // AlviLinGroupId gets its own index because the composite key, led by
                    // AlviLinUserId, serves lookups that start from the user but not those that
                    // start from the group.
                    b.HasIndex("AlviLinGroupId");

                    b.ToTable("AlviLinUserGroups");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Identity.AlviLinUserRole", b =>
                {
                    b.Property<string>("AlviLinUserId");

                    b.Property<string>("AlvilinRoleId");

                    // A user can hold a given role only once through this link. The column
                    // spelling AlvilinRoleId must match the relationship below.
                    b.HasKey("AlviLinUserId", "AlvilinRoleId");

                    // AlvilinRoleId is indexed for the same reason: the composite key, led by
                    // AlviLinUserId, does not help when searching by role.
                    b.HasIndex("AlvilinRoleId");

                    b.ToTable("AlviLinUserRoles");
                });

            // Job is keyed by Guid and links optionally to an assigned user, an outcome author, a
            // current WorkCycleStatus, a Workflow and a Workstream. Its items, attributes,
            // contacts, locations, assets, attachments and history events are linked from the
            // dependent sides in the second pass.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.JobModels.Job", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("AssignedUserId");

                    b.Property<string>("CreateVersion")
                        .HasMaxLength(8);

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    // CurrentStatusId and CurrentStatusModifiedTime are separate columns; the
                    // database does not set the time when the status changes.
                    b.Property<long?>("CurrentStatusId");

                    b.Property<DateTime?>("CurrentStatusModifiedTime");

                    b.Property<string>("Description")
                        .HasMaxLength(1000);

                    b.Property<bool>("IsDeleted");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    // Number is a plain long with no index and no value generation in this model,
                    // so the database neither assigns it nor keeps it unique.
                    b.Property<long>("Number");

                    // Outcome, OutcomeById and OutcomeTime are three independent nullable columns,
                    // and any one may be set without the others.
                    b.Property<string>("Outcome")
                        .HasMaxLength(150);

                    b.Property<string>("OutcomeById");

                    b.Property<DateTime?>("OutcomeTime");

                    // PlannedFrom, PlannedTo, ScheduleFrom and ScheduleTo are all nullable
                    // DateTimes with no check between them, so the database accepts any
                    // combination, including one side of a pair left null.
                    b.Property<DateTime?>("PlannedFrom");

                    b.Property<DateTime?>("PlannedTo");

                    b.Property<bool>("RequiredLongTerm");

                    b.Property<DateTime?>("ScheduleFrom");

                    b.Property<DateTime?>("ScheduleTo");

                    b.Property<long?>("WorkflowId");

                    b.Property<long?>("WorkstreamId");

                    b.HasKey("Id");

                    // Each of the five optional foreign keys has an index, so finding jobs by
                    // assignee, status, outcome author, workflow or workstream uses an index.
                    b.HasIndex("AssignedUserId");

                    b.HasIndex("CurrentStatusId");

                    b.HasIndex("OutcomeById");

                    b.HasIndex("WorkflowId");

                    b.HasIndex("WorkstreamId");

                    b.ToTable("Jobs");
                });

            // JobAttribute is the one attribute table whose Name, Type and Value have no length
            // limits, so values copied from the 50, 32 and 1000-character attribute tables always
            // fit here, while values going the other way may not.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.JobModels.JobAttribute", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<bool>("IsDeleted");

                    b.Property<bool>("IsDisplayedInGrid");

                    b.Property<Guid?>("JobId");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    b.Property<string>("Name");

                    b.Property<string>("Type");

                    b.Property<string>("Value");

                    b.HasKey("Id");

                    b.HasIndex("JobId");

                    b.ToTable("JobAttributes");
                });

            // JobItem is the root of the job-step hierarchy and mirrors WorkflowItem: JobBulkTask,
            // JobCustomTask, JobTask and JobTaskSet derive from it. Each item may refer to a
            // WorkflowItem, an Asset and its Job, and it owns a GPS point stored in this table.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.JobModels.JobItem", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid?>("AssetId");

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<string>("Discriminator")
                        .IsRequired();

                    b.Property<bool>("IsAdHoc");

                    b.Property<bool>("IsDeleted");

                    b.Property<Guid?>("JobId");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    b.Property<string>("Name")
                        .HasMaxLength(500);

                    b.Property<bool>("RequiredLongTerm");

                    // Sequence and TaskKey repeat the WorkflowItem columns of the same names and
                    // limits (an int and 50 characters), so values copy across one to one.
                    b.Property<int>("Sequence");

                    b.Property<string>("TaskKey")
                        .HasMaxLength(50);

                    // The foreign-key column is named WorkflowItem_Id with an underscore, and the
                    // relationship in the second pass names it by that exact string, so the
                    // property and the HasForeignKey string must change together.
                    b.Property<long?>("WorkflowItem_Id");

                    b.HasKey("Id");

                    b.HasIndex("AssetId");

                    b.HasIndex("JobId");

                    b.HasIndex("WorkflowItem_Id");

                    b.ToTable("JobItems");

                    b.HasDiscriminator<string>("Discriminator").HasValue("JobItem");
                });

            // JobTaskItem repeats most WorkflowTaskItem columns and adds Value,
            // CompletionRequired, IsHidden, RequiredLongTerm and links to its JobItem and to a
            // WorkflowTaskItem. Name and TaskItemKey are optional here, although both are required
            // on WorkflowTaskItem.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.JobModels.JobTaskItem", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<bool>("CompletionRequired");

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<long?>("DisplayedControlTypeId");

                    b.Property<bool>("IsDeleted");

                    // IsHidden has a database default of false. Because false is also the CLR
                    // default for bool, EF Core leaves the column out of the INSERT when the
                    // property is false and lets the default fill it, and sends the value only
                    // when it is true; both paths store the same result.
                    b.Property<bool>("IsHidden")
                        .ValueGeneratedOnAdd()
                        .HasDefaultValue(false);

                    b.Property<Guid?>("JobItemId");

                    b.Property<string>("Label")
                        .HasMaxLength(50);

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    b.Property<string>("Name")
                        .HasMaxLength(50);

                    b.Property<string>("ParentVVLOptionFilter")
                        .HasMaxLength(50);

                    b.Property<long?>("ReportTemplateId");

                    b.Property<bool>("RequiredLongTerm");

                    b.Property<int>("Sequence");

                    b.Property<string>("Suffix")
                        .HasMaxLength(50);

                    b.Property<string>("TaskItemKey")
                        .HasMaxLength(50);

                    b.Property<long?>("ValidValueListId");

                    // Value is unbounded, unlike DefaultValue on WorkflowTaskItem, which is capped
                    // at 256 characters; a default always fits here, though a stored value may be
                    // too long to go back there.
                    b.Property<string>("Value");

                    // WorkflowTaskItemId is optional, and its relationship has no collection on
                    // the WorkflowTaskItem side, so a task item cannot list the job task items
                    // that refer to it through a navigation.
                    b.Property<long?>("WorkflowTaskItemId");

                    b.HasKey("Id");

                    b.HasIndex("DisplayedControlTypeId");

                    // JobItemId is indexed because JobItem.TaskItems is loaded by it.
                    b.HasIndex("JobItemId");

                    b.HasIndex("ReportTemplateId");

                    b.HasIndex("ValidValueListId");

                    b.HasIndex("WorkflowTaskItemId");

                    b.ToTable("JobTaskItems");
                });

            // JobTaskNote stores note text of up to 1000 characters under a job item; its
            // attachments are Media rows whose JobTaskNoteId points here.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.JobModels.JobTaskNote", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<bool>("IsDeleted");

                    b.Property<Guid?>("JobItemId");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    b.Property<bool>("RequiredLongTerm");

                    b.Property<string>("Text")
                        .HasMaxLength(1000);

                    b.HasKey("Id");

                    b.HasIndex("JobItemId");

                    b.ToTable("JobTaskNotes");
                });

            // LocationReference attaches typed references (ReferenceType and ReferenceValue, 100
            // characters each) to a LocationRegister row. Its required LocationRegisterId makes
            // the relationship cascade, so references go when their register row is deleted.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.LocationReference", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<long>("LocationRegisterId");

                    b.Property<string>("ReferenceType")
                        .HasMaxLength(100);

                    b.Property<string>("ReferenceValue")
                        .HasMaxLength(100);

                    b.HasKey("Id");

                    b.HasIndex("LocationRegisterId");

                    b.ToTable("LocationReferences");
                });

            // LocationRegister holds a structured address with wider limits than Location (100
            // characters for most parts, 25 for PostCode), float Confidence and Precision, and an
            // owned GPSCoordinate stored in this table. LocationVersion and LocationReference rows
            // hang off it and are deleted with it.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.LocationRegister", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Apartment")
                        .HasMaxLength(100);

                    b.Property<string>("BuildingName")
                        .HasMaxLength(100);

                    // Confidence and Precision are nullable single-precision floats; the model
                    // sets no range for them.
                    b.Property<float?>("Confidence");

                    b.Property<string>("Country")
                        .HasMaxLength(100);

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<string>("FlatOrUnit")
                        .HasMaxLength(100);

                    b.Property<string>("LocationDescription")
                        .HasMaxLength(500);

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    b.Property<string>("PostCode")
                        .HasMaxLength(25);

                    b.Property<float?>("Precision");

                    b.Property<string>("StateTerritory")
                        .HasMaxLength(100);

                    b.Property<string>("StreetName")
                        .HasMaxLength(100);

                    b.Property<string>("StreetNumber")
                        .HasMaxLength(50);

                    b.Property<string>("StreetType")
                        .HasMaxLength(50);

                    b.Property<string>("Suburb")
                        .HasMaxLength(100);

                    b.Property<string>("TownCity")
                        .HasMaxLength(100);

                    b.Property<string>("Zone")
                        .HasMaxLength(10);

                    b.HasKey("Id");

                    b.ToTable("LocationRegisters");
                });

            // LocationVersion repeats every address column of LocationRegister with the same
            // limits and adds source details: LocationSource, LocationSourceTag, Method,
            // Operation, IsPartialMatch and the service-provider fields. A version row can
            // therefore hold a full copy of a register address.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.LocationVersion", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Apartment")
                        .HasMaxLength(100);

                    b.Property<string>("BuildingName")
                        .HasMaxLength(100);

                    b.Property<float?>("Confidence");

                    b.Property<string>("Country")
                        .HasMaxLength(100);

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<string>("FlatOrUnit")
                        .HasMaxLength(100);

                    // IsPartialMatch is a nullable bool, so it can be true, false or unset.
                    b.Property<bool?>("IsPartialMatch");

                    b.Property<string>("LocationDescription")
                        .HasMaxLength(500);

                    // LocationRegisterId is required, so each version belongs to one register row
                    // and is removed with it by the cascade in the second pass.
                    b.Property<long>("LocationRegisterId");

                    // LocationSource is a required int with no meaning recorded in this model;
                    // LocationSourceTag adds up to 100 characters of free text.
                    b.Property<int>("LocationSource");

                    b.Property<string>("LocationSourceTag")
                        .HasMaxLength(100);

                    // LocationType, ServiceAddressType and ServiceProviderPlaceId are unbounded
                    // strings, unlike the capped address parts around them.
                    b.Property<string>("LocationType");

                    b.Property<string>("Method")
                        .HasMaxLength(50);

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    b.Property<string>("Operation")
                        .HasMaxLength(50);

                    b.Property<string>("PostCode")
                        .HasMaxLength(25);

                    b.Property<float?>("Precision");

                    b.Property<string>("ServiceAddressType");

                    b.Property<string>("ServiceProviderPlaceId");

                    b.Property<string>("StateTerritory")
                        .HasMaxLength(100);

                    b.Property<string>("StreetName")
                        .HasMaxLength(100);

                    b.Property<string>("StreetNumber")
                        .HasMaxLength(50);

                    b.Property<string>("StreetType")
                        .HasMaxLength(50);

                    b.Property<string>("Suburb")
                        .HasMaxLength(100);

                    b.Property<string>("TownCity")
                        .HasMaxLength(100);

                    b.Property<string>("Zone")
                        .HasMaxLength(10);

                    b.HasKey("Id");

                    b.HasIndex("LocationRegisterId");

                    b.ToTable("LocationVersions");
                });

            // Organisation has a required 50-character name, image URLs of up to 500 characters,
            // and IsActive and IsDeleted flags; its contacts, locations and organisation types are
            // linked from the dependent tables.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Organisation", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<string>("Description")
                        .HasMaxLength(1000);

                    b.Property<bool>("IsActive");

                    b.Property<bool>("IsDeleted");

                    b.Property<string>("LandscapeImageUrl")
                        .HasMaxLength(500);

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<string>("PortraitImageUrl")
                        .HasMaxLength(500);

                    b.HasKey("Id");

                    b.ToTable("Organisations");
                });

            // OrganisationOrganisationType joins organisations and organisation types with a
            // composite key of the two ids and no other columns, so an organisation holds a given
            // type once; both sides cascade in the second pass.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.OrganisationOrganisationType", b =>
                {
                    b.Property<long>("OrganisationId");

                    b.Property<long>("OrganisationTypeId");

                    b.HasKey("OrganisationId", "OrganisationTypeId");

                    // OrganisationTypeId is indexed separately because the composite key only
                    // serves lookups that begin with OrganisationId.
                    b.HasIndex("OrganisationTypeId");

                    b.ToTable("OrganisationOrganisationTypes");
                });

            // OrganisationType has an Active flag but no IsDeleted column, unlike Organisation.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.OrganisationType", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<bool>("Active");

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.HasKey("Id");

                    b.ToTable("OrganisationTypes");
                });

            // PrePopulationAttribute is a standalone name, type and value triple that
            // PopulateWorkflowTaskRuleAction and ToggleVisibilityWorkflowTaskRuleAction point at
            // as a source or target attribute.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.PrePopulationAttribute", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<bool>("IsDeleted");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    b.Property<string>("Name")
                        .HasMaxLength(50);

                    b.Property<string>("Type")
                        .HasMaxLength(32);

                    b.Property<string>("Value")
                        .HasMaxLength(1000);

                    b.HasKey("Id");

                    b.ToTable("PrePopulationAttributes");
                });

            // ReportTemplate has no audit columns, and Parameters is unbounded text the model does
            // not interpret; task items point at templates through ReportTemplateId, with no
            // collection on this side.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.ReportTemplate", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Description")
                        .HasMaxLength(1000);

                    b.Property<string>("Name")
                        .HasMaxLength(100);

                    b.Property<string>("Parameters");

                    b.HasKey("Id");

                    b.ToTable("ReportTemplate");
                });

            // Schedule is a standalone table: StartDate and EndDate are required, IsAllDay is a
            // flag, RecurrenceRule is unbounded, and RecurrenceId and RecurrenceException are
            // capped at 50 and 256 characters. No relationship in this model links it to any other
            // entity.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Schedule", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<string>("Description")
                        .HasMaxLength(250);

                    b.Property<DateTime>("EndDate");

                    b.Property<bool>("IsAllDay");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    b.Property<string>("RecurrenceException")
                        .HasMaxLength(256);

                    b.Property<string>("RecurrenceId")
                        .HasMaxLength(50);

                    b.Property<string>("RecurrenceRule");

                    b.Property<DateTime>("StartDate");

                    // Title is the one required text column, capped at 50 characters.
                    b.Property<string>("Title")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.HasKey("Id");

                    b.ToTable("Schedules");
                });

            // ServiceProvider has a required name and image URLs but takes part in no relationship
            // in this model.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.ServiceProvider", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<bool>("IsDeleted");

                    b.Property<string>("LandscapeImageUrl")
                        .HasMaxLength(500);

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<string>("PortraitImageUrl")
                        .HasMaxLength(500);

                    b.HasKey("Id");

                    b.ToTable("ServiceProviders");
                });

            // UserActivityLog has no foreign keys: JobId, JobTaskId, UserId and AssignedUserId are
            // stored as bare values the database does not check, so a log row is unaffected by
            // deleting the job or user it names. Its GPS point is owned and shares this table.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.UserActivityLog", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("ActivityType");

                    b.Property<string>("AssignedUserId")
                        .HasMaxLength(50);

                    b.Property<Guid?>("JobId");

                    b.Property<Guid?>("JobTaskId");

                    // ActivityType and Platform are required ints with no meaning recorded in this
                    // model.
                    b.Property<int>("Platform");

                    // ProcessDateTime is nullable while TimeStamp is required, so a row can have a
                    // TimeStamp and no ProcessDateTime.
                    b.Property<DateTime?>("ProcessDateTime");

                    b.Property<DateTime>("TimeStamp");

                    b.Property<string>("UserId")
                        .HasMaxLength(50);

                    b.Property<string>("VersionInfo")
                        .HasMaxLength(50);

                    b.HasKey("Id");

                    b.ToTable("UserActivityLogs");
                });

            // ValidValueList is a named list whose entries live in ValidValueListItems. Lists can
            // nest through ParentValidValueListId, and each list owns a Version of Major and Minor
            // numbers stored in this table.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.ValidValueList", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<string>("Description")
                        .HasMaxLength(1000);

                    b.Property<bool>("IsDeleted");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(100);

                    b.Property<long?>("ParentValidValueListId");

                    b.HasKey("Id");

                    b.HasIndex("ParentValidValueListId");

                    b.ToTable("ValidValueLists");
                });

            // ValidValueListItem belongs optionally to a list and optionally to a parent item, so
            // items can form a tree; the model does not require a parent item to sit in the same
            // list. ItemValue is required and capped at 256 characters.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.ValidValueListItem", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<bool>("IsDeleted");

                    // ItemOrder is a plain int with no unique index, so two items in one list may
                    // share a position.
                    b.Property<int>("ItemOrder");

                    b.Property<string>("ItemValue")
                        .IsRequired()
                        .HasMaxLength(256);

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    b.Property<long?>("ParentValidValueListItemId");

                    b.Property<long?>("ValidValueListId");

                    b.HasKey("Id");

                    b.HasIndex("ParentValidValueListItemId");

                    b.HasIndex("ValidValueListId");

                    b.ToTable("ValidValueListItems");
                });

            // WorkCycle groups WorkCycleStatuses and owns a Version stored in this table;
            // Workflows point at it through WorkcycleId.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.WorkCycle", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<string>("Description")
                        .HasMaxLength(1000);

                    b.Property<bool>("IsDeleted");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.HasKey("Id");

                    b.ToTable("WorkCycles");
                });

            // WorkCycleStatus belongs optionally to a WorkCycle and has a required name, a
            // MarkerColor of up to 20 characters, a Sequence and an IsCompletedStatus flag.
            // WorkCycleTransition rows keyed by its Id hold the moves out of it.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.WorkCycleStatus", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<string>("Description")
                        .HasMaxLength(1000);

                    b.Property<bool>("IsCompletedStatus");

                    b.Property<bool>("IsDeleted");

                    b.Property<string>("MarkerColor")
                        .HasMaxLength(20);

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50);

                    // Sequence has no uniqueness rule, so two statuses in a cycle can share a
                    // value.
                    b.Property<int>("Sequence");

                    b.Property<long?>("WorkCycleId");

                    b.HasKey("Id");

                    b.HasIndex("WorkCycleId");

                    b.ToTable("WorkCycleStatuses");
                });

            // WorkCycleTransition records a move from one status to another as a pair of ids, with
            // no surrogate key, no audit columns and nothing else.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.WorkCycleTransition", b =>
                {
                    b.Property<long>("WorkCycleStatusId");

                    b.Property<long>("WorkCycleStatusToId");

                    // The composite key makes each from-to pair unique. Only WorkCycleStatusId is
                    // tied to a status by a relationship, and WorkCycleStatusToId is a plain
                    // column, so the database does not check that the target exists. A transition
                    // is deleted with its source status but not with its target.
                    b.HasKey("WorkCycleStatusId", "WorkCycleStatusToId");

                    b.ToTable("WorkCycleTransitions");
                });

            // Workflow owns its WorkflowItems, which are deleted with it, is referenced by Jobs
            // and Workstreams, optionally uses a WorkCycle, and owns a Version stored in this
            // table. It also carries seven independent InProcess edit flags.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Workflow", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<string>("Description")
                        .HasMaxLength(1000);

                    // EstimatedDuration is a required long; the model records no unit for it.
                    b.Property<long>("EstimatedDuration");

                    b.Property<bool>("InProcessAssetEdit");

                    b.Property<bool>("InProcessAttachmentEdit");

                    b.Property<bool>("InProcessAttributeEdit");

                    b.Property<bool>("InProcessContactEdit");

                    b.Property<bool>("InProcessLocationEdit");

                    b.Property<bool>("InProcessPhotoEdit");

                    b.Property<bool>("InProcessScheduleEdit");

                    b.Property<bool>("IsDeleted");

                    // Key is optional, capped at 50 characters and not unique in this model.
                    b.Property<string>("Key")
                        .HasMaxLength(50);

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50);

                    // WorkcycleId is spelled with a lower-case c, as is the Workcycle navigation;
                    // the relationship in the second pass uses this exact spelling, so both must
                    // change together.
                    b.Property<long?>("WorkcycleId");

                    b.HasKey("Id");

                    b.HasIndex("WorkcycleId");

                    b.ToTable("Workflows");
                });

            // WorkflowItemWorkCycleStatus joins workflow items to work-cycle statuses with a
            // composite key and no other columns, so each pair appears once; deleting either side
            // deletes the link.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.WorkflowItemWorkCycleStatus", b =>
                {
                    b.Property<long>("WorkflowItemId");

                    b.Property<long>("WorkCycleStatusId");

                    b.HasKey("WorkflowItemId", "WorkCycleStatusId");

                    b.HasIndex("WorkCycleStatusId");

                    b.ToTable("WorkflowItemWorkCycleStatuses");
                });

            // WorkflowTaskItem picks a ControlType to display, may draw entries from a
            // ValidValueList and may use a ReportTemplate. Its TaskItemKey has the same
            // 50-character limit as the key columns on the Hide, Show, ToggleVisibility and
            // Populate actions and on CompareFieldsValidationRule.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.WorkflowTaskItem", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    // DefaultValue is optional and capped at 256 characters.
                    b.Property<string>("DefaultValue")
                        .HasMaxLength(256);

                    b.Property<long?>("DisplayedControlTypeId");

                    b.Property<bool>("IsDeleted");

                    b.Property<string>("Label")
                        .HasMaxLength(50);

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<string>("ParentVVLOptionFilter")
                        .HasMaxLength(50);

                    b.Property<long?>("ReportTemplateId");

                    b.Property<int>("Sequence");

                    b.Property<string>("Suffix")
                        .HasMaxLength(50);

                    // TaskItemKey is required here but has no unique index, so the model does not
                    // stop two task items from sharing a key.
                    b.Property<string>("TaskItemKey")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<long?>("ValidValueListId");

                    // WorkflowItemId is nullable, so a task item can exist outside any workflow
                    // item, and deleting a workflow item does not delete its task items.
                    b.Property<long?>("WorkflowItemId");

                    b.HasKey("Id");

                    b.HasIndex("DisplayedControlTypeId");

                    b.HasIndex("ReportTemplateId");

                    b.HasIndex("ValidValueListId");

                    b.HasIndex("WorkflowItemId");

                    b.ToTable("WorkflowTaskItems");
                });

            // WorkflowTaskRule belongs to a WorkflowTask and owns a collection of
            // WorkflowTaskRuleActions that are deleted with it; Condition is unbounded text that
            // the model does not interpret.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.WorkflowTaskRule", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Condition");

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<string>("Description")
                        .HasMaxLength(1000);

                    b.Property<bool>("IsDeleted");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<int>("Sequence");

                    b.Property<string>("TaskItemKey")
                        .HasMaxLength(50);

                    // TaskRuleTrigger and TaskRuleType are required ints with no meaning recorded
                    // in this model.
                    b.Property<int>("TaskRuleTrigger");

                    b.Property<int>("TaskRuleType");

                    // The column is named WorkflowTask_Id with an underscore and is non-nullable.
                    // The relationship in the second pass uses that exact name and cascades, so
                    // deleting a WorkflowTask removes its rules.
                    b.Property<long>("WorkflowTask_Id");

                    b.HasKey("Id");

                    b.HasIndex("WorkflowTask_Id");

                    b.ToTable("WorkflowTaskRules");
                });

            // Workstream links optionally to a Workflow, an OrganisationContact and an
            // Organisation, and has its own attribute rows; WorkstreamName is its required name,
            // capped at 50 characters.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Workstream", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Code")
                        .HasMaxLength(100);

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<string>("Description")
                        .HasMaxLength(1000);

                    b.Property<bool>("IsDeleted");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    b.Property<long?>("WorkflowId");

                    // WorkstreamContactId is a nullable Guid because Contact keys are Guids, while
                    // the organisation link is a long.
                    b.Property<Guid?>("WorkstreamContactId");

                    b.Property<string>("WorkstreamName")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<long?>("WorkstreamOrganisationId");

                    b.HasKey("Id");

                    b.HasIndex("WorkflowId");

                    b.HasIndex("WorkstreamContactId");

                    b.HasIndex("WorkstreamOrganisationId");

                    b.ToTable("Workstreams");
                });

            // WorkstreamAttribute is the same name, type and value triple as the other attribute
            // tables, attached optionally to a workstream.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.WorkstreamAttribute", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<bool>("IsDeleted");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    b.Property<string>("Name")
                        .HasMaxLength(50);

                    b.Property<string>("Type")
                        .HasMaxLength(32);

                    b.Property<string>("Value")
                        .HasMaxLength(1000);

                    b.Property<long?>("WorkstreamId");

                    b.HasKey("Id");

                    b.HasIndex("WorkstreamId");

                    b.ToTable("WorkstreamAttributes");
                });

            // SyncSetting is the one entity here taken from the DeviceDb models namespace rather
            // than the common one. It stores unbounded Name and Value strings and an InQueue flag,
            // and has only the Modified half of the audit columns.
            modelBuilder.Entity("AlviLin.DataDomain.DeviceDb.Models.SyncSetting", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<bool>("InQueue");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    // Name has no index or unique rule, so a lookup by name reads the whole table
                    // and nothing stops two rows with the same name.
                    b.Property<string>("Name");

                    b.Property<string>("Value");

                    b.HasKey("Id");

                    b.ToTable("SyncSettings");
                });

            // IdentityRole carries a Discriminator because AlviLinRole derives from it; plain
            // IdentityRole rows and AlviLinRole rows are told apart by that column.
            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityRole", b =>
                {
                    b.Property<string>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("ConcurrencyStamp")
                        .IsConcurrencyToken();

                    b.Property<string>("Discriminator")
                        .IsRequired();

                    b.Property<string>("Name")
                        .HasMaxLength(256);

                    b.Property<string>("NormalizedName")
                        .HasMaxLength(256);

                    b.HasKey("Id");

                    // RoleNameIndex keeps NormalizedName unique, so Identity's lookup of a role by
                    // its upper-cased name finds at most one role, and the seeded roles below must
                    // keep distinct normalized names.
                    b.HasIndex("NormalizedName")
                        .IsUnique()
                        .HasName("RoleNameIndex");

                    b.ToTable("AspNetRoles");

                    b.HasDiscriminator<string>("Discriminator").HasValue("IdentityRole");
                });

            // Role claims use an int key and a required RoleId, so a claim cannot exist without a
            // role.
            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityRoleClaim<string>", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("ClaimType");

                    b.Property<string>("ClaimValue");

                    b.Property<string>("RoleId")
                        .IsRequired();

                    b.HasKey("Id");

                    b.HasIndex("RoleId");

                    b.ToTable("AspNetRoleClaims");
                });

            // User claims have the same shape: an int key and a required UserId.
            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserClaim<string>", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("ClaimType");

                    b.Property<string>("ClaimValue");

                    b.Property<string>("UserId")
                        .IsRequired();

                    b.HasKey("Id");

                    b.HasIndex("UserId");

                    b.ToTable("AspNetUserClaims");
                });

            // An external login is keyed by LoginProvider and ProviderKey together, so one
            // provider account can be tied to only one user; UserId is required and indexed for
            // listing a user's logins.
            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserLogin<string>", b =>
                {
                    b.Property<string>("LoginProvider");

                    b.Property<string>("ProviderKey");

                    b.Property<string>("ProviderDisplayName");

                    b.Property<string>("UserId")
                        .IsRequired();

                    b.HasKey("LoginProvider", "ProviderKey");

                    b.HasIndex("UserId");

                    b.ToTable("AspNetUserLogins");
                });

            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserRole<string>", b =>
                {
                    b.Property<string>("UserId");

                    b.Property<string>("RoleId");

                    // This is the Identity user-role table, which is separate from
                    // AlviLinUserRoles. Both can hold assignments, and nothing here keeps them in
                    // step.
                    b.HasKey("UserId", "RoleId");

                    // The index on RoleId serves finding the users in a role, which the composite
                    // key, led by UserId, does not.
                    b.HasIndex("RoleId");

                    b.ToTable("AspNetUserRoles");
                });

            // Tokens are keyed by user, provider and token name together, so each user holds at
            // most one token of a given name per provider.
            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserToken<string>", b =>
                {
                    b.Property<string>("UserId");

                    b.Property<string>("LoginProvider");

                    b.Property<string>("Name");

                    b.Property<string>("Value");

                    b.HasKey("UserId", "LoginProvider", "Name");

                    b.ToTable("AspNetUserTokens");
                });

            // JobContact adds only the nullable JobId to Contact; the relationship to Job, with
            // the JobContacts collection, comes in the second pass.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.JobModels.JobContact", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.Contact");

                    b.Property<Guid?>("JobId");

                    b.HasIndex("JobId");

                    b.ToTable("JobContact");

                    b.HasDiscriminator().HasValue("JobContact");
                });

            // OrganisationContact adds a nullable long OrganisationId, matching Organisation's
            // long key; Workstream also points at this subtype as its contact.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.OrganisationContact", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.Contact");

                    b.Property<long?>("OrganisationId");

                    b.HasIndex("OrganisationId");

                    b.ToTable("OrganisationContact");

                    b.HasDiscriminator().HasValue("OrganisationContact");
                });

            // AlphaNumericOnlyValidationRule adds no columns, so a row of this type differs from
            // the base only in its Discriminator string.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.ValidationRules.AlphaNumericOnlyValidationRule", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.InputValidationRule");

                    b.ToTable("AlphaNumericOnlyValidationRule");

                    b.HasDiscriminator().HasValue("AlphaNumericOnlyValidationRule");
                });

            // AlphaOnlyValidationRule likewise adds no columns.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.ValidationRules.AlphaOnlyValidationRule", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.InputValidationRule");

                    b.ToTable("AlphaOnlyValidationRule");

                    b.HasDiscriminator().HasValue("AlphaOnlyValidationRule");
                });

            // CompareFieldsValidationRule names the fields it compares by task key and task item
            // key strings rather than by ids, with a primary and a secondary target, each part
            // capped at 50 characters; CompareBySource, CompareByTarget and Operation are ints.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.ValidationRules.CompareFieldsValidationRule", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.InputValidationRule");

                    b.Property<int>("CompareBySource");

                    b.Property<int>("CompareByTarget");

                    b.Property<string>("CompareToTaskItemKey")
                        .HasMaxLength(50);

                    b.Property<string>("CompareToTaskKey")
                        .HasMaxLength(50);

                    // This Operation keeps the default column name; StringLengthValidationRule has
                    // a property of the same name and maps it to a renamed column, so the two do
                    // not collide.
                    b.Property<int>("Operation");

                    b.Property<string>("SecondaryCompareToTaskItemKey")
                        .HasMaxLength(50);

                    b.Property<string>("SecondaryCompareToTaskKey")
                        .HasMaxLength(50);

                    b.ToTable("CompareFieldsValidationRule");

                    b.HasDiscriminator().HasValue("CompareFieldsValidationRule");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.ValidationRules.MaxLengthValidationRule", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.InputValidationRule");

                    // MaxLength and MinLength each sit on their own subtype as a non-nullable int.
                    b.Property<int>("MaxLength");

                    b.ToTable("MaxLengthValidationRule");

                    b.HasDiscriminator().HasValue("MaxLengthValidationRule");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.ValidationRules.MinLengthValidationRule", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.InputValidationRule");

                    b.Property<int>("MinLength");

                    b.ToTable("MinLengthValidationRule");

                    b.HasDiscriminator().HasValue("MinLengthValidationRule");
                });

            // NumbersOnlyValidationRule adds no columns.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.ValidationRules.NumbersOnlyValidationRule", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.InputValidationRule");

                    b.ToTable("NumbersOnlyValidationRule");

                    b.HasDiscriminator().HasValue("NumbersOnlyValidationRule");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.ValidationRules.RegexValidationRule", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.InputValidationRule");

                    // RegExFormat is required for this subtype and capped at 100 characters; it is
                    // stored as text, and the model does not check that it parses as a pattern.
                    b.Property<string>("RegExFormat")
                        .IsRequired()
                        .HasMaxLength(100);

                    b.ToTable("RegexValidationRule");

                    b.HasDiscriminator().HasValue("RegexValidationRule");
                });

            // RequiredValidationRule adds no columns.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.ValidationRules.RequiredValidationRule", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.InputValidationRule");

                    b.ToTable("RequiredValidationRule");

                    b.HasDiscriminator().HasValue("RequiredValidationRule");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.ValidationRules.StringLengthValidationRule", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.InputValidationRule");

                    // Length1 and Length2 are two non-nullable ints whose roles the model does not
                    // name.
                    b.Property<int>("Length1");

                    b.Property<int>("Length2");

                    // HasColumnName gives this Operation the column
                    // StringLengthValidationRule_Operation, which keeps it apart from the
                    // Operation column that CompareFieldsValidationRule uses in the same
                    // hierarchy; SQL that reads the column directly must use the prefixed name.
                    b.Property<int>("Operation")
                        .HasColumnName("StringLengthValidationRule_Operation")
                        .HasMaxLength(50);

                    b.ToTable("StringLengthValidationRule");

                    b.HasDiscriminator().HasValue("StringLengthValidationRule");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.ValidationRules.ValueRangeValidationRule", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.InputValidationRule");

                    // MaxValue and MinValue are doubles, so the bounds can hold fractions; nothing
                    // in the model requires MinValue to be at most MaxValue.
                    b.Property<double>("MaxValue");

                    b.Property<double>("MinValue");

                    b.ToTable("ValueRangeValidationRule");

                    b.HasDiscriminator().HasValue("ValueRangeValidationRule");
                });

            // AssetLocation ties a location to an asset through the nullable AssetId; the asset
            // side has no collection of these.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.AssetLocation", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.Location");

                    b.Property<Guid?>("AssetId");

                    b.HasIndex("AssetId");

                    b.ToTable("AssetLocation");

                    b.HasDiscriminator().HasValue("AssetLocation");
                });

            // JobLocation adds Confidence and Precision like those on LocationRegister and an
            // optional LocationRegisterId, so a job's address can point at a register row; JobId
            // links it into Job.JobLocations.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.JobModels.JobLocation", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.Location");

                    b.Property<float?>("Confidence");

                    b.Property<Guid?>("JobId");

                    b.Property<long?>("LocationRegisterId");

                    b.Property<float?>("Precision");

                    b.HasIndex("JobId");

                    b.HasIndex("LocationRegisterId");

                    b.ToTable("JobLocation");

                    b.HasDiscriminator().HasValue("JobLocation");
                });

            // OrganisationLocation adds a nullable OrganisationId, linked to
            // Organisation.OrganisationLocations.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.OrganisationLocation", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.Location");

                    b.Property<long?>("OrganisationId");

                    b.HasIndex("OrganisationId");

                    b.ToTable("OrganisationLocation");

                    b.HasDiscriminator().HasValue("OrganisationLocation");
                });

            // File, Image and Video add no columns; they differ only in the Discriminator value.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.MediaTypes.File", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.Media");

                    b.ToTable("File");

                    b.HasDiscriminator().HasValue("File");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.MediaTypes.Image", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.Media");

                    b.ToTable("Image");

                    b.HasDiscriminator().HasValue("Image");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.MediaTypes.Video", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.Media");

                    b.ToTable("Video");

                    b.HasDiscriminator().HasValue("Video");
                });

            // WorkflowBulkTask and WorkflowCustomTask add no columns to WorkflowItem.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.WorkflowBulkTask", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.WorkflowItem");

                    b.ToTable("WorkflowBulkTask");

                    b.HasDiscriminator().HasValue("WorkflowBulkTask");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.WorkflowCustomTask", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.WorkflowItem");

                    b.ToTable("WorkflowCustomTask");

                    b.HasDiscriminator().HasValue("WorkflowCustomTask");
                });

            // WorkflowTask adds AppendAssetName and an optional WorkflowTaskSetId, so a task can
            // sit inside a WorkflowTaskSet of the same hierarchy; task rules and attachment
            // templates point at this subtype.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.WorkflowTask", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.WorkflowItem");

                    b.Property<bool>("AppendAssetName");

                    b.Property<long?>("WorkflowTaskSetId");

                    b.HasIndex("WorkflowTaskSetId");

                    b.ToTable("WorkflowTask");

                    b.HasDiscriminator().HasValue("WorkflowTask");
                });

            // WorkflowTaskSet adds no columns; its Tasks collection holds the WorkflowTasks whose
            // WorkflowTaskSetId holds its Id.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.WorkflowTaskSet", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.WorkflowItem");

                    b.ToTable("WorkflowTaskSet");

                    b.HasDiscriminator().HasValue("WorkflowTaskSet");
                });

            // AddWorkflowTaskRuleAction names the workflow item to add through the optional
            // WorkflowItemToAddId, a foreign key that can reach any WorkflowItem subtype.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.RuleActions.AddWorkflowTaskRuleAction", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.WorkflowTaskRuleAction");

                    b.Property<long?>("WorkflowItemToAddId");

                    b.HasIndex("WorkflowItemToAddId");

                    b.ToTable("AddWorkflowTaskRuleAction");

                    b.HasDiscriminator().HasValue("AddWorkflowTaskRuleAction");
                });

            // ChangeAssigneeWorkflowTaskRuleAction stores the user as a string of up to 100
            // characters with no relationship, so the database does not check that the user
            // exists.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.RuleActions.ChangeAssigneeWorkflowTaskRuleAction", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.WorkflowTaskRuleAction");

                    b.Property<string>("UserId")
                        .HasMaxLength(100);

                    b.ToTable("ChangeAssigneeWorkflowTaskRuleAction");

                    b.HasDiscriminator().HasValue("ChangeAssigneeWorkflowTaskRuleAction");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.RuleActions.ChangeStatusWorkflowTaskRuleAction", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.WorkflowTaskRuleAction");

                    // WorkCycleStatusId is a required long with no relationship declared, so the
                    // database stores whatever number is given without checking it against
                    // WorkCycleStatuses.
                    b.Property<long>("WorkCycleStatusId");

                    b.ToTable("ChangeStatusWorkflowTaskRuleAction");

                    b.HasDiscriminator().HasValue("ChangeStatusWorkflowTaskRuleAction");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.RuleActions.DeleteWorkflowTaskRuleAction", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.WorkflowTaskRuleAction");

                    // DeleteWorkflowTaskRuleAction mirrors the add action, with an optional
                    // WorkflowItemToDeleteId.
                    b.Property<long?>("WorkflowItemToDeleteId");

                    b.HasIndex("WorkflowItemToDeleteId");

                    b.ToTable("DeleteWorkflowTaskRuleAction");

                    b.HasDiscriminator().HasValue("DeleteWorkflowTaskRuleAction");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.RuleActions.HideWorkflowTaskRuleAction", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.WorkflowTaskRuleAction");

                    // The Hide, Show and ToggleVisibility actions name their target task item by a
                    // key string of up to 50 characters, the same limit as
                    // WorkflowTaskItem.TaskItemKey, rather than by an id.
                    b.Property<string>("WorkflowTaskItemKeyToHide")
                        .HasMaxLength(50);

                    b.ToTable("HideWorkflowTaskRuleAction");

                    b.HasDiscriminator().HasValue("HideWorkflowTaskRuleAction");
                });

            // PopulateWorkflowTaskRuleAction describes a source and a target. DataSource and
            // PrePopulationTarget are ints, and the nullable Source columns cover an asset type,
            // an attribute, an expression, a static value, job contact, location, organisation and
            // assigned-user properties, or another task item key. The target is an asset type, an
            // attribute or a task item key.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.RuleActions.PopulateWorkflowTaskRuleAction", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.WorkflowTaskRuleAction");

                    b.Property<int>("DataSource");

                    b.Property<int>("PrePopulationTarget");

                    b.Property<long?>("SourceAssetTypeId");

                    b.Property<string>("SourceAssignedUserProperty")
                        .HasMaxLength(50);

                    b.Property<long?>("SourceAttributeId");

                    // SourceExpression allows 1000 characters, while the other Source strings
                    // allow 50.
                    b.Property<string>("SourceExpression")
                        .HasMaxLength(1000);

                    b.Property<string>("SourceJobContactProperty")
                        .HasMaxLength(50);

                    b.Property<string>("SourceJobLocationProperty")
                        .HasMaxLength(50);

                    b.Property<string>("SourceJobOrganisationProperty")
                        .HasMaxLength(50);

                    b.Property<string>("SourceStaticValue")
                        .HasMaxLength(50);

                    b.Property<string>("SourceWorkflowTaskItemKey")
                        .HasMaxLength(50);

                    b.Property<long?>("TargetAssetTypeId");

                    b.Property<long?>("TargetAttributeId");

                    b.Property<string>("TargetWorkflowTaskItemKey")
                        .HasMaxLength(50);

                    // Only the four id columns that point at AssetTypes and
                    // PrePopulationAttributes are indexed; the key and property strings are not.
                    b.HasIndex("SourceAssetTypeId");

                    b.HasIndex("SourceAttributeId");

                    b.HasIndex("TargetAssetTypeId");

                    b.HasIndex("TargetAttributeId");

                    b.ToTable("PopulateWorkflowTaskRuleAction");

                    b.HasDiscriminator().HasValue("PopulateWorkflowTaskRuleAction");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.RuleActions.ShowWorkflowTaskRuleAction", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.WorkflowTaskRuleAction");

                    b.Property<string>("WorkflowTaskItemKeyToShow")
                        .HasMaxLength(50);

                    b.ToTable("ShowWorkflowTaskRuleAction");

                    b.HasDiscriminator().HasValue("ShowWorkflowTaskRuleAction");
                });

            // ToggleVisibilityWorkflowTaskRuleAction shares ten property names with
            // PopulateWorkflowTaskRuleAction in the same hierarchy, and each shared one gets a
            // prefixed column name below; PrePopulateOnHide and WorkflowTaskItemKeyToToggle keep
            // default names because no sibling uses them.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.RuleActions.ToggleVisibilityWorkflowTaskRuleAction", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.WorkflowTaskRuleAction");

                    // DataSource here reads and writes
                    // ToggleVisibilityWorkflowTaskRuleAction_DataSource, while the same-named
                    // property on PopulateWorkflowTaskRuleAction uses the plain DataSource column.
                    b.Property<int>("DataSource")
                        .HasColumnName("ToggleVisibilityWorkflowTaskRuleAction_DataSource");

                    b.Property<bool>("PrePopulateOnHide");

                    b.Property<long?>("SourceAssetTypeId")
                        .HasColumnName("ToggleVisibilityWorkflowTaskRuleAction_SourceAssetTypeId");

                    b.Property<string>("SourceAssignedUserProperty")
                        .HasColumnName("ToggleVisibilityWorkflowTaskRuleAction_SourceAssignedUserProperty")
                        .HasMaxLength(50);

                    b.Property<long?>("SourceAttributeId")
                        .HasColumnName("ToggleVisibilityWorkflowTaskRuleAction_SourceAttributeId");

                    b.Property<string>("SourceExpression")
                        .HasColumnName("ToggleVisibilityWorkflowTaskRuleAction_SourceExpression")
                        .HasMaxLength(1000);

                    b.Property<string>("SourceJobContactProperty")
                        .HasColumnName("ToggleVisibilityWorkflowTaskRuleAction_SourceJobContactProperty")
                        .HasMaxLength(50);

                    b.Property<string>("SourceJobLocationProperty")
                        .HasColumnName("ToggleVisibilityWorkflowTaskRuleAction_SourceJobLocationProperty")
                        .HasMaxLength(50);

                    b.Property<string>("SourceJobOrganisationProperty")
                        .HasColumnName("ToggleVisibilityWorkflowTaskRuleAction_SourceJobOrganisationProperty")
                        .HasMaxLength(50);

                    b.Property<string>("SourceStaticValue")
                        .HasColumnName("ToggleVisibilityWorkflowTaskRuleAction_SourceStaticValue")
                        .HasMaxLength(50);

                    b.Property<string>("SourceWorkflowTaskItemKey")
                        .HasColumnName("ToggleVisibilityWorkflowTaskRuleAction_SourceWorkflowTaskItemKey")
                        .HasMaxLength(50);

                    b.Property<string>("WorkflowTaskItemKeyToToggle")
                        .HasMaxLength(50);

                    // Indexes are declared by property name, so these cover this subtype's
                    // prefixed SourceAssetTypeId and SourceAttributeId columns, separate from the
                    // populate action's indexes.
                    b.HasIndex("SourceAssetTypeId");

                    b.HasIndex("SourceAttributeId");

                    b.ToTable("ToggleVisibilityWorkflowTaskRuleAction");

                    b.HasDiscriminator().HasValue("ToggleVisibilityWorkflowTaskRuleAction");
                });

            // JobBulkTask and JobCustomTask add no columns to JobItem, matching WorkflowBulkTask
            // and WorkflowCustomTask.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.JobModels.JobBulkTask", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.JobModels.JobItem");

                    b.ToTable("JobBulkTask");

                    b.HasDiscriminator().HasValue("JobBulkTask");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.JobModels.JobCustomTask", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.JobModels.JobItem");

                    b.ToTable("JobCustomTask");

                    b.HasDiscriminator().HasValue("JobCustomTask");
                });

            // JobTask adds State, an int with no meaning recorded here, an optional StatusId
            // pointing at a WorkCycleStatus, and an optional JobTaskSetId that places it inside a
            // JobTaskSet of the same hierarchy.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.JobModels.JobTask", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.JobModels.JobItem");

                    b.Property<Guid?>("JobTaskSetId");

                    b.Property<int>("State");

                    b.Property<long?>("StatusId");

                    b.HasIndex("JobTaskSetId");

                    b.HasIndex("StatusId");

                    b.ToTable("JobTask");

                    b.HasDiscriminator().HasValue("JobTask");
                });

            // JobTaskSet adds no columns; its JobTasks are the JobTask rows whose JobTaskSetId
            // holds its Id.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.JobModels.JobTaskSet", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.JobModels.JobItem");

                    b.ToTable("JobTaskSet");

                    b.HasDiscriminator().HasValue("JobTaskSet");
                });

            // AlviLinRole extends IdentityRole with Description and IsInternal and is told apart
            // from plain roles by the discriminator value AlviLinRole.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Identity.AlviLinRole", b =>
                {
                    b.HasBaseType("Microsoft.AspNetCore.Identity.IdentityRole");

                    b.Property<string>("Description");

                    b.Property<bool>("IsInternal");

                    b.ToTable("AlviLinRole");

                    b.HasDiscriminator().HasValue("AlviLinRole");

                    // Seven roles are seeded with fixed string Ids and ConcurrencyStamps, so
                    // migrations can match each row by key. NormalizedName is the upper-case form
                    // of Name (Coordinator becomes COORDINATOR), the form that Identity's role
                    // lookup and the unique RoleNameIndex use. Only DeviceUser is seeded with
                    // IsInternal true. Changing an Id becomes a delete and an insert, which
                    // removes any user-role rows for the old Id through their cascades.
                    b.HasData(
                        new { Id = "1df783e8-0986-4333-a3c1-72a268cedb7a", ConcurrencyStamp = "b2f7c796-200c-4f87-846f-8a8bb403e651", Description = "Can execute all job operations such as creating new jobs, editing master data, job attributes, job task results, changing status, scheduling, archiving etc.", IsInternal = false, Name = "Coordinator", NormalizedName = "COORDINATOR" },
                        new { Id = "fe7b00ea-0192-4388-8d7a-5ae177446ce7", ConcurrencyStamp = "3a5fce64-3829-4b85-8efb-052f0abf62fc", Description = "Has read-only access to jobs and reports.", IsInternal = false, Name = "Reviewer", NormalizedName = "REVIEWER" },
                        new { Id = "a3f20579-f206-47ad-bd06-9b45eff76b33", ConcurrencyStamp = "587ac591-6c32-4f36-808d-32295ea61fc0", Description = "Can manage all job configurations, as well as users, groups and roles configuration.", IsInternal = false, Name = "Manager", NormalizedName = "MANAGER" },
                        new { Id = "41f4caad-a523-4e7d-b78c-efd555ccc500", ConcurrencyStamp = "6fc06802-1931-45ca-ae21-776119966154", Description = "Has full permission to modify all configurations and perform all application operations, including Job Automation and API Key management.", IsInternal = false, Name = "Administrator", NormalizedName = "ADMINISTRATOR" },
                        new { Id = "13554dbc-78d8-4d86-bbf7-f2a0982da684", ConcurrencyStamp = "960737fb-cfc7-40be-aed3-29c0b6d95fc1", Description = "Can execute job tasks, but cannot edit job master data or properties.", IsInternal = false, Name = "Operator", NormalizedName = "OPERATOR" },
                        new { Id = "75689aeb-1230-4f0c-89ce-092697fbba3a", ConcurrencyStamp = "f376444e-7efc-4f94-8604-b2bb57d471e0", Description = "API User", IsInternal = false, Name = "APIUser", NormalizedName = "APIUSER" },
                        new { Id = "b5fa6e82-f899-4b57-9e54-6ec6750f72f1", ConcurrencyStamp = "779d044a-af72-410c-96e8-f6c33bd97933", Description = "Device User", IsInternal = true, Name = "DeviceUser", NormalizedName = "DEVICEUSER" }
                    );
                });

            // Relationships begin here, and each block only adds foreign keys and owned types to
            // entities declared above. This link is optional and sets no delete behaviour, so EF
            // Core's default for optional relationships applies: EF Core nulls WorkflowTaskItemId
            // on rules it is tracking when the task item is deleted, and the database takes no
            // action itself. Where foreign keys are enforced, a task item that still has untracked
            // rules therefore cannot be deleted.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Abstract.InputValidationRule", b =>
                {
                    b.HasOne("AlviLin.DataDomain.Common.Models.WorkflowTaskItem", "WorkflowTaskItem")
                        .WithMany("ValidateRules")
                        .HasForeignKey("WorkflowTaskItemId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Abstract.Location", b =>
                {
                    // GPS is an owned GeoPoint with no table of its own: ToTable names the owner's
                    // table, so Latitude, Longitude and Hdop become nullable columns of Location,
                    // named with the GPS_ prefix by default, and the point has no identity apart
                    // from its location.
                    b.OwnsOne("AlviLin.DataDomain.Common.Models.Spatial.GeoPoint", "GPS", b1 =>
                        {
                            // LocationId is both the owned type's key and its foreign key to the
                            // owner, and it holds the same value as the owning Location's Id.
                            b1.Property<Guid>("LocationId");

                            b1.Property<double?>("Hdop");

                            b1.Property<double?>("Latitude");

                            b1.Property<double?>("Longitude");

                            b1.ToTable("Location");

                            // The cascade ties the point's life to its location; in a shared table
                            // this means its columns simply go with the row.
                            b1.HasOne("AlviLin.DataDomain.Common.Models.Abstract.Location")
                                .WithOne("GPS")
                                .HasForeignKey("AlviLin.DataDomain.Common.Models.Spatial.GeoPoint", "LocationId")
                                .OnDelete(DeleteBehavior.Cascade);
                        });
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Abstract.Media", b =>
                {
                    // Each parent link of an attachment is optional and set by its own key, with
                    // no navigation back from Media, so an attachment is reached from a Job,
                    // JobItem or JobTaskNote through their Attachments collections.
                    b.HasOne("AlviLin.DataDomain.Common.Models.JobModels.Job")
                        .WithMany("Attachments")
                        .HasForeignKey("JobId");

                    b.HasOne("AlviLin.DataDomain.Common.Models.JobModels.JobItem")
                        .WithMany("Attachments")
                        .HasForeignKey("JobItemId");

                    b.HasOne("AlviLin.DataDomain.Common.Models.JobModels.JobTaskNote")
                        .WithMany("Attachments")
                        .HasForeignKey("JobTaskNoteId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Abstract.WorkflowItem", b =>
                {
                    // WithMany with no name means AssetType has no collection of the workflow
                    // items that filter on it.
                    b.HasOne("AlviLin.DataDomain.Common.Models.AssetType", "AssetTypeFilter")
                        .WithMany()
                        .HasForeignKey("AssetTypeFilterId");

                    // This cascade starts the deletion chain of a workflow. Deleting a Workflow
                    // deletes its WorkflowItems, each deleted WorkflowTask deletes its
                    // WorkflowTaskRules, each rule deletes its actions, and the
                    // WorkflowItemWorkCycleStatus links of every deleted item go too. Rows that
                    // point at those items only through optional keys, such as WorkflowTaskItems,
                    // JobItems or the add and delete actions, are not removed by the database.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Workflow", "Workflow")
                        .WithMany("WorkflowItems")
                        .HasForeignKey("WorkflowId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Abstract.WorkflowTaskRuleAction", b =>
                {
                    // Required and cascading, so deleting a WorkflowTaskRule deletes all its
                    // actions, whatever their subtype.
                    b.HasOne("AlviLin.DataDomain.Common.Models.WorkflowTaskRule", "WorkflowTaskRule")
                        .WithMany("Actions")
                        .HasForeignKey("WorkflowTaskRuleId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Asset", b =>
                {
                    // The asset type is optional, and AssetType keeps no collection of assets, so
                    // finding the assets of a type goes through AssetTypeId.
                    b.HasOne("AlviLin.DataDomain.Common.Models.AssetType", "AssetType")
                        .WithMany()
                        .HasForeignKey("AssetTypeId");

                    // Job.JobAssets is built from this optional key, and assets are not deleted
                    // with their job.
                    b.HasOne("AlviLin.DataDomain.Common.Models.JobModels.Job", "Job")
                        .WithMany("JobAssets")
                        .HasForeignKey("JobId");

                    // The self-reference lets assets nest with no depth limit in the model; since
                    // it does not cascade, sub-assets are not removed along with their parent.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Asset", "ParentAsset")
                        .WithMany("SubAssets")
                        .HasForeignKey("ParentAssetId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.AssetAttribute", b =>
                {
                    // Asset.Attributes is filled from this optional key.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Asset", "Asset")
                        .WithMany("Attributes")
                        .HasForeignKey("AssetId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.AssetType", b =>
                {
                    // The self-reference on AssetType builds the ChildAssetTypes tree; a type's
                    // children are not deleted with it.
                    b.HasOne("AlviLin.DataDomain.Common.Models.AssetType", "ParentAssetType")
                        .WithMany("ChildAssetTypes")
                        .HasForeignKey("ParentAssetTypeId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.AssetTypeAttribute", b =>
                {
                    // AssetType.Attributes is filled from AssetTypeAttribute rows through the
                    // optional AssetTypeId.
                    b.HasOne("AlviLin.DataDomain.Common.Models.AssetType", "AssetType")
                        .WithMany("Attributes")
                        .HasForeignKey("AssetTypeId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.AttachmentTypeTemplate", b =>
                {
                    // The template side has no navigation to its task; the WorkflowTask sees its
                    // templates as Attachments, the same collection name that Job and JobItem use
                    // for Media rows.
                    b.HasOne("AlviLin.DataDomain.Common.Models.WorkflowTask")
                        .WithMany("Attachments")
                        .HasForeignKey("WorkflowTaskId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Auditing.JobHistoryEvent", b =>
                {
                    // JobId is required, so this relationship cascades, and deleting a job deletes
                    // its whole JobHistoryEvents list.
                    b.HasOne("AlviLin.DataDomain.Common.Models.JobModels.Job", "Job")
                        .WithMany("JobHistoryEvents")
                        .HasForeignKey("JobId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Identity.AlviLinEntityGroup", b =>
                {
                    // Deleting a group deletes its AlviLinEntityGroups rows; the entities those
                    // rows name are untouched, because no relationship reaches them.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Identity.AlviLinGroup")
                        .WithMany("AlviLinEntityGroups")
                        .HasForeignKey("AlviLinGroupId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Identity.AlviLinGroup", b =>
                {
                    // SecurityOptions on a template lists the groups whose
                    // AttachmentTypeTemplateId holds its Id; the group has no navigation back.
                    b.HasOne("AlviLin.DataDomain.Common.Models.AttachmentTypeTemplate")
                        .WithMany("SecurityOptions")
                        .HasForeignKey("AttachmentTypeTemplateId");

                    // A group's DataRestriction is optional, and groups are not deleted with the
                    // restriction they use.
                    b.HasOne("AlviLin.DataDomain.Common.Models.DataRestriction", "DataRestriction")
                        .WithMany("AlviLinGroups")
                        .HasForeignKey("DataRestrictionId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Identity.AlviLinUser", b =>
                {
                    // LastLocation is a GeoPoint owned by the user and stored in AspNetUsers
                    // itself, keyed by AlviLinUserId, which holds the user's string Id.
                    b.OwnsOne("AlviLin.DataDomain.Common.Models.Spatial.GeoPoint", "LastLocation", b1 =>
                        {
                            b1.Property<string>("AlviLinUserId");

                            b1.Property<double?>("Hdop");

                            b1.Property<double?>("Latitude");

                            b1.Property<double?>("Longitude");

                            b1.ToTable("AspNetUsers");

                            b1.HasOne("AlviLin.DataDomain.Common.Models.Identity.AlviLinUser")
                                .WithOne("LastLocation")
                                .HasForeignKey("AlviLin.DataDomain.Common.Models.Spatial.GeoPoint", "AlviLinUserId")
                                .OnDelete(DeleteBehavior.Cascade);
                        });
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Identity.AlviLinUserGroup", b =>
                {
                    // Both sides of the join cascade, so deleting a user or a group removes the
                    // memberships that name it.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Identity.AlviLinGroup", "AlviLinGroup")
                        .WithMany("AlviLinUserGroups")
                        .HasForeignKey("AlviLinGroupId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("AlviLin.DataDomain.Common.Models.Identity.AlviLinUser", "AlviLinUser")
                        .WithMany("AlviLinUserGroups")
                        .HasForeignKey("AlviLinUserId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Identity.AlviLinUserRole", b =>
                {
                    // Neither AlviLinUser nor AlviLinRole has a collection for these rows, so a
                    // user's roles in this table are read by querying it directly; both sides
                    // cascade on delete.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Identity.AlviLinUser", "AlviLinUser")
                        .WithMany()
                        .HasForeignKey("AlviLinUserId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("AlviLin.DataDomain.Common.Models.Identity.AlviLinRole", "AlviLinRole")
                        .WithMany()
                        .HasForeignKey("AlvilinRoleId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Job refers to AlviLinUser twice, as assignee and as outcome author, each with its
            // own key. Both are optional, and neither is removed when the user goes.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.JobModels.Job", b =>
                {
                    b.HasOne("AlviLin.DataDomain.Common.Models.Identity.AlviLinUser", "AssignedUser")
                        .WithMany()
                        .HasForeignKey("AssignedUserId");

                    // CurrentStatus has no inverse collection on WorkCycleStatus, and jobs are not
                    // deleted with the status they hold.
                    b.HasOne("AlviLin.DataDomain.Common.Models.WorkCycleStatus", "CurrentStatus")
                        .WithMany()
                        .HasForeignKey("CurrentStatusId");

                    b.HasOne("AlviLin.DataDomain.Common.Models.Identity.AlviLinUser", "OutcomeBy")
                        .WithMany()
                        .HasForeignKey("OutcomeById");

                    // Workflow.Jobs lists the jobs whose WorkflowId holds its Id; unlike
                    // WorkflowItems, this link does not cascade.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Workflow", "Workflow")
                        .WithMany("Jobs")
                        .HasForeignKey("WorkflowId");

                    // Workstream keeps no collection of its jobs.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Workstream", "Workstream")
                        .WithMany()
                        .HasForeignKey("WorkstreamId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.JobModels.JobAttribute", b =>
                {
                    // Job.JobAttributes is filled from this optional key.
                    b.HasOne("AlviLin.DataDomain.Common.Models.JobModels.Job", "Job")
                        .WithMany("JobAttributes")
                        .HasForeignKey("JobId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.JobModels.JobItem", b =>
                {
                    // An item's Asset has no inverse collection on Asset.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Asset", "Asset")
                        .WithMany()
                        .HasForeignKey("AssetId");

                    // Job.JobItems comes from this optional key, so items are not deleted with
                    // their job.
                    b.HasOne("AlviLin.DataDomain.Common.Models.JobModels.Job", "Job")
                        .WithMany("JobItems")
                        .HasForeignKey("JobId");

                    // This link can reach any WorkflowItem subtype, through the underscore-named
                    // column declared above.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Abstract.WorkflowItem", "WorkflowItem")
                        .WithMany()
                        .HasForeignKey("WorkflowItem_Id");

                    // The job item's GPS point is owned and stored as nullable columns of
                    // JobItems, keyed by the item's own Id in JobItemId.
                    b.OwnsOne("AlviLin.DataDomain.Common.Models.Spatial.GeoPoint", "GPS", b1 =>
                        {
                            b1.Property<Guid>("JobItemId");

                            b1.Property<double?>("Hdop");

                            b1.Property<double?>("Latitude");

                            b1.Property<double?>("Longitude");

                            b1.ToTable("JobItems");

                            b1.HasOne("AlviLin.DataDomain.Common.Models.JobModels.JobItem")
                                .WithOne("GPS")
                                .HasForeignKey("AlviLin.DataDomain.Common.Models.Spatial.GeoPoint", "JobItemId")
                                .OnDelete(DeleteBehavior.Cascade);
                        });
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.JobModels.JobTaskItem", b =>
                {
                    // All five links of a job task item are optional; only JobItem.TaskItems has
                    // an inverse collection, and the others are one-way.
                    b.HasOne("AlviLin.DataDomain.Common.Models.ControlType", "DisplayedControlType")
                        .WithMany()
                        .HasForeignKey("DisplayedControlTypeId");

                    b.HasOne("AlviLin.DataDomain.Common.Models.JobModels.JobItem", "JobItem")
                        .WithMany("TaskItems")
                        .HasForeignKey("JobItemId");

                    b.HasOne("AlviLin.DataDomain.Common.Models.ReportTemplate", "ReportTemplate")
                        .WithMany()
                        .HasForeignKey("ReportTemplateId");

                    b.HasOne("AlviLin.DataDomain.Common.Models.ValidValueList", "ValidValueList")
                        .WithMany()
                        .HasForeignKey("ValidValueListId");

                    b.HasOne("AlviLin.DataDomain.Common.Models.WorkflowTaskItem", "WorkflowTaskItem")
                        .WithMany()
                        .HasForeignKey("WorkflowTaskItemId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.JobModels.JobTaskNote", b =>
                {
                    // JobItem.Notes is filled from this optional key.
                    b.HasOne("AlviLin.DataDomain.Common.Models.JobModels.JobItem", "JobItem")
                        .WithMany("Notes")
                        .HasForeignKey("JobItemId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.LocationReference", b =>
                {
                    // Required and cascading, so deleting a register row deletes its
                    // LocationReferences.
                    b.HasOne("AlviLin.DataDomain.Common.Models.LocationRegister", "LocationRegister")
                        .WithMany("LocationReferences")
                        .HasForeignKey("LocationRegisterId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.LocationRegister", b =>
                {
                    // GPSCoordinate is stored in LocationRegisters as owned columns keyed by
                    // LocationRegisterId, which equals the register row's own Id.
                    b.OwnsOne("AlviLin.DataDomain.Common.Models.Spatial.GeoPoint", "GPSCoordinate", b1 =>
                        {
                            b1.Property<long>("LocationRegisterId");

                            b1.Property<double?>("Hdop");

                            b1.Property<double?>("Latitude");

                            b1.Property<double?>("Longitude");

                            b1.ToTable("LocationRegisters");

                            b1.HasOne("AlviLin.DataDomain.Common.Models.LocationRegister")
                                .WithOne("GPSCoordinate")
                                .HasForeignKey("AlviLin.DataDomain.Common.Models.Spatial.GeoPoint", "LocationRegisterId")
                                .OnDelete(DeleteBehavior.Cascade);
                        });
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.LocationVersion", b =>
                {
                    // Required and cascading, so a register row's LocationVersions are deleted
                    // with it.
                    b.HasOne("AlviLin.DataDomain.Common.Models.LocationRegister", "LocationRegister")
                        .WithMany("LocationVersions")
                        .HasForeignKey("LocationRegisterId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // Each version owns its own GPSCoordinate stored in LocationVersions, keyed by
                    // LocationVersionId and separate from the register's point.
                    b.OwnsOne("AlviLin.DataDomain.Common.Models.Spatial.GeoPoint", "GPSCoordinate", b1 =>
                        {
                            b1.Property<long>("LocationVersionId");

                            b1.Property<double?>("Hdop");

                            b1.Property<double?>("Latitude");

                            b1.Property<double?>("Longitude");

                            b1.ToTable("LocationVersions");

                            b1.HasOne("AlviLin.DataDomain.Common.Models.LocationVersion")
                                .WithOne("GPSCoordinate")
                                .HasForeignKey("AlviLin.DataDomain.Common.Models.Spatial.GeoPoint", "LocationVersionId")
                                .OnDelete(DeleteBehavior.Cascade);
                        });
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.OrganisationOrganisationType", b =>
                {
                    // Both sides of the organisation-type join cascade: deleting an organisation
                    // or an organisation type removes the links, never the row on the other side.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Organisation", "Organisation")
                        .WithMany("OrganisationOrganisationTypes")
                        .HasForeignKey("OrganisationId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("AlviLin.DataDomain.Common.Models.OrganisationType", "OrganisationType")
                        .WithMany("OrganisationOrganisationTypes")
                        .HasForeignKey("OrganisationTypeId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.UserActivityLog", b =>
                {
                    // The log row's GPS point lives in UserActivityLogs as owned columns and is
                    // the only relationship this entity has.
                    b.OwnsOne("AlviLin.DataDomain.Common.Models.Spatial.GeoPoint", "GPS", b1 =>
                        {
                            b1.Property<Guid>("UserActivityLogId");

                            b1.Property<double?>("Hdop");

                            b1.Property<double?>("Latitude");

                            b1.Property<double?>("Longitude");

                            b1.ToTable("UserActivityLogs");

                            b1.HasOne("AlviLin.DataDomain.Common.Models.UserActivityLog")
                                .WithOne("GPS")
                                .HasForeignKey("AlviLin.DataDomain.Common.Models.Spatial.GeoPoint", "UserActivityLogId")
                                .OnDelete(DeleteBehavior.Cascade);
                        });
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.ValidValueList", b =>
                {
                    // The self-reference lets lists nest; child lists are not deleted with their
                    // parent.
                    b.HasOne("AlviLin.DataDomain.Common.Models.ValidValueList", "ParentValidValueList")
                        .WithMany("ChildValidValueLists")
                        .HasForeignKey("ParentValidValueListId");

                    // Version is an owned pair of non-nullable ints, Major and Minor, stored in
                    // ValidValueLists and keyed by the list's Id; Workflow and WorkCycle own the
                    // same type in their own tables.
                    b.OwnsOne("AlviLin.DataDomain.Common.Models.Auditing.AlviLinVersion", "Version", b1 =>
                        {
                            b1.Property<long>("ValidValueListId");

                            b1.Property<int>("Major");

                            b1.Property<int>("Minor");

                            b1.ToTable("ValidValueLists");

                            b1.HasOne("AlviLin.DataDomain.Common.Models.ValidValueList")
                                .WithOne("Version")
                                .HasForeignKey("AlviLin.DataDomain.Common.Models.Auditing.AlviLinVersion", "ValidValueListId")
                                .OnDelete(DeleteBehavior.Cascade);
                        });
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.ValidValueListItem", b =>
                {
                    // Items nest through ParentValidValueListItem and belong to a list through
                    // ValidValueList, and neither relationship cascades.
                    b.HasOne("AlviLin.DataDomain.Common.Models.ValidValueListItem", "ParentValidValueListItem")
                        .WithMany("ChildValidValueListItems")
                        .HasForeignKey("ParentValidValueListItemId");

                    b.HasOne("AlviLin.DataDomain.Common.Models.ValidValueList", "ValidValueList")
                        .WithMany("ValidValueListItems")
                        .HasForeignKey("ValidValueListId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.WorkCycle", b =>
                {
                    // WorkCycle's Version is the same owned Major and Minor pair, held in
                    // WorkCycles.
                    b.OwnsOne("AlviLin.DataDomain.Common.Models.Auditing.AlviLinVersion", "Version", b1 =>
                        {
                            b1.Property<long>("WorkCycleId");

                            b1.Property<int>("Major");

                            b1.Property<int>("Minor");

                            b1.ToTable("WorkCycles");

                            b1.HasOne("AlviLin.DataDomain.Common.Models.WorkCycle")
                                .WithOne("Version")
                                .HasForeignKey("AlviLin.DataDomain.Common.Models.Auditing.AlviLinVersion", "WorkCycleId")
                                .OnDelete(DeleteBehavior.Cascade);
                        });
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.WorkCycleStatus", b =>
                {
                    // The status side has no navigation to its cycle; WorkCycle.WorkCycleStatuses
                    // is the only way across.
                    b.HasOne("AlviLin.DataDomain.Common.Models.WorkCycle")
                        .WithMany("WorkCycleStatuses")
                        .HasForeignKey("WorkCycleId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.WorkCycleTransition", b =>
                {
                    // Only the source status of a transition is linked: its Transitions collection
                    // lists the moves out of it, and the cascade removes them with it.
                    b.HasOne("AlviLin.DataDomain.Common.Models.WorkCycleStatus", "WorkCycleStatus")
                        .WithMany("Transitions")
                        .HasForeignKey("WorkCycleStatusId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Workflow", b =>
                {
                    // The workflow's WorkCycle is optional and one-way; WorkCycle keeps no list of
                    // workflows.
                    b.HasOne("AlviLin.DataDomain.Common.Models.WorkCycle", "Workcycle")
                        .WithMany()
                        .HasForeignKey("WorkcycleId");

                    // Workflow's Version is the owned Major and Minor pair, held in Workflows.
                    b.OwnsOne("AlviLin.DataDomain.Common.Models.Auditing.AlviLinVersion", "Version", b1 =>
                        {
                            b1.Property<long>("WorkflowId");

                            b1.Property<int>("Major");

                            b1.Property<int>("Minor");

                            b1.ToTable("Workflows");

                            b1.HasOne("AlviLin.DataDomain.Common.Models.Workflow")
                                .WithOne("Version")
                                .HasForeignKey("AlviLin.DataDomain.Common.Models.Auditing.AlviLinVersion", "WorkflowId")
                                .OnDelete(DeleteBehavior.Cascade);
                        });
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.WorkflowItemWorkCycleStatus", b =>
                {
                    // Cascades on both sides remove a link whenever its status or its workflow
                    // item is deleted.
                    b.HasOne("AlviLin.DataDomain.Common.Models.WorkCycleStatus", "WorkCycleStatus")
                        .WithMany("WorkflowItemWorkCycleStatuses")
                        .HasForeignKey("WorkCycleStatusId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("AlviLin.DataDomain.Common.Models.Abstract.WorkflowItem", "WorkflowItem")
                        .WithMany("WorkflowItemWorkCycleStatuses")
                        .HasForeignKey("WorkflowItemId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.WorkflowTaskItem", b =>
                {
                    // DisplayedControlType and ReportTemplate are one-way links, so ControlType
                    // and ReportTemplate rows keep no list of the task items that use them.
                    b.HasOne("AlviLin.DataDomain.Common.Models.ControlType", "DisplayedControlType")
                        .WithMany()
                        .HasForeignKey("DisplayedControlTypeId");

                    b.HasOne("AlviLin.DataDomain.Common.Models.ReportTemplate", "ReportTemplate")
                        .WithMany()
                        .HasForeignKey("ReportTemplateId");

                    // ValidValueList.WorkflowTaskItemItems lists the task items that use a list;
                    // they are not deleted with the list.
                    b.HasOne("AlviLin.DataDomain.Common.Models.ValidValueList", "ValidValueList")
                        .WithMany("WorkflowTaskItemItems")
                        .HasForeignKey("ValidValueListId");

                    // WorkflowItem.WorkflowTaskItems lists the task items of a workflow item
                    // through this optional key.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Abstract.WorkflowItem", "WorkflowItem")
                        .WithMany("WorkflowTaskItems")
                        .HasForeignKey("WorkflowItemId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.WorkflowTaskRule", b =>
                {
                    // Deleting a WorkflowTask deletes its rules, and through the action cascade
                    // the rules' actions as well.
                    b.HasOne("AlviLin.DataDomain.Common.Models.WorkflowTask", "WorkflowTask")
                        .WithMany("WorkflowTaskRules")
                        .HasForeignKey("WorkflowTask_Id")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Workstream", b =>
                {
                    // Workflow.Workstreams is filled from this optional key.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Workflow", "Workflow")
                        .WithMany("Workstreams")
                        .HasForeignKey("WorkflowId");

                    // The contact link targets the OrganisationContact subtype, through its Guid
                    // key.
                    b.HasOne("AlviLin.DataDomain.Common.Models.OrganisationContact", "WorkstreamContact")
                        .WithMany()
                        .HasForeignKey("WorkstreamContactId");

                    b.HasOne("AlviLin.DataDomain.Common.Models.Organisation", "WorkstreamOrganisation")
                        .WithMany()
                        .HasForeignKey("WorkstreamOrganisationId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.WorkstreamAttribute", b =>
                {
                    // Workstream.WorkstreamAttributes is filled from this optional key.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Workstream", "Workstream")
                        .WithMany("WorkstreamAttributes")
                        .HasForeignKey("WorkstreamId");
                });

            // Role claims point at the base IdentityRole, so claims on AlviLinRole rows work
            // through the shared role table.
            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityRoleClaim<string>", b =>
                {
                    // Deleting a role deletes its claims.
                    b.HasOne("Microsoft.AspNetCore.Identity.IdentityRole")
                        .WithMany()
                        .HasForeignKey("RoleId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserClaim<string>", b =>
                {
                    // Deleting a user deletes the user's claims here, and the user's logins,
                    // Identity role links and tokens through the cascades in the blocks that
                    // follow.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Identity.AlviLinUser")
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserLogin<string>", b =>
                {
                    b.HasOne("AlviLin.DataDomain.Common.Models.Identity.AlviLinUser")
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserRole<string>", b =>
                {
                    // Links in AspNetUserRoles cascade from both the role and the user.
                    b.HasOne("Microsoft.AspNetCore.Identity.IdentityRole")
                        .WithMany()
                        .HasForeignKey("RoleId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("AlviLin.DataDomain.Common.Models.Identity.AlviLinUser")
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserToken<string>", b =>
                {
                    b.HasOne("AlviLin.DataDomain.Common.Models.Identity.AlviLinUser")
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.JobModels.JobContact", b =>
                {
                    // Job.JobContacts is filled from this optional key; contacts are not deleted
                    // with their job.
                    b.HasOne("AlviLin.DataDomain.Common.Models.JobModels.Job", "Job")
                        .WithMany("JobContacts")
                        .HasForeignKey("JobId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.OrganisationContact", b =>
                {
                    // Organisation.OrganisationContacts is filled from this optional key.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Organisation", "Organisation")
                        .WithMany("OrganisationContacts")
                        .HasForeignKey("OrganisationId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.AssetLocation", b =>
                {
                    // Asset keeps no collection of its locations.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Asset", "Asset")
                        .WithMany()
                        .HasForeignKey("AssetId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.JobModels.JobLocation", b =>
                {
                    // Job.JobLocations is filled from JobId, and the link to LocationRegister is
                    // one-way and does not cascade.
                    b.HasOne("AlviLin.DataDomain.Common.Models.JobModels.Job", "Job")
                        .WithMany("JobLocations")
                        .HasForeignKey("JobId");

                    b.HasOne("AlviLin.DataDomain.Common.Models.LocationRegister", "LocationRegister")
                        .WithMany()
                        .HasForeignKey("LocationRegisterId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.OrganisationLocation", b =>
                {
                    // Organisation.OrganisationLocations is filled from this optional key.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Organisation", "Organisation")
                        .WithMany("OrganisationLocations")
                        .HasForeignKey("OrganisationId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.WorkflowTask", b =>
                {
                    // WorkflowTaskSet.Tasks lists the tasks inside a set; both ends are
                    // WorkflowItem rows, and the link does not cascade.
                    b.HasOne("AlviLin.DataDomain.Common.Models.WorkflowTaskSet", "WorkflowTaskSet")
                        .WithMany("Tasks")
                        .HasForeignKey("WorkflowTaskSetId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.RuleActions.AddWorkflowTaskRuleAction", b =>
                {
                    // The item to add may be any WorkflowItem subtype, and the relationship has no
                    // inverse.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Abstract.WorkflowItem", "WorkflowItemToAdd")
                        .WithMany()
                        .HasForeignKey("WorkflowItemToAddId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.RuleActions.DeleteWorkflowTaskRuleAction", b =>
                {
                    // The item to delete works the same way: any WorkflowItem subtype, with no
                    // inverse.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Abstract.WorkflowItem", "WorkflowItemToDelete")
                        .WithMany()
                        .HasForeignKey("WorkflowItemToDeleteId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.RuleActions.PopulateWorkflowTaskRuleAction", b =>
                {
                    // The four links from a populate action are optional and one-way, two to
                    // AssetTypes and two to PrePopulationAttributes.
                    b.HasOne("AlviLin.DataDomain.Common.Models.AssetType", "SourceAssetType")
                        .WithMany()
                        .HasForeignKey("SourceAssetTypeId");

                    b.HasOne("AlviLin.DataDomain.Common.Models.PrePopulationAttribute", "SourceAttribute")
                        .WithMany()
                        .HasForeignKey("SourceAttributeId");

                    b.HasOne("AlviLin.DataDomain.Common.Models.AssetType", "TargetAssetType")
                        .WithMany()
                        .HasForeignKey("TargetAssetTypeId");

                    b.HasOne("AlviLin.DataDomain.Common.Models.PrePopulationAttribute", "TargetAttribute")
                        .WithMany()
                        .HasForeignKey("TargetAttributeId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.RuleActions.ToggleVisibilityWorkflowTaskRuleAction", b =>
                {
                    // The toggle action's two source links use its prefixed columns and are
                    // one-way.
                    b.HasOne("AlviLin.DataDomain.Common.Models.AssetType", "SourceAssetType")
                        .WithMany()
                        .HasForeignKey("SourceAssetTypeId");

                    b.HasOne("AlviLin.DataDomain.Common.Models.PrePopulationAttribute", "SourceAttribute")
                        .WithMany()
                        .HasForeignKey("SourceAttributeId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.JobModels.JobTask", b =>
                {
                    // JobTaskSet.JobTasks lists the tasks inside a set; Status is a one-way link
                    // to a WorkCycleStatus, separate from the job's CurrentStatus.
                    b.HasOne("AlviLin.DataDomain.Common.Models.JobModels.JobTaskSet", "JobTaskSet")
                        .WithMany("JobTasks")
                        .HasForeignKey("JobTaskSetId");

                    b.HasOne("AlviLin.DataDomain.Common.Models.WorkCycleStatus", "Status")
                        .WithMany()
                        .HasForeignKey("StatusId");
                });
#pragma warning restore 612, 618
        }
    }
}
