/*
 * Declares, through EF Core's ModelBuilder, the full entity model that the Initial migration
 * targets. A first pass registers each entity by its type-name string with its properties, key,
 * indexes, table name and discriminator value; derived types follow their bases through
 * HasBaseType. A second pass reopens entities by the same name strings to add HasOne/WithMany
 * relationships, delete behaviours and OwnsOne value objects. Every name used in the second pass
 * must match a name registered in the first. Seed rows for control types, the default group and
 * the roles are attached with HasData, so they are part of the model and are compared like any
 * schema change.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace AlviLin.DataDomain.DeviceDb.Migrations
{
    public partial class Initial : Migration
    {
        /// <summary>
        /// This snapshot is the model EF Core compares the current DbContext against when it builds
        /// the next migration. Any change here shifts what later migrations will emit, so it must
        /// match the schema these migrations actually create.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // This annotation records the EF Core tooling that wrote the snapshot. EF Core uses it
            // only as metadata, and it has no effect on the schema.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.1.2-rtm-30932");

            // Contact is the root of a discriminator hierarchy. JobContact and OrganisationContact
            // are declared as derived types further down. Which subtype a row loads as is decided
            // only by the Discriminator value.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Abstract.Contact", b =>
                {
                    // A Guid key marked ValueGeneratedOnAdd. When a Contact is added with Id still
                    // Guid.Empty, EF Core assigns a new Guid on the client before the insert, so
                    // the key is known before the row reaches the database. JobContact and
                    // OrganisationContact rows use this same key, and
                    // Workstream.WorkstreamContactId points at it.
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    // Active is a non-nullable bool. A contact saved without setting it stores
                    // false, the CLR default, rather than null.
                    b.Property<bool>("Active");

                    b.Property<string>("ContactDescription")
                        .HasMaxLength(1000);

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    // CreatedTime and ModifiedTime are non-nullable DateTime columns, so an unset
                    // time is stored as DateTime.MinValue rather than null. The same four audit
                    // columns recur on most entities here, with CreatedBy and ModifiedBy capped at
                    // 256 characters.
                    b.Property<DateTime>("CreatedTime");

                    // The Discriminator column is required. A row with no discriminator value
                    // cannot be mapped back to any type in the hierarchy.
                    b.Property<string>("Discriminator")
                        .IsRequired();

                    // Contact emails are capped at 100 characters, while AlviLinUser.Email allows
                    // 256. A value moved from a user to a contact has to fit the smaller declared
                    // size.
                    b.Property<string>("Email")
                        .HasMaxLength(100);

                    // FirstName is the only required name part of a contact. LastName and
                    // MiddleName may be null.
                    b.Property<string>("FirstName")
                        .IsRequired()
                        .HasMaxLength(50);

                    // FullName is a stored column of its own. The schema does not compute it from
                    // FirstName, MiddleName and LastName, so whatever writes contacts has to keep
                    // it in step with the parts.
                    b.Property<string>("FullName")
                        .HasMaxLength(150);

                    // IsDeleted is a plain bool column. Setting it leaves the row in the table,
                    // unlike the cascading deletes configured in the relationship pass, which
                    // remove rows.
                    b.Property<bool>("IsDeleted");

                    b.Property<string>("LastName")
                        .HasMaxLength(50);

                    b.Property<string>("MiddleName")
                        .HasMaxLength(50);

                    // MobileNumber and PhoneNumber each allow 150 characters. Neither has a format
                    // constraint, so any text up to that size is accepted.
                    b.Property<string>("MobileNumber")
                        .HasMaxLength(150);

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    b.Property<string>("PhoneNumber")
                        .HasMaxLength(150);

                    // Type is optional here and capped at 50 characters. On Media,
                    // InputValidationRule and WorkflowTaskRuleAction the Type column with the same
                    // cap is required.
                    b.Property<string>("Type")
                        .HasMaxLength(50);

                    // The key is the single Id column. JobContact and OrganisationContact declare
                    // no key of their own and inherit this one through HasBaseType.
                    b.HasKey("Id");

                    b.ToTable("Contact");

                    // "Contact" is the discriminator value for plain contacts. Renaming it without
                    // migrating existing rows leaves those rows unreadable as this type.
                    b.HasDiscriminator<string>("Discriminator").HasValue("Contact");
                });

            // InputValidationRule is the base of the validation-rule hierarchy. Its subtypes add
            // only columns such as MaxLength, MinLength or RegExFormat.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Abstract.InputValidationRule", b =>
                {
                    // A long key marked ValueGeneratedOnAdd is left to the database. A rule added
                    // with Id 0 gets its value on insert, and EF Core reads the generated value
                    // back into the entity.
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    // Each validation-rule subtype sets its own value for this column. For
                    // example, a row whose Discriminator is "MaxLengthValidationRule" loads back
                    // as MaxLengthValidationRule, and a row holding "InputValidationRule" loads as
                    // the base type.
                    b.Property<string>("Discriminator")
                        .IsRequired();

                    b.Property<bool>("IsDeleted");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    // Type is required on validation rules. Saving a rule with a null Type fails
                    // at the database, because the column is declared non-nullable.
                    b.Property<string>("Type")
                        .IsRequired()
                        .HasMaxLength(50);

                    // ValidationMessage is required and capped at 500 characters. Saving a rule
                    // with a null message fails at the database, because the column is declared
                    // non-nullable.
                    b.Property<string>("ValidationMessage")
                        .IsRequired()
                        .HasMaxLength(500);

                    // ValidationMode is an int. A maximum length on a numeric property has no
                    // effect on the stored value.
                    b.Property<int>("ValidationMode")
                        .HasMaxLength(50);

                    // A nullable key makes the link to WorkflowTaskItem optional. A rule may exist
                    // with no owning task item.
                    b.Property<long?>("WorkflowTaskItemId");

                    b.HasKey("Id");

                    // This index backs the WorkflowTaskItemId foreign key declared in the
                    // relationship pass. Loading a task item's ValidateRules collection can look
                    // rows up by it.
                    b.HasIndex("WorkflowTaskItemId");

                    b.ToTable("InputValidationRules");

                    // "InputValidationRule" is the base discriminator value. Each subtype below
                    // registers its own value, and rows are loaded by that value.
                    b.HasDiscriminator<string>("Discriminator").HasValue("InputValidationRule");
                });

            // Location is the base for AssetLocation, JobLocation and OrganisationLocation. All of
            // them share its address columns and its owned GPS point.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Abstract.Location", b =>
                {
                    // Location keys are client-generated Guids in the same way as Contact.
                    // AssetLocation, JobLocation and OrganisationLocation rows inherit this key.
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    // Address parts are separate optional strings. Each is capped at 50
                    // characters, except StreetNo at 15 and PostCode at 10, while LocationRegister
                    // holds similar parts with caps of mostly 100.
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

                    // LocationDescription allows up to 1000 characters, twice the 500 that
                    // LocationRegister and LocationVersion allow for their column of the same
                    // name.
                    b.Property<string>("LocationDescription")
                        .HasMaxLength(1000);

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    // Only 10 characters are allowed for PostCode here, while LocationRegister
                    // allows 25. Copying a register post code into a location can exceed this
                    // limit.
                    b.Property<string>("PostCode")
                        .HasMaxLength(10);

                    b.Property<string>("State")
                        .HasMaxLength(50);

                    b.Property<string>("StreetName")
                        .HasMaxLength(50);

                    b.Property<string>("StreetNo")
                        .HasMaxLength(15);

                    b.Property<string>("Suburb")
                        .HasMaxLength(50);

                    b.Property<string>("Type")
                        .HasMaxLength(50);

                    // The key is Id alone. The owned GPS point added in the relationship pass uses
                    // this same value as its own key.
                    b.HasKey("Id");

                    b.ToTable("Location");

                    // "Location" is the discriminator value for plain locations. Rows of the three
                    // derived location types store their own names here and load as those types.
                    b.HasDiscriminator<string>("Discriminator").HasValue("Location");
                });

            // Media rows are stored under the table name Attachments, not Media. The File, Image
            // and Video subtypes are told apart by the discriminator.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Abstract.Media", b =>
                {
                    // Media keys are client-generated Guids, like those of jobs, job items and
                    // task notes, which may all own attachments.
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<string>("Discriminator")
                        .IsRequired();

                    b.Property<bool>("IsDeleted");

                    // Media may hang off a job, a job item or a task note. Each link is optional,
                    // so any combination of the three keys may be null.
                    b.Property<Guid?>("JobId");

                    b.Property<Guid?>("JobItemId");

                    b.Property<Guid?>("JobTaskNoteId");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    // Name is required and capped at 100 characters, and Type is also required. An
                    // attachment therefore cannot be saved without both.
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(100);

                    b.Property<string>("Type")
                        .IsRequired()
                        .HasMaxLength(50);

                    // Url is optional and capped at 1000 characters. A media row may exist with no
                    // Url stored.
                    b.Property<string>("Url")
                        .HasMaxLength(1000);

                    b.HasKey("Id");

                    // One index is declared per optional parent key. Each parent's Attachments
                    // collection is loaded by filtering this table on that key.
                    b.HasIndex("JobId");

                    b.HasIndex("JobItemId");

                    b.HasIndex("JobTaskNoteId");

                    // The table name differs from the entity name. Raw SQL must use "Attachments".
                    b.ToTable("Attachments");

                    // "Media" is the base discriminator value. File, Image and Video rows store
                    // "File", "Image" and "Video" and load as those subtypes.
                    b.HasDiscriminator<string>("Discriminator").HasValue("Media");
                });

            // WorkflowItem is the base for WorkflowTask, WorkflowTaskSet, WorkflowBulkTask and
            // WorkflowCustomTask.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Abstract.WorkflowItem", b =>
                {
                    // WorkflowItem keys are long values assigned by the database on insert.
                    // JobItem.WorkflowItem_Id, WorkflowTaskItem.WorkflowItemId and the add and
                    // delete rule actions all hold this type of key.
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    // AssetTypeFilterId optionally ties a workflow item to one AssetType through
                    // the AssetTypeFilter navigation set up later. A null value means no asset
                    // type is linked.
                    b.Property<long?>("AssetTypeFilterId");

                    // CanAppend, IsDefault and IsRepeated are independent non-nullable bools. An
                    // item saved without setting them stores false for each.
                    b.Property<bool>("CanAppend");

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<string>("Description")
                        .HasMaxLength(1000);

                    b.Property<string>("Discriminator")
                        .IsRequired();

                    b.Property<bool>("IsDefault");

                    b.Property<bool>("IsDeleted");

                    b.Property<bool>("IsRepeated");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    b.Property<string>("Name")
                        .HasMaxLength(100);

                    // Sequence is a plain int with no uniqueness constraint. Ordering among a
                    // workflow's items depends on the values written, and duplicates are allowed
                    // by the schema.
                    b.Property<int>("Sequence");

                    // TaskKey is optional and has no uniqueness rule. JobItem.TaskKey has the same
                    // 50-character cap.
                    b.Property<string>("TaskKey")
                        .HasMaxLength(50);

                    // WorkflowId is a non-nullable long, so every workflow item must belong to a
                    // workflow. Items are removed along with it by the cascade configured below.
                    b.Property<long>("WorkflowId");

                    // Every item in the hierarchy, whatever its subtype, is identified by this
                    // single Id.
                    b.HasKey("Id");

                    b.HasIndex("AssetTypeFilterId");

                    // This index serves the cascade from Workflow. Deleting a workflow finds its
                    // items through WorkflowId.
                    b.HasIndex("WorkflowId");

                    b.ToTable("WorkflowItem");

                    // "WorkflowItem" is the base discriminator value. WorkflowTask,
                    // WorkflowTaskSet, WorkflowBulkTask and WorkflowCustomTask each store their
                    // own name.
                    b.HasDiscriminator<string>("Discriminator").HasValue("WorkflowItem");
                });

            // WorkflowTaskRuleAction is the base for the add, delete, hide, show, populate,
            // toggle, change-status and change-assignee actions.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Abstract.WorkflowTaskRuleAction", b =>
                {
                    // Rule action keys are long values assigned by the database. The eight action
                    // subtypes share this key.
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

                    // Type is required on every rule action, whatever its subtype, and is capped
                    // at 50 characters.
                    b.Property<string>("Type")
                        .IsRequired()
                        .HasMaxLength(50);

                    // Every action must belong to a rule. A non-nullable key with cascade means
                    // deleting a rule deletes its actions.
                    b.Property<long>("WorkflowTaskRuleId");

                    b.HasKey("Id");

                    // This index serves the required WorkflowTaskRuleId key. Both loading a rule's
                    // Actions and the cascade from a deleted rule look actions up by it.
                    b.HasIndex("WorkflowTaskRuleId");

                    b.ToTable("WorkflowTaskRuleActions");

                    b.HasDiscriminator<string>("Discriminator").HasValue("WorkflowTaskRuleAction");
                });

            // Asset uses a Guid key, so rows can be created on the device without a
            // server-assigned id.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Asset", b =>
                {
                    // Asset keys are client-generated Guids. A new Guid is assigned on add when
                    // the Id is still Guid.Empty.
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    // AssetTypeId is optional, so an asset may exist with no type. The link is set
                    // up as AssetType in the relationship pass.
                    b.Property<long?>("AssetTypeId");

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<bool>("IsDeleted");

                    // JobId optionally attaches an asset to a job. It feeds the Job.JobAssets
                    // collection declared later.
                    b.Property<Guid?>("JobId");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    // ParentAssetId makes assets a tree. The schema does not stop a cycle, such as
                    // an asset being its own ancestor.
                    b.Property<Guid?>("ParentAssetId");

                    b.HasKey("Id");

                    // The three indexes match the three optional foreign keys: type, job and
                    // parent asset.
                    b.HasIndex("AssetTypeId");

                    b.HasIndex("JobId");

                    b.HasIndex("ParentAssetId");

                    b.ToTable("Assets");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.AssetAttribute", b =>
                {
                    // AssetAttribute keys are Guids, like the assets they belong to, while
                    // AssetTypeAttribute keys are longs.
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    // AssetId is optional. An attribute row with a null AssetId belongs to no
                    // asset.
                    b.Property<Guid?>("AssetId");

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<bool>("IsDeleted");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    // Name, Type and Value are capped at 50, 32 and 1000 characters.
                    // AssetTypeAttribute, GlobalAttribute, PrePopulationAttribute and
                    // WorkstreamAttribute use the same three caps, while JobAttribute leaves all
                    // three unbounded.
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

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.AssetType", b =>
                {
                    // AssetType keys are long values assigned by the database. Asset.AssetTypeId,
                    // WorkflowItem.AssetTypeFilterId and the populate and toggle actions refer to
                    // them.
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

                    // Name is required and capped at 50 characters. No uniqueness rule applies, so
                    // two asset types may share a name.
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50);

                    // ParentAssetTypeId forms a self-referencing hierarchy of asset types, and the
                    // root types have null here.
                    b.Property<long?>("ParentAssetTypeId");

                    b.HasKey("Id");

                    // This index serves lookups of child types through ParentAssetTypeId, which
                    // back the ChildAssetTypes collection.
                    b.HasIndex("ParentAssetTypeId");

                    b.ToTable("AssetTypes");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.AssetTypeAttribute", b =>
                {
                    // AssetTypeAttribute uses a long key. AssetAttribute, its counterpart for
                    // assets, uses a Guid.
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

            // The entity name is AttachmentTypeTemplate, but its table is
            // GlobalAttachmentTypeTemplates.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.AttachmentTypeTemplate", b =>
                {
                    // AttachmentTypeTemplate keys are long values assigned by the database. Unlike
                    // most entities here, it has no IsDeleted column.
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    // Name is required and capped at 50 characters. Type is optional.
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<string>("Type")
                        .HasMaxLength(50);

                    // This key refers to WorkflowTask, a derived workflow item. It therefore
                    // points at a row of the WorkflowItem hierarchy.
                    b.Property<long?>("WorkflowTaskId");

                    b.HasKey("Id");

                    // WorkflowTaskId is indexed because it backs the Attachments collection on
                    // WorkflowTask, declared in the relationship pass.
                    b.HasIndex("WorkflowTaskId");

                    b.ToTable("GlobalAttachmentTypeTemplates");
                });

            // Job history events use a long identity key while jobs use Guids. JobId is required
            // here and cascades on job delete.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Auditing.JobHistoryEvent", b =>
                {
                    // Events get long keys assigned by the database on insert. This differs from
                    // the Guid keys of the jobs they refer to.
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    // Data has no length limit. Its format is not constrained by the schema.
                    b.Property<string>("Data");

                    // EventSource and EventType are stored as plain ints. Their meanings are not
                    // defined in this schema.
                    b.Property<int>("EventSource");

                    b.Property<int>("EventType");

                    b.Property<Guid>("JobId");

                    // JobItemId is a nullable Guid with no relationship declared for it. The
                    // database does not check it against JobItems, and deleting a job item leaves
                    // the value in place.
                    b.Property<Guid?>("JobItemId");

                    // JobTaskState is nullable, so events that do not concern a task state can
                    // leave it empty.
                    b.Property<int?>("JobTaskState");

                    // OfflineId is a nullable Guid kept apart from the identity key. It allows an
                    // event to carry an id assigned before it reached the store.
                    b.Property<Guid?>("OfflineId");

                    // Timestamp is non-nullable, so an event saved without one stores
                    // DateTime.MinValue.
                    b.Property<DateTime>("Timestamp");

                    // UserId is a Guid with no relationship declared. AlviLinUser keys are
                    // strings, so this column is not checked against AspNetUsers.
                    b.Property<Guid>("UserId");

                    // VersionInfo has no length limit here. UserActivityLog.VersionInfo is capped
                    // at 50 characters.
                    b.Property<string>("VersionInfo");

                    b.HasKey("Id");

                    // This index serves both the JobHistoryEvents collection on Job and the
                    // cascade that removes events when a job is deleted.
                    b.HasIndex("JobId");

                    // Events are stored in a table named JobHistory, not after the entity name.
                    b.ToTable("JobHistory");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.ControlType", b =>
                {
                    // ControlType keys are long values. The seeded rows supply Ids 1 to 18
                    // explicitly, instead of leaving them to the database.
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<bool>("IsDeleted");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    // Name is required for every control type, and the seeded rows all supply it.
                    // A seeded name such as "TimePicker 12hr" contains a space, because only the
                    // 50-character cap applies.
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50);

                    // The seed rows give Id, Name, IsDeleted and the two timestamps. CreatedBy and
                    // ModifiedBy are left out, so the seeded rows hold null there.
                    b.HasKey("Id");

                    b.ToTable("ControlTypes");

                    // These control types are seed data with fixed ids 1 to 18. Task items refer
                    // to them through DisplayedControlTypeId. Changing an id, a name or a
                    // timestamp here makes the next migration emit updates or deletes of these
                    // rows. The DateTime(1,1,1) values are the default DateTime, used because seed
                    // rows carry no real creation time.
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
                    // DataRestriction uses an int key, unlike most other tables, so
                    // AlviLinGroup.DataRestrictionId is an int? to match.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    // ClaimType and ClaimValue are unbounded optional strings. Nothing in this
                    // schema ties them to the AspNetUserClaims or AspNetRoleClaims tables.
                    b.Property<string>("ClaimType");

                    b.Property<string>("ClaimValue");

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    b.Property<string>("Name");

                    // The int key is the target of AlviLinGroup.DataRestrictionId. One restriction
                    // may be shared by many groups through the AlviLinGroups collection.
                    b.HasKey("Id");

                    b.ToTable("DataRestriction");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.DeviceProfile", b =>
                {
                    // DeviceProfile keys are long values assigned by the database. No other table
                    // in this model refers to them.
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    // AppSettings and Views are required strings with no length limit. Their
                    // format is not constrained by the schema.
                    b.Property<string>("AppSettings")
                        .IsRequired();

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<string>("Description")
                        .HasMaxLength(500);

                    // Groups is an optional unbounded string. It is not a foreign key, so the
                    // database does not check its contents against AlviLinGroups.
                    b.Property<string>("Groups");

                    // IsDefault carries no uniqueness rule. The schema allows several profiles to
                    // be marked default at once.
                    b.Property<bool>("IsDefault");

                    b.Property<bool>("IsDeleted");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    // Name is required and capped at 50 characters. Description is optional and
                    // capped at 500.
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<string>("Views")
                        .IsRequired();

                    b.HasKey("Id");

                    b.ToTable("DeviceProfiles");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Geocode.GeocodeReliabilityMatrix", b =>
                {
                    // This entity has no audit or IsDeleted columns, only Id, Category, Name and
                    // Rate.
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Category")
                        .HasMaxLength(100);

                    b.Property<string>("Name")
                        .HasMaxLength(100);

                    // Rate is a single-precision float.
                    b.Property<float>("Rate");

                    b.HasKey("Id");

                    b.ToTable("GeocodeReliabilityMatrices");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.GlobalAttribute", b =>
                {
                    // GlobalAttribute has no foreign keys and no relationships in this model.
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

            // AlviLinEntityType and Flags are stored as long values whose meaning is not defined
            // in this schema. Only AlviLinGroupId is tied to another table.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Identity.AlviLinEntityGroup", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    // AlviLinEntityId is a long with no relationship declared. The database does
                    // not check which row, if any, it refers to.
                    b.Property<long>("AlviLinEntityId");

                    b.Property<long>("AlviLinEntityType");

                    // AlviLinGroupId is a non-nullable long, so each entity-group row must name a
                    // group. That makes the cascade configured later apply.
                    b.Property<long>("AlviLinGroupId");

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    // Flags is a non-nullable long. A row saved without setting it stores 0.
                    b.Property<long>("Flags");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    b.HasKey("Id");

                    // This index serves the AlviLinEntityGroups collection on AlviLinGroup and the
                    // cascade from a deleted group.
                    b.HasIndex("AlviLinGroupId");

                    b.ToTable("AlviLinEntityGroup");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Identity.AlviLinGroup", b =>
                {
                    // AlviLinGroup keys are long values. The seeded default group takes Id 1
                    // explicitly.
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    // AttachmentTypeTemplateId is optional. It places the group in a template's
                    // SecurityOptions collection, declared in the relationship pass.
                    b.Property<long?>("AttachmentTypeTemplateId");

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    // DataRestrictionId is an int?, matching DataRestriction's int key. A null
                    // value means the group has no restriction, as with the seeded default group.
                    b.Property<int?>("DataRestrictionId");

                    b.Property<string>("Description")
                        .HasMaxLength(1000);

                    b.Property<bool>("IsDeleted");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    // Name is required and capped at 50 characters. The seeded group uses "Default
                    // Group" for both Name and Description.
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.HasKey("Id");

                    // One index is declared for each optional foreign key on the group.
                    b.HasIndex("AttachmentTypeTemplateId");

                    b.HasIndex("DataRestrictionId");

                    b.ToTable("AlviLinGroups");

                    // A single group with id 1 is seeded, with no data restriction. Changing the id
                    // changes seeded data in the next migration.
                    b.HasData(
                        new { Id = 1L, CreatedTime = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), Description = "Default Group", IsDeleted = false, ModifiedTime = new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), Name = "Default Group" }
                    );
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Identity.AlviLinUser", b =>
                {
                    // User ids are strings, as ASP.NET Core Identity uses by default. Every table
                    // that refers to a user therefore holds a string key.
                    b.Property<string>("Id")
                        .ValueGeneratedOnAdd();

                    // AccessFailedCount is a plain int counter. ASP.NET Core Identity increments
                    // it on failed sign-ins and resets it on success.
                    b.Property<int>("AccessFailedCount");

                    // ConcurrencyStamp is a concurrency token. An update whose stamp no longer
                    // matches the stored one fails with a concurrency exception instead of
                    // overwriting.
                    b.Property<string>("ConcurrencyStamp")
                        .IsConcurrencyToken();

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<string>("Description")
                        .HasMaxLength(1000);

                    b.Property<string>("Email")
                        .HasMaxLength(256);

                    // EmailConfirmed and PhoneNumberConfirmed are non-nullable bools. New users
                    // store false until they are set.
                    b.Property<bool>("EmailConfirmed");

                    b.Property<string>("FirstName")
                        .HasMaxLength(50);

                    b.Property<string>("ImageUrl")
                        .HasMaxLength(500);

                    b.Property<bool>("IsActive");

                    b.Property<bool>("IsDeleted");

                    // LastLocationTimeStamp is a nullable DateTime beside the owned LastLocation
                    // point. A null value means no time is stored.
                    b.Property<DateTime?>("LastLocationTimeStamp");

                    b.Property<string>("LastName")
                        .HasMaxLength(50);

                    b.Property<bool>("LockoutEnabled");

                    // LockoutEnd is a nullable DateTimeOffset, so it keeps its offset. Identity
                    // treats a user as locked out while LockoutEnabled is true and LockoutEnd lies
                    // in the future.
                    b.Property<DateTimeOffset?>("LockoutEnd");

                    b.Property<string>("MobileNumber")
                        .HasMaxLength(150);

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    // NormalizedEmail and NormalizedUserName hold the values Identity compares on
                    // lookup. Identity fills them through its lookup normalizer when a user is
                    // saved.
                    b.Property<string>("NormalizedEmail")
                        .HasMaxLength(256);

                    b.Property<string>("NormalizedUserName")
                        .HasMaxLength(256);

                    // PasswordHash is unbounded and optional. A user with a null hash has no
                    // password stored.
                    b.Property<string>("PasswordHash");

                    // PhoneNumber has no length limit, while MobileNumber beside it is capped at
                    // 150 characters.
                    b.Property<string>("PhoneNumber");

                    b.Property<bool>("PhoneNumberConfirmed");

                    // SecurityStamp is unbounded and optional. Identity replaces it when a user's
                    // credentials change.
                    b.Property<string>("SecurityStamp");

                    b.Property<bool>("TwoFactorEnabled");

                    // UserName is capped at 256 characters, the same as NormalizedUserName, which
                    // is derived from it.
                    b.Property<string>("UserName")
                        .HasMaxLength(256);

                    // The string Id is the target of the user foreign keys on claims, logins,
                    // tokens, user roles and group memberships.
                    b.HasKey("Id");

                    // Email carries a unique index. SQLite treats each NULL as distinct, so many
                    // users may have no email, but two users cannot share the same non-null email.
                    b.HasIndex("Email")
                        .IsUnique();

                    // The index on NormalizedEmail is not unique. Uniqueness of emails comes from
                    // the Email index above.
                    b.HasIndex("NormalizedEmail")
                        .HasName("EmailIndex");

                    // Normalized user names must be unique, and this index is what Identity looks
                    // names up by.
                    b.HasIndex("NormalizedUserName")
                        .IsUnique()
                        .HasName("UserNameIndex");

                    // Users live in the AspNetUsers table that Identity's own stores expect.
                    b.ToTable("AspNetUsers");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Identity.AlviLinUserGroup", b =>
                {
                    // AlviLinUserGroup is a pure join table. Its composite key allows a user to be
                    // in a given group only once.
                    b.Property<string>("AlviLinUserId");

                    // AlviLinGroupId is the second part of the composite key. With AlviLinUserId,
                    // it makes up the whole key.
                    b.Property<long>("AlviLinGroupId");

                    b.HasKey("AlviLinUserId", "AlviLinGroupId");

                    // Only AlviLinGroupId gets its own index. AlviLinUserId is the leading column
                    // of the composite key, which already serves lookups by user.
                    b.HasIndex("AlviLinGroupId");

                    b.ToTable("AlviLinUserGroups");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Identity.AlviLinUserRole", b =>
                {
                    // AlviLinUserId and AlvilinRoleId are string keys, matching the string ids of
                    // users and roles.
                    b.Property<string>("AlviLinUserId");

                    b.Property<string>("AlvilinRoleId");

                    // The key on user and role allows each role once per user. The property is
                    // spelt AlvilinRoleId, and code must use that spelling.
                    b.HasKey("AlviLinUserId", "AlvilinRoleId");

                    // The role column gets its own index, because the composite key already serves
                    // lookups by its leading user column.
                    b.HasIndex("AlvilinRoleId");

                    b.ToTable("AlviLinUserRoles");
                });

            // Jobs use Guid keys so a device can create one offline. Number is a separate long
            // with no uniqueness constraint in this schema.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.JobModels.Job", b =>
                {
                    // Job keys are client-generated Guids. Media, assets, contacts, locations,
                    // attributes, items and history events all refer to jobs by this Guid.
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    // AssignedUserId is an optional string key. It matches AlviLinUser's string Id
                    // and is tied to it in the relationship pass.
                    b.Property<string>("AssignedUserId");

                    // CreateVersion is limited to 8 characters.
                    b.Property<string>("CreateVersion")
                        .HasMaxLength(8);

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    // CurrentStatusId optionally links a job to one WorkCycleStatus.
                    // CurrentStatusModifiedTime beside it is a separate nullable column, and the
                    // schema does not keep the two in step.
                    b.Property<long?>("CurrentStatusId");

                    b.Property<DateTime?>("CurrentStatusModifiedTime");

                    b.Property<string>("Description")
                        .HasMaxLength(1000);

                    b.Property<bool>("IsDeleted");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    // Number has no index, so lookups by it scan the table.
                    b.Property<long>("Number");

                    // Outcome is capped at 150 characters. OutcomeById and OutcomeTime beside it
                    // are separate nullable columns.
                    b.Property<string>("Outcome")
                        .HasMaxLength(150);

                    b.Property<string>("OutcomeById");

                    b.Property<DateTime?>("OutcomeTime");

                    // PlannedFrom, PlannedTo, ScheduleFrom and ScheduleTo are all nullable. The
                    // schema does not check that a From value falls before its To value.
                    b.Property<DateTime?>("PlannedFrom");

                    b.Property<DateTime?>("PlannedTo");

                    // RequiredLongTerm is a non-nullable bool. JobItem, JobTaskItem and
                    // JobTaskNote carry a column of the same name.
                    b.Property<bool>("RequiredLongTerm");

                    b.Property<DateTime?>("ScheduleFrom");

                    b.Property<DateTime?>("ScheduleTo");

                    // WorkflowId and WorkstreamId are optional long keys. They link a job to a
                    // Workflow, through its Jobs collection, and to a Workstream.
                    b.Property<long?>("WorkflowId");

                    b.Property<long?>("WorkstreamId");

                    b.HasKey("Id");

                    // One index is declared for each of the five optional foreign keys on Job.
                    b.HasIndex("AssignedUserId");

                    b.HasIndex("CurrentStatusId");

                    b.HasIndex("OutcomeById");

                    b.HasIndex("WorkflowId");

                    b.HasIndex("WorkstreamId");

                    b.ToTable("Jobs");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.JobModels.JobAttribute", b =>
                {
                    // JobAttribute keys are client-generated Guids. JobId is optional, so an
                    // attribute may exist with no job.
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<bool>("IsDeleted");

                    // IsDisplayedInGrid is a non-nullable bool. Attributes saved without setting
                    // it store false.
                    b.Property<bool>("IsDisplayedInGrid");

                    b.Property<Guid?>("JobId");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    // Name, Type and Value are unbounded here, while the other attribute tables
                    // cap them at 50, 32 and 1000.
                    b.Property<string>("Name");

                    b.Property<string>("Type");

                    b.Property<string>("Value");

                    b.HasKey("Id");

                    b.HasIndex("JobId");

                    b.ToTable("JobAttributes");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.JobModels.JobItem", b =>
                {
                    // JobItem keys are Guids. JobTaskItem.JobItemId, JobTaskNote.JobItemId and
                    // Media.JobItemId point at this key.
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    // AssetId optionally ties a job item to one Asset. No back-collection is
                    // declared on Asset.
                    b.Property<Guid?>("AssetId");

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<string>("Discriminator")
                        .IsRequired();

                    // IsAdHoc is a plain non-nullable bool. Items saved without setting it store
                    // false.
                    b.Property<bool>("IsAdHoc");

                    b.Property<bool>("IsDeleted");

                    b.Property<Guid?>("JobId");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    // A job item's Name allows 500 characters, while WorkflowItem.Name allows 100.
                    b.Property<string>("Name")
                        .HasMaxLength(500);

                    b.Property<bool>("RequiredLongTerm");

                    // Sequence is a non-nullable int with no uniqueness rule, as on WorkflowItem.
                    b.Property<int>("Sequence");

                    b.Property<string>("TaskKey")
                        .HasMaxLength(50);

                    // The foreign key is named WorkflowItem_Id, with an underscore, and queries
                    // and raw SQL must use that name.
                    b.Property<long?>("WorkflowItem_Id");

                    b.HasKey("Id");

                    b.HasIndex("AssetId");

                    b.HasIndex("JobId");

                    // This index backs the optional link from a job item to the WorkflowItem
                    // hierarchy.
                    b.HasIndex("WorkflowItem_Id");

                    b.ToTable("JobItems");

                    // "JobItem" is the base discriminator. JobTask, JobTaskSet, JobBulkTask and
                    // JobCustomTask each have their own value.
                    b.HasDiscriminator<string>("Discriminator").HasValue("JobItem");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.JobModels.JobTaskItem", b =>
                {
                    // JobTaskItem keys are client-generated Guids.
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    // CompletionRequired is a non-nullable bool. Task items saved without setting
                    // it store false.
                    b.Property<bool>("CompletionRequired");

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    // DisplayedControlTypeId refers to a ControlType row. With the seed data, a
                    // value of 2 points at the row named "TextBox", and a value of 18 points at
                    // "BarcodeScanner".
                    b.Property<long?>("DisplayedControlTypeId");

                    b.Property<bool>("IsDeleted");

                    // With a database default and ValueGeneratedOnAdd, EF treats false as unset on
                    // insert and lets the database supply the default. An explicit false is
                    // therefore not sent, though the result is the same.
                    b.Property<bool>("IsHidden")
                        .ValueGeneratedOnAdd()
                        .HasDefaultValue(false);

                    // JobItemId places the task item in its job item's TaskItems collection,
                    // declared in the relationship pass.
                    b.Property<Guid?>("JobItemId");

                    b.Property<string>("Label")
                        .HasMaxLength(50);

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    b.Property<string>("Name")
                        .HasMaxLength(50);

                    // ParentVVLOptionFilter is a 50-character optional string. It is not a foreign
                    // key.
                    b.Property<string>("ParentVVLOptionFilter")
                        .HasMaxLength(50);

                    // ReportTemplateId, ValidValueListId and WorkflowTaskItemId are optional long
                    // keys. Each is tied to its table in the relationship pass.
                    b.Property<long?>("ReportTemplateId");

                    b.Property<bool>("RequiredLongTerm");

                    b.Property<int>("Sequence");

                    b.Property<string>("Suffix")
                        .HasMaxLength(50);

                    // TaskItemKey is optional and capped at 50 characters. It carries no
                    // uniqueness rule.
                    b.Property<string>("TaskItemKey")
                        .HasMaxLength(50);

                    b.Property<long?>("ValidValueListId");

                    // Value has no length limit and is a string, whatever control type captures
                    // it.
                    b.Property<string>("Value");

                    b.Property<long?>("WorkflowTaskItemId");

                    b.HasKey("Id");

                    // One index is declared for each of the five optional foreign keys.
                    b.HasIndex("DisplayedControlTypeId");

                    b.HasIndex("JobItemId");

                    b.HasIndex("ReportTemplateId");

                    b.HasIndex("ValidValueListId");

                    b.HasIndex("WorkflowTaskItemId");

                    b.ToTable("JobTaskItems");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.JobModels.JobTaskNote", b =>
                {
                    // JobTaskNote keys are Guids. Media.JobTaskNoteId refers to them for note
                    // attachments.
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<bool>("IsDeleted");

                    // JobItemId is optional and feeds the Notes collection on JobItem.
                    b.Property<Guid?>("JobItemId");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    b.Property<bool>("RequiredLongTerm");

                    // Text is capped at 1000 characters, and a note may have no text.
                    b.Property<string>("Text")
                        .HasMaxLength(1000);

                    b.HasKey("Id");

                    b.HasIndex("JobItemId");

                    b.ToTable("JobTaskNotes");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.LocationReference", b =>
                {
                    // LocationReference keys are long values assigned by the database.
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    // Every reference belongs to a register. The key is required and cascades on
                    // register delete.
                    b.Property<long>("LocationRegisterId");

                    // ReferenceType and ReferenceValue are optional strings capped at 100
                    // characters. No uniqueness rule applies to the pair.
                    b.Property<string>("ReferenceType")
                        .HasMaxLength(100);

                    b.Property<string>("ReferenceValue")
                        .HasMaxLength(100);

                    b.HasKey("Id");

                    // This index serves both the LocationReferences collection and the cascade
                    // from a deleted register.
                    b.HasIndex("LocationRegisterId");

                    b.ToTable("LocationReferences");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.LocationRegister", b =>
                {
                    // LocationRegister keys are long values. JobLocation, LocationReference and
                    // LocationVersion refer to them.
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Apartment")
                        .HasMaxLength(100);

                    b.Property<string>("BuildingName")
                        .HasMaxLength(100);

                    // Confidence and Precision are nullable floats, and null means no value was
                    // supplied.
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

                    // PostCode allows 25 characters here and in LocationVersion.
                    b.Property<string>("PostCode")
                        .HasMaxLength(25);

                    // Precision is a nullable float, matching Confidence.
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

                    // Zone is capped at 10 characters, the same as in LocationVersion.
                    b.Property<string>("Zone")
                        .HasMaxLength(10);

                    b.HasKey("Id");

                    // The register's owned GPSCoordinate point is stored in this same table.
                    b.ToTable("LocationRegisters");
                });

            // LocationVersion repeats the register's address fields. Each row keeps a copy of an
            // address alongside the register it belongs to.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.LocationVersion", b =>
                {
                    // LocationVersion keys are long values assigned by the database.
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

                    // IsPartialMatch is a nullable bool, so it can hold true, false or null.
                    b.Property<bool?>("IsPartialMatch");

                    b.Property<string>("LocationDescription")
                        .HasMaxLength(500);

                    // LocationRegisterId is a non-nullable long. Each version must name a
                    // register, which makes the cascade configured later apply.
                    b.Property<long>("LocationRegisterId");

                    // LocationSource is an int. LocationSourceTag holds free text of up to 100
                    // characters beside it.
                    b.Property<int>("LocationSource");

                    b.Property<string>("LocationSourceTag")
                        .HasMaxLength(100);

                    // LocationType, ServiceAddressType and ServiceProviderPlaceId are unbounded
                    // optional strings.
                    b.Property<string>("LocationType");

                    // Method and Operation are optional strings capped at 50 characters.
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

                    // This index serves the LocationVersions collection and the cascade from a
                    // deleted register.
                    b.HasIndex("LocationRegisterId");

                    b.ToTable("LocationVersions");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Organisation", b =>
                {
                    // Organisation keys are long values assigned by the database.
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<string>("Description")
                        .HasMaxLength(1000);

                    // IsActive and IsDeleted are separate non-nullable bools. The schema allows
                    // any combination of the two.
                    b.Property<bool>("IsActive");

                    b.Property<bool>("IsDeleted");

                    // LandscapeImageUrl and PortraitImageUrl are optional and capped at 500
                    // characters, the same as on ServiceProvider.
                    b.Property<string>("LandscapeImageUrl")
                        .HasMaxLength(500);

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    // Name is required and capped at 50 characters, with no uniqueness rule.
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<string>("PortraitImageUrl")
                        .HasMaxLength(500);

                    b.HasKey("Id");

                    b.ToTable("Organisations");
                });

            // OrganisationOrganisationType is a many-to-many join. Its composite key stops the
            // same organisation and type being paired twice.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.OrganisationOrganisationType", b =>
                {
                    // Both columns of the join key are non-nullable longs, so each pairing names
                    // both an organisation and a type.
                    b.Property<long>("OrganisationId");

                    b.Property<long>("OrganisationTypeId");

                    b.HasKey("OrganisationId", "OrganisationTypeId");

                    // Only OrganisationTypeId is indexed separately. OrganisationId leads the
                    // composite key, which already serves lookups by organisation.
                    b.HasIndex("OrganisationTypeId");

                    b.ToTable("OrganisationOrganisationTypes");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.OrganisationType", b =>
                {
                    // OrganisationType has an Active flag instead of IsDeleted.
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<bool>("Active");

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    // Name is required and capped at 50 characters.
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.HasKey("Id");

                    b.ToTable("OrganisationTypes");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.PrePopulationAttribute", b =>
                {
                    // PrePopulationAttribute has no outgoing foreign keys. The populate and toggle
                    // actions refer to it as a source or target attribute.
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

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.ReportTemplate", b =>
                {
                    // ReportTemplate has no audit or IsDeleted columns.
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Description")
                        .HasMaxLength(1000);

                    b.Property<string>("Name")
                        .HasMaxLength(100);

                    // Parameters is an unbounded optional string. Its format is not constrained by
                    // the schema.
                    b.Property<string>("Parameters");

                    b.HasKey("Id");

                    b.ToTable("ReportTemplate");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Schedule", b =>
                {
                    // Schedule has no foreign keys and no relationships in this model.
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<string>("Description")
                        .HasMaxLength(250);

                    // StartDate and EndDate are required, but the schema does not check that the
                    // end date falls after the start date.
                    b.Property<DateTime>("EndDate");

                    // IsAllDay is a non-nullable bool. Schedules saved without setting it store
                    // false.
                    b.Property<bool>("IsAllDay");

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    // RecurrenceException, RecurrenceId and RecurrenceRule are optional strings
                    // capped at 256, 50 and unbounded respectively.
                    b.Property<string>("RecurrenceException")
                        .HasMaxLength(256);

                    b.Property<string>("RecurrenceId")
                        .HasMaxLength(50);

                    b.Property<string>("RecurrenceRule");

                    b.Property<DateTime>("StartDate");

                    // Title is required and capped at 50 characters.
                    b.Property<string>("Title")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.HasKey("Id");

                    b.ToTable("Schedules");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.ServiceProvider", b =>
                {
                    // ServiceProvider has no foreign keys and no relationships in this model.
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

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.UserActivityLog", b =>
                {
                    // UserActivityLog keys are client-generated Guids.
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    // ActivityType and Platform are stored as plain ints. Their meanings are not
                    // defined in this schema.
                    b.Property<int>("ActivityType");

                    // AssignedUserId and UserId are limited to 50 characters, and they are not
                    // foreign keys to users here.
                    b.Property<string>("AssignedUserId")
                        .HasMaxLength(50);

                    // JobId and JobTaskId are nullable Guids with no relationships declared. The
                    // database does not check them against Jobs or JobItems.
                    b.Property<Guid?>("JobId");

                    b.Property<Guid?>("JobTaskId");

                    b.Property<int>("Platform");

                    // ProcessDateTime is nullable, while TimeStamp is required.
                    b.Property<DateTime?>("ProcessDateTime");

                    b.Property<DateTime>("TimeStamp");

                    b.Property<string>("UserId")
                        .HasMaxLength(50);

                    // VersionInfo is capped at 50 characters here, unlike the unbounded column of
                    // the same name on JobHistoryEvent.
                    b.Property<string>("VersionInfo")
                        .HasMaxLength(50);

                    // No indexes are declared besides the key, because this entity has no declared
                    // foreign keys.
                    b.HasKey("Id");

                    b.ToTable("UserActivityLogs");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.ValidValueList", b =>
                {
                    // ValidValueList keys are long values. Job and workflow task items refer to
                    // lists through ValidValueListId.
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

                    // Name is required and capped at 100 characters.
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(100);

                    b.Property<long?>("ParentValidValueListId");

                    b.HasKey("Id");

                    // This index serves the ChildValidValueLists collection, declared in the
                    // relationship pass.
                    b.HasIndex("ParentValidValueListId");

                    b.ToTable("ValidValueLists");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.ValidValueListItem", b =>
                {
                    // ValidValueListItem keys are long values assigned by the database.
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<bool>("IsDeleted");

                    // ItemOrder orders items in a list. The schema does not enforce unique or
                    // contiguous values.
                    b.Property<int>("ItemOrder");

                    // ItemValue is required and capped at 256 characters. It carries no uniqueness
                    // rule within a list.
                    b.Property<string>("ItemValue")
                        .IsRequired()
                        .HasMaxLength(256);

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    // List items can nest through ParentValidValueListItemId, just as lists nest
                    // through ParentValidValueListId.
                    b.Property<long?>("ParentValidValueListItemId");

                    // ValidValueListId is optional, so an item may exist with no list.
                    b.Property<long?>("ValidValueListId");

                    b.HasKey("Id");

                    // Two indexes are declared, one for the parent item and one for the owning
                    // list.
                    b.HasIndex("ParentValidValueListItemId");

                    b.HasIndex("ValidValueListId");

                    b.ToTable("ValidValueListItems");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.WorkCycle", b =>
                {
                    // WorkCycle keys are long values. Workflow.WorkcycleId and
                    // WorkCycleStatus.WorkCycleId refer to them.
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

                    // Name is required and capped at 50 characters. The owned Version pair is
                    // stored in this same table.
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.HasKey("Id");

                    b.ToTable("WorkCycles");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.WorkCycleStatus", b =>
                {
                    // WorkCycleStatus keys are long values. Job, JobTask, transitions and workflow
                    // item links refer to them.
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<string>("Description")
                        .HasMaxLength(1000);

                    // IsCompletedStatus marks a status as final.
                    b.Property<bool>("IsCompletedStatus");

                    b.Property<bool>("IsDeleted");

                    // MarkerColor is an optional string capped at 20 characters. Its format is not
                    // constrained.
                    b.Property<string>("MarkerColor")
                        .HasMaxLength(20);

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50);

                    // Sequence is a non-nullable int with no uniqueness rule within a work cycle.
                    b.Property<int>("Sequence");

                    // WorkCycleId is optional and feeds the WorkCycleStatuses collection on
                    // WorkCycle.
                    b.Property<long?>("WorkCycleId");

                    b.HasKey("Id");

                    b.HasIndex("WorkCycleId");

                    b.ToTable("WorkCycleStatuses");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.WorkCycleTransition", b =>
                {
                    // A transition is keyed on its from and to statuses, so each directed pair
                    // appears at most once. Only the from side is a declared relationship.
                    b.Property<long>("WorkCycleStatusId");

                    // WorkCycleStatusToId has no index of its own. Only the leading
                    // WorkCycleStatusId column is served by the composite key.
                    b.Property<long>("WorkCycleStatusToId");

                    b.HasKey("WorkCycleStatusId", "WorkCycleStatusToId");

                    // Transitions have no audit columns, only the two status ids.
                    b.ToTable("WorkCycleTransitions");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Workflow", b =>
                {
                    // Workflow keys are long values. Jobs, workstreams and workflow items refer to
                    // them.
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    b.Property<string>("Description")
                        .HasMaxLength(1000);

                    // EstimatedDuration is a non-nullable long. The schema records no unit for it.
                    b.Property<long>("EstimatedDuration");

                    // The seven InProcess...Edit flags are independent non-nullable bools. Each
                    // defaults to false when not set.
                    b.Property<bool>("InProcessAssetEdit");

                    b.Property<bool>("InProcessAttachmentEdit");

                    b.Property<bool>("InProcessAttributeEdit");

                    b.Property<bool>("InProcessContactEdit");

                    b.Property<bool>("InProcessLocationEdit");

                    b.Property<bool>("InProcessPhotoEdit");

                    b.Property<bool>("InProcessScheduleEdit");

                    b.Property<bool>("IsDeleted");

                    // Key is optional and capped at 50 characters, with no uniqueness rule.
                    b.Property<string>("Key")
                        .HasMaxLength(50);

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50);

                    // The property is spelt WorkcycleId, with a lower-case c, and the navigation
                    // is Workcycle.
                    b.Property<long?>("WorkcycleId");

                    b.HasKey("Id");

                    // This index backs the optional Workcycle link declared in the relationship
                    // pass.
                    b.HasIndex("WorkcycleId");

                    b.ToTable("Workflows");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.WorkflowItemWorkCycleStatus", b =>
                {
                    // Both columns of the join key are non-nullable longs, so each link names both
                    // a workflow item and a status.
                    b.Property<long>("WorkflowItemId");

                    b.Property<long>("WorkCycleStatusId");

                    b.HasKey("WorkflowItemId", "WorkCycleStatusId");

                    // Only WorkCycleStatusId is indexed separately. WorkflowItemId leads the
                    // composite key.
                    b.HasIndex("WorkCycleStatusId");

                    b.ToTable("WorkflowItemWorkCycleStatuses");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.WorkflowTaskItem", b =>
                {
                    // WorkflowTaskItem keys are long values. JobTaskItem.WorkflowTaskItemId and
                    // InputValidationRule.WorkflowTaskItemId refer to them.
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CreatedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("CreatedTime");

                    // DefaultValue is an optional string capped at 256 characters.
                    b.Property<string>("DefaultValue")
                        .HasMaxLength(256);

                    b.Property<long?>("DisplayedControlTypeId");

                    b.Property<bool>("IsDeleted");

                    b.Property<string>("Label")
                        .HasMaxLength(50);

                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    // Name is required on workflow task items but optional on JobTaskItem, where
                    // it has the same 50-character cap.
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<string>("ParentVVLOptionFilter")
                        .HasMaxLength(50);

                    b.Property<long?>("ReportTemplateId");

                    b.Property<int>("Sequence");

                    b.Property<string>("Suffix")
                        .HasMaxLength(50);

                    // TaskItemKey is required on workflow task items, but nullable on job task
                    // items that copy them.
                    b.Property<string>("TaskItemKey")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<long?>("ValidValueListId");

                    // WorkflowItemId is optional. It places the task item in the WorkflowTaskItems
                    // collection of any WorkflowItem subtype.
                    b.Property<long?>("WorkflowItemId");

                    b.HasKey("Id");

                    // One index is declared for each of the four optional foreign keys.
                    b.HasIndex("DisplayedControlTypeId");

                    b.HasIndex("ReportTemplateId");

                    b.HasIndex("ValidValueListId");

                    b.HasIndex("WorkflowItemId");

                    b.ToTable("WorkflowTaskItems");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.WorkflowTaskRule", b =>
                {
                    // WorkflowTaskRule keys are long values. Rule actions refer to them through
                    // the required WorkflowTaskRuleId.
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    // Condition is an unbounded optional string. Its format is not constrained by
                    // the schema.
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

                    // Sequence is a non-nullable int with no uniqueness rule.
                    b.Property<int>("Sequence");

                    b.Property<string>("TaskItemKey")
                        .HasMaxLength(50);

                    // TaskRuleTrigger and TaskRuleType are stored as plain ints. Their meanings
                    // are not defined in this schema.
                    b.Property<int>("TaskRuleTrigger");

                    b.Property<int>("TaskRuleType");

                    // WorkflowTask_Id is required and cascades. A rule cannot exist without its
                    // workflow task.
                    b.Property<long>("WorkflowTask_Id");

                    b.HasKey("Id");

                    // This index serves the WorkflowTaskRules collection on WorkflowTask and the
                    // cascade from a deleted task.
                    b.HasIndex("WorkflowTask_Id");

                    b.ToTable("WorkflowTaskRules");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Workstream", b =>
                {
                    // Workstream keys are long values. Job.WorkstreamId refers to them.
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    // Code is optional and capped at 100 characters, with no uniqueness rule.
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

                    // WorkstreamContactId is a Guid?, matching the Guid key of the Contact
                    // hierarchy it points into.
                    b.Property<Guid?>("WorkstreamContactId");

                    // WorkstreamName is required and capped at 50 characters.
                    b.Property<string>("WorkstreamName")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<long?>("WorkstreamOrganisationId");

                    b.HasKey("Id");

                    // One index is declared for each of the three optional foreign keys.
                    b.HasIndex("WorkflowId");

                    b.HasIndex("WorkstreamContactId");

                    b.HasIndex("WorkstreamOrganisationId");

                    b.ToTable("Workstreams");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.WorkstreamAttribute", b =>
                {
                    // WorkstreamAttribute keys are long values.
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

                    // WorkstreamId is optional and feeds the WorkstreamAttributes collection on
                    // Workstream.
                    b.Property<long?>("WorkstreamId");

                    b.HasKey("Id");

                    b.HasIndex("WorkstreamId");

                    b.ToTable("WorkstreamAttributes");
                });

            // SyncSetting is specific to the device store. Its Id is a Guid and it has no
            // CreatedBy or CreatedTime columns.
            modelBuilder.Entity("AlviLin.DataDomain.DeviceDb.Models.SyncSetting", b =>
                {
                    // SyncSetting keys are client-generated Guids.
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    // InQueue is a plain bool flag.
                    b.Property<bool>("InQueue");

                    // ModifiedBy and ModifiedTime are the only audit columns kept for sync
                    // settings.
                    b.Property<string>("ModifiedBy")
                        .HasMaxLength(256);

                    b.Property<DateTime>("ModifiedTime");

                    // Name and Value are unbounded and optional. No uniqueness rule applies to
                    // Name, so two settings may share a name.
                    b.Property<string>("Name");

                    b.Property<string>("Value");

                    b.HasKey("Id");

                    b.ToTable("SyncSettings");
                });

            // IdentityRole is mapped with a discriminator because AlviLinRole derives from it.
            // Plain IdentityRole rows and AlviLinRole rows share AspNetRoles.
            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityRole", b =>
                {
                    // Role ids are strings. The seeded AlviLinRole rows supply them explicitly.
                    b.Property<string>("Id")
                        .ValueGeneratedOnAdd();

                    // ConcurrencyStamp is a concurrency token, as on AlviLinUser. An update whose
                    // stamp no longer matches fails instead of overwriting.
                    b.Property<string>("ConcurrencyStamp")
                        .IsConcurrencyToken();

                    // The Discriminator column tells plain IdentityRole rows from AlviLinRole
                    // rows.
                    b.Property<string>("Discriminator")
                        .IsRequired();

                    // Name and NormalizedName are capped at 256 characters. Only NormalizedName
                    // carries a unique index.
                    b.Property<string>("Name")
                        .HasMaxLength(256);

                    b.Property<string>("NormalizedName")
                        .HasMaxLength(256);

                    b.HasKey("Id");

                    // Role names are unique after normalisation, and Identity looks roles up
                    // through this index.
                    b.HasIndex("NormalizedName")
                        .IsUnique()
                        .HasName("RoleNameIndex");

                    b.ToTable("AspNetRoles");

                    // "IdentityRole" is the discriminator value for plain roles. AlviLinRole rows
                    // store "AlviLinRole".
                    b.HasDiscriminator<string>("Discriminator").HasValue("IdentityRole");
                });

            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityRoleClaim<string>", b =>
                {
                    // Role claim keys are int values assigned by the database.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("ClaimType");

                    b.Property<string>("ClaimValue");

                    // RoleId is required, so each claim must name a role. That makes the cascade
                    // configured later apply.
                    b.Property<string>("RoleId")
                        .IsRequired();

                    b.HasKey("Id");

                    // This index serves the cascade from a deleted role and lookups of a role's
                    // claims.
                    b.HasIndex("RoleId");

                    b.ToTable("AspNetRoleClaims");
                });

            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserClaim<string>", b =>
                {
                    // User claim keys are int values assigned by the database.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("ClaimType");

                    b.Property<string>("ClaimValue");

                    // UserId is required, so each claim must name a user.
                    b.Property<string>("UserId")
                        .IsRequired();

                    b.HasKey("Id");

                    b.HasIndex("UserId");

                    b.ToTable("AspNetUserClaims");
                });

            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserLogin<string>", b =>
                {
                    b.Property<string>("LoginProvider");

                    b.Property<string>("ProviderKey");

                    // ProviderDisplayName is optional and is not part of the key.
                    b.Property<string>("ProviderDisplayName");

                    // UserId is required, so each external login must belong to a user.
                    b.Property<string>("UserId")
                        .IsRequired();

                    // External logins are keyed on provider and provider key, so one external
                    // account maps to one user at most.
                    b.HasKey("LoginProvider", "ProviderKey");

                    // UserId is indexed separately because it is not part of the login's key.
                    b.HasIndex("UserId");

                    b.ToTable("AspNetUserLogins");
                });

            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserRole<string>", b =>
                {
                    // UserId and RoleId form the composite key, so each role can be granted to a
                    // user only once in this table.
                    b.Property<string>("UserId");

                    b.Property<string>("RoleId");

                    b.HasKey("UserId", "RoleId");

                    // Only RoleId is indexed separately. UserId leads the composite key.
                    b.HasIndex("RoleId");

                    b.ToTable("AspNetUserRoles");
                });

            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserToken<string>", b =>
                {
                    b.Property<string>("UserId");

                    b.Property<string>("LoginProvider");

                    b.Property<string>("Name");

                    // Value is an unbounded optional string, and it is not part of the key.
                    b.Property<string>("Value");

                    // A user has at most one token per provider and name.
                    b.HasKey("UserId", "LoginProvider", "Name");

                    b.ToTable("AspNetUserTokens");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.JobModels.JobContact", b =>
                {
                    // JobContact inherits Contact's key and columns. Only JobId is added.
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.Contact");

                    // JobId exists only on the JobContact subtype. Contact rows of other types
                    // leave it null.
                    b.Property<Guid?>("JobId");

                    // This index serves the JobContacts collection on Job.
                    b.HasIndex("JobId");

                    b.ToTable("JobContact");

                    // Discriminator values must stay stable. Stored rows are matched against these
                    // strings when they are loaded.
                    b.HasDiscriminator().HasValue("JobContact");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.OrganisationContact", b =>
                {
                    // OrganisationContact inherits Contact's key and columns. Only OrganisationId
                    // is added.
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.Contact");

                    // OrganisationId is optional and feeds the OrganisationContacts collection on
                    // Organisation.
                    b.Property<long?>("OrganisationId");

                    b.HasIndex("OrganisationId");

                    b.ToTable("OrganisationContact");

                    b.HasDiscriminator().HasValue("OrganisationContact");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.ValidationRules.AlphaNumericOnlyValidationRule", b =>
                {
                    // This subtype adds no columns. It differs from the base only by its
                    // discriminator value.
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.InputValidationRule");

                    b.ToTable("AlphaNumericOnlyValidationRule");

                    b.HasDiscriminator().HasValue("AlphaNumericOnlyValidationRule");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.ValidationRules.AlphaOnlyValidationRule", b =>
                {
                    // This subtype adds no columns. It is identified only by its discriminator
                    // value.
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.InputValidationRule");

                    b.ToTable("AlphaOnlyValidationRule");

                    b.HasDiscriminator().HasValue("AlphaOnlyValidationRule");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.ValidationRules.CompareFieldsValidationRule", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.InputValidationRule");

                    // CompareBySource, CompareByTarget and Operation are ints.
                    b.Property<int>("CompareBySource");

                    b.Property<int>("CompareByTarget");

                    // The compare-to keys are optional strings capped at 50 characters, the same
                    // cap as TaskKey and TaskItemKey.
                    b.Property<string>("CompareToTaskItemKey")
                        .HasMaxLength(50);

                    b.Property<string>("CompareToTaskKey")
                        .HasMaxLength(50);

                    b.Property<int>("Operation");

                    // The Secondary... keys repeat the compare-to pair with the same caps, and
                    // both are optional.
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

                    // MaxLength is a non-nullable int. A rule saved without setting it stores 0.
                    b.Property<int>("MaxLength");

                    b.ToTable("MaxLengthValidationRule");

                    b.HasDiscriminator().HasValue("MaxLengthValidationRule");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.ValidationRules.MinLengthValidationRule", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.InputValidationRule");

                    // MinLength is a non-nullable int. A rule saved without setting it stores 0.
                    b.Property<int>("MinLength");

                    b.ToTable("MinLengthValidationRule");

                    b.HasDiscriminator().HasValue("MinLengthValidationRule");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.ValidationRules.NumbersOnlyValidationRule", b =>
                {
                    // This subtype adds no columns. It is identified only by its discriminator
                    // value.
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.InputValidationRule");

                    b.ToTable("NumbersOnlyValidationRule");

                    b.HasDiscriminator().HasValue("NumbersOnlyValidationRule");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.ValidationRules.RegexValidationRule", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.InputValidationRule");

                    // RegExFormat is required for this subtype and capped at 100 characters.
                    b.Property<string>("RegExFormat")
                        .IsRequired()
                        .HasMaxLength(100);

                    b.ToTable("RegexValidationRule");

                    b.HasDiscriminator().HasValue("RegexValidationRule");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.ValidationRules.RequiredValidationRule", b =>
                {
                    // This subtype adds no columns. It is identified only by its discriminator
                    // value.
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.InputValidationRule");

                    b.ToTable("RequiredValidationRule");

                    b.HasDiscriminator().HasValue("RequiredValidationRule");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.ValidationRules.StringLengthValidationRule", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.InputValidationRule");

                    // Length1 and Length2 are non-nullable ints. Rules saved without setting them
                    // store 0.
                    b.Property<int>("Length1");

                    b.Property<int>("Length2");

                    // Operation is given a prefixed column name. CompareFieldsValidationRule has a
                    // property of the same name in this hierarchy, and the two must not share one
                    // column.
                    b.Property<int>("Operation")
                        .HasColumnName("StringLengthValidationRule_Operation")
                        .HasMaxLength(50);

                    b.ToTable("StringLengthValidationRule");

                    b.HasDiscriminator().HasValue("StringLengthValidationRule");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.ValidationRules.ValueRangeValidationRule", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.InputValidationRule");

                    // MinValue and MaxValue are doubles. The schema does not require MinValue to
                    // be no greater than MaxValue.
                    b.Property<double>("MaxValue");

                    // MinValue is a non-nullable double. A rule saved without setting it stores 0.
                    b.Property<double>("MinValue");

                    b.ToTable("ValueRangeValidationRule");

                    b.HasDiscriminator().HasValue("ValueRangeValidationRule");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.AssetLocation", b =>
                {
                    // AssetLocation inherits every Location column and the owned GPS point. Only
                    // AssetId is added.
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.Location");

                    // AssetId is optional. No back-collection on Asset is declared for it.
                    b.Property<Guid?>("AssetId");

                    b.HasIndex("AssetId");

                    b.ToTable("AssetLocation");

                    b.HasDiscriminator().HasValue("AssetLocation");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.JobModels.JobLocation", b =>
                {
                    // JobLocation inherits every Location column. It adds JobId,
                    // LocationRegisterId, Confidence and Precision.
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.Location");

                    // JobLocation adds its own Confidence and Precision on top of the base
                    // location columns.
                    b.Property<float?>("Confidence");

                    b.Property<Guid?>("JobId");

                    // LocationRegisterId is optional. No cascade from the register is configured
                    // for it.
                    b.Property<long?>("LocationRegisterId");

                    b.Property<float?>("Precision");

                    b.HasIndex("JobId");

                    // Two indexes are declared, one for the job link and one for the register
                    // link.
                    b.HasIndex("LocationRegisterId");

                    b.ToTable("JobLocation");

                    b.HasDiscriminator().HasValue("JobLocation");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.OrganisationLocation", b =>
                {
                    // OrganisationLocation inherits every Location column. Only OrganisationId is
                    // added.
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.Location");

                    b.Property<long?>("OrganisationId");

                    b.HasIndex("OrganisationId");

                    b.ToTable("OrganisationLocation");

                    b.HasDiscriminator().HasValue("OrganisationLocation");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.MediaTypes.File", b =>
                {
                    // File adds no columns to Media. It differs from the base only by its
                    // discriminator value.
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.Media");

                    b.ToTable("File");

                    b.HasDiscriminator().HasValue("File");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.MediaTypes.Image", b =>
                {
                    // Image adds no columns to Media. It is identified only by its discriminator
                    // value.
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.Media");

                    b.ToTable("Image");

                    b.HasDiscriminator().HasValue("Image");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.MediaTypes.Video", b =>
                {
                    // Video adds no columns to Media. It is identified only by its discriminator
                    // value.
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.Media");

                    b.ToTable("Video");

                    b.HasDiscriminator().HasValue("Video");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.WorkflowBulkTask", b =>
                {
                    // WorkflowBulkTask adds no columns to WorkflowItem. It is identified only by
                    // its discriminator value.
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.WorkflowItem");

                    b.ToTable("WorkflowBulkTask");

                    b.HasDiscriminator().HasValue("WorkflowBulkTask");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.WorkflowCustomTask", b =>
                {
                    // WorkflowCustomTask adds no columns to WorkflowItem. It is identified only by
                    // its discriminator value.
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.WorkflowItem");

                    b.ToTable("WorkflowCustomTask");

                    b.HasDiscriminator().HasValue("WorkflowCustomTask");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.WorkflowTask", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.WorkflowItem");

                    // AppendAssetName exists only for WorkflowTask, and other workflow item types
                    // leave it unused.
                    b.Property<bool>("AppendAssetName");

                    // WorkflowTaskSetId nests a task under a task set, both being rows of the
                    // WorkflowItem hierarchy.
                    b.Property<long?>("WorkflowTaskSetId");

                    // This index serves the Tasks collection on WorkflowTaskSet.
                    b.HasIndex("WorkflowTaskSetId");

                    b.ToTable("WorkflowTask");

                    b.HasDiscriminator().HasValue("WorkflowTask");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.WorkflowTaskSet", b =>
                {
                    // WorkflowTaskSet adds no columns. Its tasks point back to it through
                    // WorkflowTaskSetId.
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.WorkflowItem");

                    b.ToTable("WorkflowTaskSet");

                    b.HasDiscriminator().HasValue("WorkflowTaskSet");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.RuleActions.AddWorkflowTaskRuleAction", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.WorkflowTaskRuleAction");

                    // WorkflowItemToAddId is an optional long key into the WorkflowItem hierarchy.
                    b.Property<long?>("WorkflowItemToAddId");

                    b.HasIndex("WorkflowItemToAddId");

                    b.ToTable("AddWorkflowTaskRuleAction");

                    b.HasDiscriminator().HasValue("AddWorkflowTaskRuleAction");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.RuleActions.ChangeAssigneeWorkflowTaskRuleAction", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.WorkflowTaskRuleAction");

                    // UserId here is limited to 100 characters and is not a foreign key.
                    b.Property<string>("UserId")
                        .HasMaxLength(100);

                    b.ToTable("ChangeAssigneeWorkflowTaskRuleAction");

                    b.HasDiscriminator().HasValue("ChangeAssigneeWorkflowTaskRuleAction");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.RuleActions.ChangeStatusWorkflowTaskRuleAction", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.WorkflowTaskRuleAction");

                    // WorkCycleStatusId is a required long, but no relationship is declared for it
                    // in this snapshot.
                    b.Property<long>("WorkCycleStatusId");

                    b.ToTable("ChangeStatusWorkflowTaskRuleAction");

                    b.HasDiscriminator().HasValue("ChangeStatusWorkflowTaskRuleAction");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.RuleActions.DeleteWorkflowTaskRuleAction", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.WorkflowTaskRuleAction");

                    // WorkflowItemToDeleteId is an optional long key into the WorkflowItem
                    // hierarchy.
                    b.Property<long?>("WorkflowItemToDeleteId");

                    b.HasIndex("WorkflowItemToDeleteId");

                    b.ToTable("DeleteWorkflowTaskRuleAction");

                    b.HasDiscriminator().HasValue("DeleteWorkflowTaskRuleAction");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.RuleActions.HideWorkflowTaskRuleAction", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.WorkflowTaskRuleAction");

                    // WorkflowTaskItemKeyToHide is a key string capped at 50 characters, not a
                    // foreign key.
                    b.Property<string>("WorkflowTaskItemKeyToHide")
                        .HasMaxLength(50);

                    b.ToTable("HideWorkflowTaskRuleAction");

                    b.HasDiscriminator().HasValue("HideWorkflowTaskRuleAction");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.RuleActions.PopulateWorkflowTaskRuleAction", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.WorkflowTaskRuleAction");

                    // DataSource and PrePopulationTarget are stored as plain ints. Their meanings
                    // are not defined in this schema.
                    b.Property<int>("DataSource");

                    b.Property<int>("PrePopulationTarget");

                    // The source side can name an asset type, an attribute, or one of several
                    // property or key strings. Every one is optional.
                    b.Property<long?>("SourceAssetTypeId");

                    b.Property<string>("SourceAssignedUserProperty")
                        .HasMaxLength(50);

                    b.Property<long?>("SourceAttributeId");

                    // SourceExpression allows 1000 characters, while the other Source string
                    // columns are capped at 50.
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

                    // TargetAssetTypeId, TargetAttributeId and TargetWorkflowTaskItemKey describe
                    // the target side. All three are optional.
                    b.Property<long?>("TargetAssetTypeId");

                    b.Property<long?>("TargetAttributeId");

                    b.Property<string>("TargetWorkflowTaskItemKey")
                        .HasMaxLength(50);

                    // One index is declared for each of the four optional foreign keys on the
                    // populate action.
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

                    // WorkflowTaskItemKeyToShow is a key string capped at 50 characters, not a
                    // foreign key.
                    b.Property<string>("WorkflowTaskItemKeyToShow")
                        .HasMaxLength(50);

                    b.ToTable("ShowWorkflowTaskRuleAction");

                    b.HasDiscriminator().HasValue("ShowWorkflowTaskRuleAction");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.RuleActions.ToggleVisibilityWorkflowTaskRuleAction", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.Abstract.WorkflowTaskRuleAction");

                    // The DataSource column, and each Source column below, carries a prefixed
                    // name. PopulateWorkflowTaskRuleAction has properties of the same names in
                    // this hierarchy, and distinct columns keep their values apart.
                    b.Property<int>("DataSource")
                        .HasColumnName("ToggleVisibilityWorkflowTaskRuleAction_DataSource");

                    // PrePopulateOnHide is the only extra flag the toggle action holds beyond the
                    // populate-style source fields.
                    b.Property<bool>("PrePopulateOnHide");

                    // The prefixed column name keeps this value apart from
                    // PopulateWorkflowTaskRuleAction.SourceAssetTypeId, while the property keeps
                    // its plain name in code.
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

                    // WorkflowTaskItemKeyToToggle has no name clash in the hierarchy, so it keeps
                    // an unprefixed column name.
                    b.Property<string>("WorkflowTaskItemKeyToToggle")
                        .HasMaxLength(50);

                    // The indexes are named by property. They cover the prefixed columns
                    // configured above.
                    b.HasIndex("SourceAssetTypeId");

                    b.HasIndex("SourceAttributeId");

                    b.ToTable("ToggleVisibilityWorkflowTaskRuleAction");

                    b.HasDiscriminator().HasValue("ToggleVisibilityWorkflowTaskRuleAction");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.JobModels.JobBulkTask", b =>
                {
                    // JobBulkTask adds no columns to JobItem. It is identified only by its
                    // discriminator value.
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.JobModels.JobItem");

                    b.ToTable("JobBulkTask");

                    b.HasDiscriminator().HasValue("JobBulkTask");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.JobModels.JobCustomTask", b =>
                {
                    // JobCustomTask adds no columns to JobItem. It is identified only by its
                    // discriminator value.
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.JobModels.JobItem");

                    b.ToTable("JobCustomTask");

                    b.HasDiscriminator().HasValue("JobCustomTask");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.JobModels.JobTask", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.JobModels.JobItem");

                    // JobTaskSetId optionally nests a job task under a JobTaskSet, matching
                    // WorkflowTaskSetId on the workflow side.
                    b.Property<Guid?>("JobTaskSetId");

                    b.Property<int>("State");

                    b.Property<long?>("StatusId");

                    // Two indexes are declared, one for the task-set link and one for the status
                    // link.
                    b.HasIndex("JobTaskSetId");

                    b.HasIndex("StatusId");

                    b.ToTable("JobTask");

                    b.HasDiscriminator().HasValue("JobTask");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.JobModels.JobTaskSet", b =>
                {
                    b.HasBaseType("AlviLin.DataDomain.Common.Models.JobModels.JobItem");

                    // JobTaskSet adds no columns. Its tasks point back to it through JobTaskSetId.
                    b.ToTable("JobTaskSet");

                    b.HasDiscriminator().HasValue("JobTaskSet");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Identity.AlviLinRole", b =>
                {
                    // AlviLinRole extends IdentityRole and keeps its Id, Name, NormalizedName and
                    // ConcurrencyStamp.
                    b.HasBaseType("Microsoft.AspNetCore.Identity.IdentityRole");

                    // Description is unbounded and optional. The seeded rows each supply one.
                    b.Property<string>("Description");

                    // IsInternal is a non-nullable bool. Roles saved without setting it store
                    // false.
                    b.Property<bool>("IsInternal");

                    b.ToTable("AlviLinRole");

                    b.HasDiscriminator().HasValue("AlviLinRole");

                    // Role seed rows use fixed Id and ConcurrencyStamp strings so the snapshot
                    // stays the same from build to build. Newly generated values would make every
                    // migration emit updates of these rows. NormalizedName is seeded as the
                    // Name in upper case, and IsInternal is true only for DeviceUser.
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

            // The relationship pass starts here. Each block reopens an entity registered above by
            // the same name string and adds its links.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Abstract.InputValidationRule", b =>
                {
                    // The optional link places each rule in its task item's ValidateRules
                    // collection. No OnDelete is written, so it uses EF Core's default
                    // ClientSetNull behaviour for optional relationships.
                    b.HasOne("AlviLin.DataDomain.Common.Models.WorkflowTaskItem", "WorkflowTaskItem")
                        .WithMany("ValidateRules")
                        .HasForeignKey("WorkflowTaskItemId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Abstract.Location", b =>
                {
                    // GPS is an owned GeoPoint stored as columns of the Location table and keyed
                    // by the location's id. It has no table of its own and is deleted along with
                    // its location.
                    b.OwnsOne("AlviLin.DataDomain.Common.Models.Spatial.GeoPoint", "GPS", b1 =>
                        {
                            // LocationId is both the owned point's key and its link to the owner,
                            // holding the same value as the owning Location's Id.
                            b1.Property<Guid>("LocationId");

                            // Hdop, Latitude and Longitude are nullable doubles, so a point may
                            // carry any subset of the three.
                            b1.Property<double?>("Hdop");

                            b1.Property<double?>("Latitude");

                            b1.Property<double?>("Longitude");

                            // The owned point maps to the Location table, sharing the owner's row
                            // instead of having a table of its own.
                            b1.ToTable("Location");

                            b1.HasOne("AlviLin.DataDomain.Common.Models.Abstract.Location")
                                .WithOne("GPS")
                                .HasForeignKey("AlviLin.DataDomain.Common.Models.Spatial.GeoPoint", "LocationId")
                                .OnDelete(DeleteBehavior.Cascade);
                        });
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Abstract.Media", b =>
                {
                    // Media has three independent optional parents. Each HasOne has no navigation
                    // on the media side, only an Attachments collection on the parent.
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
                    // AssetTypeFilter is optional and has no back-collection on AssetType.
                    b.HasOne("AlviLin.DataDomain.Common.Models.AssetType", "AssetTypeFilter")
                        .WithMany()
                        .HasForeignKey("AssetTypeFilterId");

                    // Deleting a workflow cascades to its items, and through
                    // WorkflowItemWorkCycleStatus to their status links.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Workflow", "Workflow")
                        .WithMany("WorkflowItems")
                        .HasForeignKey("WorkflowId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Abstract.WorkflowTaskRuleAction", b =>
                {
                    // Deleting a rule removes all its actions.
                    b.HasOne("AlviLin.DataDomain.Common.Models.WorkflowTaskRule", "WorkflowTaskRule")
                        .WithMany("Actions")
                        .HasForeignKey("WorkflowTaskRuleId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Asset links to a type, a job and a parent asset, all through optional keys.
            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Asset", b =>
                {
                    b.HasOne("AlviLin.DataDomain.Common.Models.AssetType", "AssetType")
                        .WithMany()
                        .HasForeignKey("AssetTypeId");

                    // The JobAssets collection on Job is built from this link.
                    b.HasOne("AlviLin.DataDomain.Common.Models.JobModels.Job", "Job")
                        .WithMany("JobAssets")
                        .HasForeignKey("JobId");

                    // ParentAsset has no configured delete behaviour. Deleting an asset that still
                    // has sub-assets depends on the database's default handling of the foreign
                    // key.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Asset", "ParentAsset")
                        .WithMany("SubAssets")
                        .HasForeignKey("ParentAssetId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.AssetAttribute", b =>
                {
                    // Attributes hang off an asset through an optional key with no cascade
                    // configured.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Asset", "Asset")
                        .WithMany("Attributes")
                        .HasForeignKey("AssetId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.AssetType", b =>
                {
                    // ParentAssetType and ChildAssetTypes form the asset-type tree. A type with a
                    // null parent is a root.
                    b.HasOne("AlviLin.DataDomain.Common.Models.AssetType", "ParentAssetType")
                        .WithMany("ChildAssetTypes")
                        .HasForeignKey("ParentAssetTypeId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.AssetTypeAttribute", b =>
                {
                    // AssetTypeAttribute rows form the Attributes collection of an AssetType.
                    b.HasOne("AlviLin.DataDomain.Common.Models.AssetType", "AssetType")
                        .WithMany("Attributes")
                        .HasForeignKey("AssetTypeId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.AttachmentTypeTemplate", b =>
                {
                    // There is no navigation on the template side, only the Attachments collection
                    // on WorkflowTask.
                    b.HasOne("AlviLin.DataDomain.Common.Models.WorkflowTask")
                        .WithMany("Attachments")
                        .HasForeignKey("WorkflowTaskId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Auditing.JobHistoryEvent", b =>
                {
                    // Deleting a job deletes its history events. This is the only job child in
                    // this snapshot configured with a cascade.
                    b.HasOne("AlviLin.DataDomain.Common.Models.JobModels.Job", "Job")
                        .WithMany("JobHistoryEvents")
                        .HasForeignKey("JobId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Identity.AlviLinEntityGroup", b =>
                {
                    // Entity group links are removed when their group is deleted.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Identity.AlviLinGroup")
                        .WithMany("AlviLinEntityGroups")
                        .HasForeignKey("AlviLinGroupId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Identity.AlviLinGroup", b =>
                {
                    // The SecurityOptions collection on AttachmentTypeTemplate lists the groups
                    // that point at it. The group side has no navigation.
                    b.HasOne("AlviLin.DataDomain.Common.Models.AttachmentTypeTemplate")
                        .WithMany("SecurityOptions")
                        .HasForeignKey("AttachmentTypeTemplateId");

                    // Many groups may share one DataRestriction through the AlviLinGroups
                    // collection.
                    b.HasOne("AlviLin.DataDomain.Common.Models.DataRestriction", "DataRestriction")
                        .WithMany("AlviLinGroups")
                        .HasForeignKey("DataRestrictionId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Identity.AlviLinUser", b =>
                {
                    // LastLocation is owned and stored in AspNetUsers columns alongside the user,
                    // keyed by the string user id.
                    b.OwnsOne("AlviLin.DataDomain.Common.Models.Spatial.GeoPoint", "LastLocation", b1 =>
                        {
                            // AlviLinUserId is a string because the owner's key is a string. It
                            // holds the same value as the user's Id.
                            b1.Property<string>("AlviLinUserId");

                            b1.Property<double?>("Hdop");

                            b1.Property<double?>("Latitude");

                            b1.Property<double?>("Longitude");

                            // LastLocation shares the AspNetUsers row, so reading a user with its
                            // last location needs no join.
                            b1.ToTable("AspNetUsers");

                            // Cascade here ties the owned point's lifetime to the user row it
                            // shares.
                            b1.HasOne("AlviLin.DataDomain.Common.Models.Identity.AlviLinUser")
                                .WithOne("LastLocation")
                                .HasForeignKey("AlviLin.DataDomain.Common.Models.Spatial.GeoPoint", "AlviLinUserId")
                                .OnDelete(DeleteBehavior.Cascade);
                        });
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Identity.AlviLinUserGroup", b =>
                {
                    // Both sides of the user-group join cascade. Deleting either a user or a group
                    // removes the membership rows.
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
                    // Deleting a user or a role removes that user's AlviLinUserRole rows.
                    // AspNetUserRoles is handled separately below.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Identity.AlviLinUser", "AlviLinUser")
                        .WithMany()
                        .HasForeignKey("AlviLinUserId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // The role side of this join is keyed by AlvilinRoleId, spelt with a
                    // lower-case l, to match the property declared above.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Identity.AlviLinRole", "AlviLinRole")
                        .WithMany()
                        .HasForeignKey("AlvilinRoleId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.JobModels.Job", b =>
                {
                    // A job points to users twice, once as the assignee and once as OutcomeBy.
                    // Neither link declares a back-collection on the user.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Identity.AlviLinUser", "AssignedUser")
                        .WithMany()
                        .HasForeignKey("AssignedUserId");

                    // CurrentStatus refers to a WorkCycleStatus with no back-collection on the
                    // status.
                    b.HasOne("AlviLin.DataDomain.Common.Models.WorkCycleStatus", "CurrentStatus")
                        .WithMany()
                        .HasForeignKey("CurrentStatusId");

                    b.HasOne("AlviLin.DataDomain.Common.Models.Identity.AlviLinUser", "OutcomeBy")
                        .WithMany()
                        .HasForeignKey("OutcomeById");

                    // This link feeds the Jobs collection on Workflow.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Workflow", "Workflow")
                        .WithMany("Jobs")
                        .HasForeignKey("WorkflowId");

                    // The workstream link has no back-collection on Workstream.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Workstream", "Workstream")
                        .WithMany()
                        .HasForeignKey("WorkstreamId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.JobModels.JobAttribute", b =>
                {
                    // JobAttributes on Job is built from this optional link, with no cascade
                    // configured.
                    b.HasOne("AlviLin.DataDomain.Common.Models.JobModels.Job", "Job")
                        .WithMany("JobAttributes")
                        .HasForeignKey("JobId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.JobModels.JobItem", b =>
                {
                    // The asset link on a job item has no back-collection on Asset.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Asset", "Asset")
                        .WithMany()
                        .HasForeignKey("AssetId");

                    // The JobItems collection on Job is built from this optional link.
                    b.HasOne("AlviLin.DataDomain.Common.Models.JobModels.Job", "Job")
                        .WithMany("JobItems")
                        .HasForeignKey("JobId");

                    // JobItem refers to any WorkflowItem subtype through WorkflowItem_Id, and the
                    // link is optional.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Abstract.WorkflowItem", "WorkflowItem")
                        .WithMany()
                        .HasForeignKey("WorkflowItem_Id");

                    // Each job item owns one GPS point, stored in JobItems columns and deleted
                    // with it.
                    b.OwnsOne("AlviLin.DataDomain.Common.Models.Spatial.GeoPoint", "GPS", b1 =>
                        {
                            // JobItemId is both the owned point's key and its link, holding the
                            // job item's own Id.
                            b1.Property<Guid>("JobItemId");

                            b1.Property<double?>("Hdop");

                            b1.Property<double?>("Latitude");

                            b1.Property<double?>("Longitude");

                            // The point is stored in the JobItems table alongside the owning row.
                            b1.ToTable("JobItems");

                            b1.HasOne("AlviLin.DataDomain.Common.Models.JobModels.JobItem")
                                .WithOne("GPS")
                                .HasForeignKey("AlviLin.DataDomain.Common.Models.Spatial.GeoPoint", "JobItemId")
                                .OnDelete(DeleteBehavior.Cascade);
                        });
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.JobModels.JobTaskItem", b =>
                {
                    // DisplayedControlType points at a ControlType, such as one of the seeded
                    // rows, with no back-collection.
                    b.HasOne("AlviLin.DataDomain.Common.Models.ControlType", "DisplayedControlType")
                        .WithMany()
                        .HasForeignKey("DisplayedControlTypeId");

                    // Task items belong to a job item through an optional key, so a task item may
                    // stand alone.
                    b.HasOne("AlviLin.DataDomain.Common.Models.JobModels.JobItem", "JobItem")
                        .WithMany("TaskItems")
                        .HasForeignKey("JobItemId");

                    // ReportTemplate and ValidValueList are optional lookups with no
                    // back-collections from this side.
                    b.HasOne("AlviLin.DataDomain.Common.Models.ReportTemplate", "ReportTemplate")
                        .WithMany()
                        .HasForeignKey("ReportTemplateId");

                    b.HasOne("AlviLin.DataDomain.Common.Models.ValidValueList", "ValidValueList")
                        .WithMany()
                        .HasForeignKey("ValidValueListId");

                    // This link has no back-collection on WorkflowTaskItem, unlike the
                    // ValidateRules link from validation rules.
                    b.HasOne("AlviLin.DataDomain.Common.Models.WorkflowTaskItem", "WorkflowTaskItem")
                        .WithMany()
                        .HasForeignKey("WorkflowTaskItemId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.JobModels.JobTaskNote", b =>
                {
                    // Notes on JobItem are built from this optional link, with no cascade
                    // configured.
                    b.HasOne("AlviLin.DataDomain.Common.Models.JobModels.JobItem", "JobItem")
                        .WithMany("Notes")
                        .HasForeignKey("JobItemId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.LocationReference", b =>
                {
                    // A required key with cascade. Deleting a register deletes all of its
                    // LocationReference rows.
                    b.HasOne("AlviLin.DataDomain.Common.Models.LocationRegister", "LocationRegister")
                        .WithMany("LocationReferences")
                        .HasForeignKey("LocationRegisterId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.LocationRegister", b =>
                {
                    // The register's GPS point is owned and lives in LocationRegisters columns.
                    b.OwnsOne("AlviLin.DataDomain.Common.Models.Spatial.GeoPoint", "GPSCoordinate", b1 =>
                        {
                            // The long LocationRegisterId matches the register's long key and
                            // holds the same value.
                            b1.Property<long>("LocationRegisterId");

                            b1.Property<double?>("Hdop");

                            b1.Property<double?>("Latitude");

                            b1.Property<double?>("Longitude");

                            // The point shares the LocationRegisters row, so it is read together
                            // with the register.
                            b1.ToTable("LocationRegisters");

                            b1.HasOne("AlviLin.DataDomain.Common.Models.LocationRegister")
                                .WithOne("GPSCoordinate")
                                .HasForeignKey("AlviLin.DataDomain.Common.Models.Spatial.GeoPoint", "LocationRegisterId")
                                .OnDelete(DeleteBehavior.Cascade);
                        });
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.LocationVersion", b =>
                {
                    // Versions cascade with their register. Deleting a register removes its whole
                    // version history.
                    b.HasOne("AlviLin.DataDomain.Common.Models.LocationRegister", "LocationRegister")
                        .WithMany("LocationVersions")
                        .HasForeignKey("LocationRegisterId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // Each version owns its own GPSCoordinate point, independent of the register's
                    // point.
                    b.OwnsOne("AlviLin.DataDomain.Common.Models.Spatial.GeoPoint", "GPSCoordinate", b1 =>
                        {
                            // LocationVersionId holds the owning version's Id and serves as the
                            // point's key.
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
                    // Both sides of this join cascade, so deleting an organisation or a type
                    // removes its pairings.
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
                    // Activity log GPS is owned and stored in UserActivityLogs columns.
                    b.OwnsOne("AlviLin.DataDomain.Common.Models.Spatial.GeoPoint", "GPS", b1 =>
                        {
                            // UserActivityLogId holds the owning log row's Guid and serves as the
                            // point's key.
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
                    // ParentValidValueList and ChildValidValueLists form a tree of lists. A list
                    // with a null parent is a root.
                    b.HasOne("AlviLin.DataDomain.Common.Models.ValidValueList", "ParentValidValueList")
                        .WithMany("ChildValidValueLists")
                        .HasForeignKey("ParentValidValueListId");

                    // Version is an owned Major and Minor pair stored in the ValidValueLists
                    // table. Workflows and work cycles reuse the same AlviLinVersion type the same
                    // way.
                    b.OwnsOne("AlviLin.DataDomain.Common.Models.Auditing.AlviLinVersion", "Version", b1 =>
                        {
                            // ValidValueListId holds the owning list's Id and is the key of its
                            // Version pair.
                            b1.Property<long>("ValidValueListId");

                            // Major and Minor are non-nullable ints. A list saved with a Version
                            // whose fields are unset stores 0.0.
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
                    // Items nest through ParentValidValueListItem. This is independent of which
                    // list they belong to.
                    b.HasOne("AlviLin.DataDomain.Common.Models.ValidValueListItem", "ParentValidValueListItem")
                        .WithMany("ChildValidValueListItems")
                        .HasForeignKey("ParentValidValueListItemId");

                    // The ValidValueListItems collection on ValidValueList is built from this
                    // optional link.
                    b.HasOne("AlviLin.DataDomain.Common.Models.ValidValueList", "ValidValueList")
                        .WithMany("ValidValueListItems")
                        .HasForeignKey("ValidValueListId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.WorkCycle", b =>
                {
                    // WorkCycle owns the same AlviLinVersion pair, stored in the WorkCycles table.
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
                    // The status side has no navigation back to its cycle, only the
                    // WorkCycleStatuses collection on WorkCycle.
                    b.HasOne("AlviLin.DataDomain.Common.Models.WorkCycle")
                        .WithMany("WorkCycleStatuses")
                        .HasForeignKey("WorkCycleId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.WorkCycleTransition", b =>
                {
                    // Transitions are deleted with their from-status. The to-status side has no
                    // relationship here, so deleting a target status leaves transitions pointing
                    // at it.
                    b.HasOne("AlviLin.DataDomain.Common.Models.WorkCycleStatus", "WorkCycleStatus")
                        .WithMany("Transitions")
                        .HasForeignKey("WorkCycleStatusId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Workflow", b =>
                {
                    // Workcycle keeps the lower-case c spelling of its key. No back-collection is
                    // declared on WorkCycle.
                    b.HasOne("AlviLin.DataDomain.Common.Models.WorkCycle", "Workcycle")
                        .WithMany()
                        .HasForeignKey("WorkcycleId");

                    // Workflow owns its own AlviLinVersion pair, stored in the Workflows table.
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
                    // Deleting either a status or a workflow item removes the link rows between
                    // them.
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
                    // DisplayedControlType refers to the same ControlType rows as JobTaskItem
                    // does.
                    b.HasOne("AlviLin.DataDomain.Common.Models.ControlType", "DisplayedControlType")
                        .WithMany()
                        .HasForeignKey("DisplayedControlTypeId");

                    // ReportTemplate is optional and has no back-collection.
                    b.HasOne("AlviLin.DataDomain.Common.Models.ReportTemplate", "ReportTemplate")
                        .WithMany()
                        .HasForeignKey("ReportTemplateId");

                    // The back-collection on ValidValueList is named WorkflowTaskItemItems, and
                    // code must use that name.
                    b.HasOne("AlviLin.DataDomain.Common.Models.ValidValueList", "ValidValueList")
                        .WithMany("WorkflowTaskItemItems")
                        .HasForeignKey("ValidValueListId");

                    // The WorkflowTaskItems collection on WorkflowItem is built from this optional
                    // link. No OnDelete is written, so it uses EF Core's ClientSetNull default.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Abstract.WorkflowItem", "WorkflowItem")
                        .WithMany("WorkflowTaskItems")
                        .HasForeignKey("WorkflowItemId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.WorkflowTaskRule", b =>
                {
                    // The required WorkflowTask_Id key, with cascade, removes rules when their
                    // task is deleted. Through the rule-action cascade, this also removes the
                    // rules' actions.
                    b.HasOne("AlviLin.DataDomain.Common.Models.WorkflowTask", "WorkflowTask")
                        .WithMany("WorkflowTaskRules")
                        .HasForeignKey("WorkflowTask_Id")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.Workstream", b =>
                {
                    // The Workstreams collection on Workflow is built from this optional link.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Workflow", "Workflow")
                        .WithMany("Workstreams")
                        .HasForeignKey("WorkflowId");

                    // The workstream contact is an OrganisationContact, so its key refers to a
                    // Contact row with that discriminator.
                    b.HasOne("AlviLin.DataDomain.Common.Models.OrganisationContact", "WorkstreamContact")
                        .WithMany()
                        .HasForeignKey("WorkstreamContactId");

                    // The organisation link has no back-collection on Organisation.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Organisation", "WorkstreamOrganisation")
                        .WithMany()
                        .HasForeignKey("WorkstreamOrganisationId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.WorkstreamAttribute", b =>
                {
                    // WorkstreamAttributes on Workstream is built from this optional link, with no
                    // cascade configured.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Workstream", "Workstream")
                        .WithMany("WorkstreamAttributes")
                        .HasForeignKey("WorkstreamId");
                });

            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityRoleClaim<string>", b =>
                {
                    // Role claims cascade with the base IdentityRole, which covers AlviLinRole
                    // rows as well.
                    b.HasOne("Microsoft.AspNetCore.Identity.IdentityRole")
                        .WithMany()
                        .HasForeignKey("RoleId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserClaim<string>", b =>
                {
                    // User claims cascade with their user. Deleting a user removes its
                    // AspNetUserClaims rows.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Identity.AlviLinUser")
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserLogin<string>", b =>
                {
                    // External logins cascade with their user. Deleting a user removes its
                    // AspNetUserLogins rows.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Identity.AlviLinUser")
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserRole<string>", b =>
                {
                    // AspNetUserRoles cascades on both role and user delete.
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
                    // Tokens cascade with their user. Deleting a user removes its AspNetUserTokens
                    // rows.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Identity.AlviLinUser")
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.JobModels.JobContact", b =>
                {
                    // JobContacts on Job is built from this optional link on the JobContact
                    // subtype.
                    b.HasOne("AlviLin.DataDomain.Common.Models.JobModels.Job", "Job")
                        .WithMany("JobContacts")
                        .HasForeignKey("JobId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.OrganisationContact", b =>
                {
                    // OrganisationContacts on Organisation is built from this optional link.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Organisation", "Organisation")
                        .WithMany("OrganisationContacts")
                        .HasForeignKey("OrganisationId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.AssetLocation", b =>
                {
                    // AssetLocation's asset link has no back-collection on Asset.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Asset", "Asset")
                        .WithMany()
                        .HasForeignKey("AssetId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.JobModels.JobLocation", b =>
                {
                    // JobLocations on Job is built from this optional link.
                    b.HasOne("AlviLin.DataDomain.Common.Models.JobModels.Job", "Job")
                        .WithMany("JobLocations")
                        .HasForeignKey("JobId");

                    // A JobLocation can optionally point to a shared LocationRegister entry.
                    b.HasOne("AlviLin.DataDomain.Common.Models.LocationRegister", "LocationRegister")
                        .WithMany()
                        .HasForeignKey("LocationRegisterId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.OrganisationLocation", b =>
                {
                    // OrganisationLocations on Organisation is built from this optional link.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Organisation", "Organisation")
                        .WithMany("OrganisationLocations")
                        .HasForeignKey("OrganisationId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.WorkflowTask", b =>
                {
                    // Tasks on WorkflowTaskSet is built from this link. Both ends are rows of the
                    // WorkflowItem hierarchy.
                    b.HasOne("AlviLin.DataDomain.Common.Models.WorkflowTaskSet", "WorkflowTaskSet")
                        .WithMany("Tasks")
                        .HasForeignKey("WorkflowTaskSetId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.RuleActions.AddWorkflowTaskRuleAction", b =>
                {
                    // Add and delete actions refer to a target workflow item through optional
                    // keys, with no cascade from that item.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Abstract.WorkflowItem", "WorkflowItemToAdd")
                        .WithMany()
                        .HasForeignKey("WorkflowItemToAddId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.RuleActions.DeleteWorkflowTaskRuleAction", b =>
                {
                    // WorkflowItemToDelete has no back-collection on WorkflowItem.
                    b.HasOne("AlviLin.DataDomain.Common.Models.Abstract.WorkflowItem", "WorkflowItemToDelete")
                        .WithMany()
                        .HasForeignKey("WorkflowItemToDeleteId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.RuleActions.PopulateWorkflowTaskRuleAction", b =>
                {
                    // Populate actions link to asset types and pre-population attributes on both
                    // the source and the target side. Every one of these links is optional.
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
                    // The toggle action's source links mirror the populate action's, but they are
                    // bound to its prefixed columns.
                    b.HasOne("AlviLin.DataDomain.Common.Models.AssetType", "SourceAssetType")
                        .WithMany()
                        .HasForeignKey("SourceAssetTypeId");

                    b.HasOne("AlviLin.DataDomain.Common.Models.PrePopulationAttribute", "SourceAttribute")
                        .WithMany()
                        .HasForeignKey("SourceAttributeId");
                });

            modelBuilder.Entity("AlviLin.DataDomain.Common.Models.JobModels.JobTask", b =>
                {
                    // JobTasks on JobTaskSet is built from this optional link, mirroring the Tasks
                    // link on the workflow side.
                    b.HasOne("AlviLin.DataDomain.Common.Models.JobModels.JobTaskSet", "JobTaskSet")
                        .WithMany("JobTasks")
                        .HasForeignKey("JobTaskSetId");

                    // A JobTask status is an optional link to a WorkCycleStatus. It is separate
                    // from State, which is a plain int.
                    b.HasOne("AlviLin.DataDomain.Common.Models.WorkCycleStatus", "Status")
                        .WithMany()
                        .HasForeignKey("StatusId");
                });
#pragma warning restore 612, 618
        }
    }
}
