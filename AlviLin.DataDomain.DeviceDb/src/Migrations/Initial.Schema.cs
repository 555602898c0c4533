/*
 * Builds the first schema of the device's SQLite database as two ordered steps. CreateTables
 * creates each table with its columns, primary key and foreign keys. CreateIndexesAndSeedData then
 * inserts the fixed lookup rows and adds the indexes, so it needs every table to exist first,
 * including the link tables that Up() creates. No SQL runs here directly: each MigrationBuilder
 * call only records an operation, and the migration runner later turns those operations into SQL.
 * Cascading deletes appear only on the links named in the comments below, and every other foreign
 * key restricts deletion of the row it points at.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

namespace AlviLin.DataDomain.DeviceDb.Migrations
{
    public partial class Initial : Migration
    {
        /// <summary>
        /// Creates every table of the target model except the five link tables that Up() creates
        /// itself, each table after the tables its foreign keys point at. Jobs, Contact and
        /// Workstreams point at one another, so the key from Jobs to Workstreams is added last;
        /// on SQLite it is folded into the CREATE TABLE of Jobs.
        /// </summary>
        private void CreateTables(MigrationBuilder migrationBuilder)
        {
            // The role table uses a string key that the caller supplies, since Id carries no
            // autoincrement annotation. Discriminator is NOT NULL, so every row must name its
            // concrete role class, and all the seeded rows use AlviLinRole. Description and
            // IsInternal are nullable extras beside the standard identity columns. RoleNameIndex,
            // created later, makes NormalizedName unique.
            migrationBuilder.CreateTable(
                name: "AspNetRoles",
                columns: table => new
                {
                    Id = table.Column<string>(nullable: false),
                    ConcurrencyStamp = table.Column<string>(nullable: true),
                    Discriminator = table.Column<string>(nullable: false),
                    Name = table.Column<string>(maxLength: 256, nullable: true),
                    NormalizedName = table.Column<string>(maxLength: 256, nullable: true),
                    Description = table.Column<string>(nullable: true),
                    IsInternal = table.Column<bool>(nullable: true)
                },
                constraints: table =>
                {
                    // AspNetRoleClaims and AspNetUserRoles point at this key with cascading
                    // deletes. Deleting a role therefore also deletes its claims and every
                    // user-role link that names it, in one statement.
                    table.PrimaryKey("PK_AspNetRoles", x => x.Id);
                });

            // The user table is keyed by a string Id that the application supplies. The three
            // LastLocation_ columns and LastLocationTimeStamp are all nullable, so a user with no
            // recorded position stores NULL in each of them. Email is kept unique through
            // IX_AspNetUsers_Email, while NormalizedEmail gets only a non-unique index. FirstName
            // and LastName are capped at 50 characters, and Description at 1000.
            migrationBuilder.CreateTable(
                name: "AspNetUsers",
                columns: table => new
                {
                    Id = table.Column<string>(nullable: false),
                    AccessFailedCount = table.Column<int>(nullable: false),
                    ConcurrencyStamp = table.Column<string>(nullable: true),
                    CreatedBy = table.Column<string>(maxLength: 256, nullable: true),
                    CreatedTime = table.Column<DateTime>(nullable: false),
                    Description = table.Column<string>(maxLength: 1000, nullable: true),
                    Email = table.Column<string>(maxLength: 256, nullable: true),
                    EmailConfirmed = table.Column<bool>(nullable: false),
                    FirstName = table.Column<string>(maxLength: 50, nullable: true),
                    ImageUrl = table.Column<string>(maxLength: 500, nullable: true),
                    IsActive = table.Column<bool>(nullable: false),
                    IsDeleted = table.Column<bool>(nullable: false),
                    LastLocationTimeStamp = table.Column<DateTime>(nullable: true),
                    LastName = table.Column<string>(maxLength: 50, nullable: true),
                    LockoutEnabled = table.Column<bool>(nullable: false),
                    LockoutEnd = table.Column<DateTimeOffset>(nullable: true),
                    MobileNumber = table.Column<string>(maxLength: 150, nullable: true),
                    ModifiedBy = table.Column<string>(maxLength: 256, nullable: true),
                    ModifiedTime = table.Column<DateTime>(nullable: false),
                    NormalizedEmail = table.Column<string>(maxLength: 256, nullable: true),
                    NormalizedUserName = table.Column<string>(maxLength: 256, nullable: true),
                    PasswordHash = table.Column<string>(nullable: true),
                    PhoneNumber = table.Column<string>(nullable: true),
                    PhoneNumberConfirmed = table.Column<bool>(nullable: false),
                    SecurityStamp = table.Column<string>(nullable: true),
                    TwoFactorEnabled = table.Column<bool>(nullable: false),
                    UserName = table.Column<string>(maxLength: 256, nullable: true),
                    LastLocation_Hdop = table.Column<double>(nullable: true),
                    LastLocation_Latitude = table.Column<double>(nullable: true),
                    LastLocation_Longitude = table.Column<double>(nullable: true)
                },
                constraints: table =>
                {
                    // Claims, logins, user-role links and tokens cascade from this key.
                    // Jobs.AssignedUserId and Jobs.OutcomeById point here with Restrict instead. A
                    // user who is still assigned to a job, or still named as its outcome user,
                    // therefore cannot be deleted until the job stops pointing at them.
                    table.PrimaryKey("PK_AspNetUsers", x => x.Id);
                });

            // Asset types form a tree through ParentAssetTypeId, which points back into this same
            // table. The column is nullable, so a root type stores NULL there. Restrict means a
            // type cannot be deleted while child types, assets, asset-type attributes, workflow
            // item filters or rule actions still point at it. Name is required.
            migrationBuilder.CreateTable(
                name: "AssetTypes",
                columns: table => new
                {
                    Id = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CreatedBy = table.Column<string>(maxLength: 256, nullable: true),
                    CreatedTime = table.Column<DateTime>(nullable: false),
                    Description = table.Column<string>(maxLength: 1000, nullable: true),
                    IsDeleted = table.Column<bool>(nullable: false),
                    ModifiedBy = table.Column<string>(maxLength: 256, nullable: true),
                    ModifiedTime = table.Column<DateTime>(nullable: false),
                    Name = table.Column<string>(maxLength: 50, nullable: false),
                    ParentAssetTypeId = table.Column<long>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssetTypes", x => x.Id);
                    // Because the parent must exist before a child row can reference it, bulk
                    // loads of asset types have to insert parents before children, or insert with
                    // the parent left NULL and set it afterwards.
                    table.ForeignKey(
                        name: "FK_AssetTypes_AssetTypes_ParentAssetTypeId",
                        column: x => x.ParentAssetTypeId,
                        principalTable: "AssetTypes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // This is the lookup of input control kinds. Id is an autoincrement column, yet the
            // seed rows in CreateIndexesAndSeedData give explicit ids 1 to 18. SQLite's
            // AUTOINCREMENT then hands out the next value above the largest one used, so a later
            // insert without an id receives 19.
            migrationBuilder.CreateTable(
                name: "ControlTypes",
                columns: table => new
                {
                    Id = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CreatedBy = table.Column<string>(maxLength: 256, nullable: true),
                    CreatedTime = table.Column<DateTime>(nullable: false),
                    IsDeleted = table.Column<bool>(nullable: false),
                    ModifiedBy = table.Column<string>(maxLength: 256, nullable: true),
                    ModifiedTime = table.Column<DateTime>(nullable: false),
                    Name = table.Column<string>(maxLength: 50, nullable: false)
                },
                constraints: table =>
                {
                    // WorkflowTaskItems.DisplayedControlTypeId and
                    // JobTaskItems.DisplayedControlTypeId both point here with Restrict. A control
                    // type that any field definition or recorded answer still uses cannot be
                    // deleted.
                    table.PrimaryKey("PK_ControlTypes", x => x.Id);
                });

            // The key is an int, while AssetTypes and similar lookup tables use long keys.
            // AlviLinGroups.DataRestrictionId is declared as an int to match. ClaimType,
            // ClaimValue and Name are all optional.
            migrationBuilder.CreateTable(
                name: "DataRestriction",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ClaimType = table.Column<string>(nullable: true),
                    ClaimValue = table.Column<string>(nullable: true),
                    CreatedBy = table.Column<string>(maxLength: 256, nullable: true),
                    CreatedTime = table.Column<DateTime>(nullable: false),
                    ModifiedBy = table.Column<string>(maxLength: 256, nullable: true),
                    ModifiedTime = table.Column<DateTime>(nullable: false),
                    Name = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    // AlviLinGroups refers to this key with Restrict. A data restriction that is
                    // still attached to any group stays until that group's DataRestrictionId is
                    // cleared.
                    table.PrimaryKey("PK_DataRestriction", x => x.Id);
                });

            // AppSettings and Views are required text columns with no declared length, so every
            // profile must carry both, even if only as empty strings. Groups is optional.
            // IsDefault is a plain required flag, and the schema itself does not limit how many
            // rows may have it set.
            migrationBuilder.CreateTable(
                name: "DeviceProfiles",
                columns: table => new
                {
                    Id = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    AppSettings = table.Column<string>(nullable: false),
                    CreatedBy = table.Column<string>(maxLength: 256, nullable: true),
                    CreatedTime = table.Column<DateTime>(nullable: false),
                    Description = table.Column<string>(maxLength: 500, nullable: true),
                    Groups = table.Column<string>(nullable: true),
                    IsDefault = table.Column<bool>(nullable: false),
                    IsDeleted = table.Column<bool>(nullable: false),
                    ModifiedBy = table.Column<string>(maxLength: 256, nullable: true),
                    ModifiedTime = table.Column<DateTime>(nullable: false),
                    Name = table.Column<string>(maxLength: 50, nullable: false),
                    Views = table.Column<string>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DeviceProfiles", x => x.Id);
                });

            // Rate is a required float, and Category and Name are optional labels of up to 100
            // characters. The table has no created, modified or deleted columns, so changes to a
            // row leave no audit trace in it.
            migrationBuilder.CreateTable(
                name: "GeocodeReliabilityMatrices",
                columns: table => new
                {
                    Id = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Category = table.Column<string>(maxLength: 100, nullable: true),
                    Name = table.Column<string>(maxLength: 100, nullable: true),
                    Rate = table.Column<float>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_GeocodeReliabilityMatrices", x => x.Id);
                });

            // Attributes are stored as Name, Type and Value text. Type is capped at 32 characters
            // and Value at 1000. The same layout appears in PrePopulationAttributes,
            // AssetTypeAttributes, AssetAttributes and WorkstreamAttributes, so a value of any
            // kind is kept as a string and must be parsed by whoever reads it.
            migrationBuilder.CreateTable(
                name: "GlobalAttributes",
                columns: table => new
                {
                    Id = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CreatedBy = table.Column<string>(maxLength: 256, nullable: true),
                    CreatedTime = table.Column<DateTime>(nullable: false),
                    IsDeleted = table.Column<bool>(nullable: false),
                    ModifiedBy = table.Column<string>(maxLength: 256, nullable: true),
                    ModifiedTime = table.Column<DateTime>(nullable: false),
                    Name = table.Column<string>(maxLength: 50, nullable: true),
                    Type = table.Column<string>(maxLength: 32, nullable: true),
                    Value = table.Column<string>(maxLength: 1000, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_GlobalAttributes", x => x.Id);
                });

            // This is the address register. GPSCoordinate_Hdop, _Latitude and _Longitude are
            // nullable doubles, and Confidence and Precision are nullable floats.
            // LocationReferences and LocationVersions depend on this table with cascading deletes.
            // Location rows that point here use Restrict, so a register row still used by a
            // location cannot be removed.
            migrationBuilder.CreateTable(
                name: "LocationRegisters",
                columns: table => new
                {
                    Id = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Apartment = table.Column<string>(maxLength: 100, nullable: true),
                    BuildingName = table.Column<string>(maxLength: 100, nullable: true),
                    Confidence = table.Column<float>(nullable: true),
                    Country = table.Column<string>(maxLength: 100, nullable: true),
                    CreatedBy = table.Column<string>(maxLength: 256, nullable: true),
                    CreatedTime = table.Column<DateTime>(nullable: false),
                    FlatOrUnit = table.Column<string>(maxLength: 100, nullable: true),
                    LocationDescription = table.Column<string>(maxLength: 500, nullable: true),
                    ModifiedBy = table.Column<string>(maxLength: 256, nullable: true),
                    ModifiedTime = table.Column<DateTime>(nullable: false),
                    PostCode = table.Column<string>(maxLength: 25, nullable: true),
                    Precision = table.Column<float>(nullable: true),
                    StateTerritory = table.Column<string>(maxLength: 100, nullable: true),
                    StreetName = table.Column<string>(maxLength: 100, nullable: true),
                    StreetNumber = table.Column<string>(maxLength: 50, nullable: true),
                    StreetType = table.Column<string>(maxLength: 50, nullable: true),
                    Suburb = table.Column<string>(maxLength: 100, nullable: true),
                    TownCity = table.Column<string>(maxLength: 100, nullable: true),
                    Zone = table.Column<string>(maxLength: 10, nullable: true),
                    GPSCoordinate_Hdop = table.Column<double>(nullable: true),
                    GPSCoordinate_Latitude = table.Column<double>(nullable: true),
                    GPSCoordinate_Longitude = table.Column<double>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LocationRegisters", x => x.Id);
                });

            // Organisations use an autoincrement long key. Contact.OrganisationId,
            // Location.OrganisationId and Workstreams.WorkstreamOrganisationId all point here with
            // Restrict. An organisation that still has contacts, locations or workstreams cannot
            // be deleted until those rows are detached or removed.
            migrationBuilder.CreateTable(
                name: "Organisations",
                columns: table => new
                {
                    Id = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CreatedBy = table.Column<string>(maxLength: 256, nullable: true),
                    CreatedTime = table.Column<DateTime>(nullable: false),
                    Description = table.Column<string>(maxLength: 1000, nullable: true),
                    IsActive = table.Column<bool>(nullable: false),
                    IsDeleted = table.Column<bool>(nullable: false),
                    LandscapeImageUrl = table.Column<string>(maxLength: 500, nullable: true),
                    ModifiedBy = table.Column<string>(maxLength: 256, nullable: true),
                    ModifiedTime = table.Column<DateTime>(nullable: false),
                    Name = table.Column<string>(maxLength: 50, nullable: false),
                    PortraitImageUrl = table.Column<string>(maxLength: 500, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Organisations", x => x.Id);
                });

            // This table has no IsDeleted column, and Active is its only status flag, so a type is
            // retired by clearing Active rather than by soft deletion. Name is required and
            // limited to 50 characters.
            migrationBuilder.CreateTable(
                name: "OrganisationTypes",
                columns: table => new
                {
                    Id = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Active = table.Column<bool>(nullable: false),
                    CreatedBy = table.Column<string>(maxLength: 256, nullable: true),
                    CreatedTime = table.Column<DateTime>(nullable: false),
                    ModifiedBy = table.Column<string>(maxLength: 256, nullable: true),
                    ModifiedTime = table.Column<DateTime>(nullable: false),
                    Name = table.Column<string>(maxLength: 50, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_OrganisationTypes", x => x.Id);
                });

            // The layout matches GlobalAttributes. WorkflowTaskRuleActions points here three times
            // with Restrict: through SourceAttributeId, TargetAttributeId and
            // ToggleVisibilityWorkflowTaskRuleAction_SourceAttributeId. An attribute named by any
            // rule action in any of those roles cannot be deleted.
            migrationBuilder.CreateTable(
                name: "PrePopulationAttributes",
                columns: table => new
                {
                    Id = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CreatedBy = table.Column<string>(maxLength: 256, nullable: true),
                    CreatedTime = table.Column<DateTime>(nullable: false),
                    IsDeleted = table.Column<bool>(nullable: false),
                    ModifiedBy = table.Column<string>(maxLength: 256, nullable: true),
                    ModifiedTime = table.Column<DateTime>(nullable: false),
                    Name = table.Column<string>(maxLength: 50, nullable: true),
                    Type = table.Column<string>(maxLength: 32, nullable: true),
                    Value = table.Column<string>(maxLength: 1000, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PrePopulationAttributes", x => x.Id);
                });

            // Report definitions, whose Parameters column is unbounded text. The table name is
            // singular. WorkflowTaskItems and JobTaskItems reference it by that exact name, so
            // renaming it means changing both of their foreign keys as well.
            migrationBuilder.CreateTable(
                name: "ReportTemplate",
                columns: table => new
                {
                    Id = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Description = table.Column<string>(maxLength: 1000, nullable: true),
                    Name = table.Column<string>(maxLength: 100, nullable: true),
                    Parameters = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ReportTemplate", x => x.Id);
                });

            // StartDate, EndDate and Title are required, while the three recurrence columns are
            // optional strings. The schema has no check constraint, so it does not enforce that
            // EndDate falls after StartDate. Any such rule has to be kept by the code that writes
            // schedules.
            migrationBuilder.CreateTable(
                name: "Schedules",
                columns: table => new
                {
                    Id = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CreatedBy = table.Column<string>(maxLength: 256, nullable: true),
                    CreatedTime = table.Column<DateTime>(nullable: false),
                    Description = table.Column<string>(maxLength: 250, nullable: true),
                    EndDate = table.Column<DateTime>(nullable: false),
                    IsAllDay = table.Column<bool>(nullable: false),
                    ModifiedBy = table.Column<string>(maxLength: 256, nullable: true),
                    ModifiedTime = table.Column<DateTime>(nullable: false),
                    RecurrenceException = table.Column<string>(maxLength: 256, nullable: true),
                    RecurrenceId = table.Column<string>(maxLength: 50, nullable: true),
                    RecurrenceRule = table.Column<string>(nullable: true),
                    StartDate = table.Column<DateTime>(nullable: false),
                    Title = table.Column<string>(maxLength: 50, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Schedules", x => x.Id);
                });

            // The columns match Organisations except that there is no Description and no IsActive.
            // Deletion is marked only by IsDeleted.
            migrationBuilder.CreateTable(
                name: "ServiceProviders",
                columns: table => new
                {
                    Id = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CreatedBy = table.Column<string>(maxLength: 256, nullable: true),
                    CreatedTime = table.Column<DateTime>(nullable: false),
                    IsDeleted = table.Column<bool>(nullable: false),
                    LandscapeImageUrl = table.Column<string>(maxLength: 500, nullable: true),
                    ModifiedBy = table.Column<string>(maxLength: 256, nullable: true),
                    ModifiedTime = table.Column<DateTime>(nullable: false),
                    Name = table.Column<string>(maxLength: 50, nullable: false),
                    PortraitImageUrl = table.Column<string>(maxLength: 500, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ServiceProviders", x => x.Id);
                });

            // The table is keyed by a Guid without autoincrement, so the application generates
            // each Id. Each row holds a Name and Value pair with a required InQueue flag. Only
            // modified-audit columns are present, so a row does not record when it was first
            // created.
            migrationBuilder.CreateTable(
                name: "SyncSettings",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    InQueue = table.Column<bool>(nullable: false),
                    ModifiedBy = table.Column<string>(maxLength: 256, nullable: true),
                    ModifiedTime = table.Column<DateTime>(nullable: false),
                    Name = table.Column<string>(nullable: true),
                    Value = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SyncSettings", x => x.Id);
                });

            // JobId, JobTaskId, UserId and AssignedUserId are plain columns with no foreign keys.
            // Log rows therefore survive deletion of the jobs, tasks and users they name, and
            // nothing checks that those ids exist. ActivityType and Platform are stored as
            // required integers. The three GPS_ columns and ProcessDateTime may be NULL.
            migrationBuilder.CreateTable(
                name: "UserActivityLogs",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    ActivityType = table.Column<int>(nullable: false),
                    AssignedUserId = table.Column<string>(maxLength: 50, nullable: true),
                    JobId = table.Column<Guid>(nullable: true),
                    JobTaskId = table.Column<Guid>(nullable: true),
                    Platform = table.Column<int>(nullable: false),
                    ProcessDateTime = table.Column<DateTime>(nullable: true),
                    TimeStamp = table.Column<DateTime>(nullable: false),
                    UserId = table.Column<string>(maxLength: 50, nullable: true),
                    VersionInfo = table.Column<string>(maxLength: 50, nullable: true),
                    GPS_Hdop = table.Column<double>(nullable: true),
                    GPS_Latitude = table.Column<double>(nullable: true),
                    GPS_Longitude = table.Column<double>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserActivityLogs", x => x.Id);
                });

            // Lists may nest through ParentValidValueListId, which is a self reference.
            // Version_Major and Version_Minor are nullable ints, so a list with no version stores
            // NULL in both, and a list at version 2.1 stores 2 and 1.
            migrationBuilder.CreateTable(
                name: "ValidValueLists",
                columns: table => new
                {
                    Id = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CreatedBy = table.Column<string>(maxLength: 256, nullable: true),
                    CreatedTime = table.Column<DateTime>(nullable: false),
                    Description = table.Column<string>(maxLength: 1000, nullable: true),
                    IsDeleted = table.Column<bool>(nullable: false),
                    ModifiedBy = table.Column<string>(maxLength: 256, nullable: true),
                    ModifiedTime = table.Column<DateTime>(nullable: false),
                    Name = table.Column<string>(maxLength: 100, nullable: false),
                    ParentValidValueListId = table.Column<long>(nullable: true),
                    Version_Major = table.Column<int>(nullable: true),
                    Version_Minor = table.Column<int>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ValidValueLists", x => x.Id);
                    // Restrict on the self reference means a parent list cannot be deleted while
                    // child lists point at it. Children must be deleted or given another parent
                    // first.
                    table.ForeignKey(
                        name: "FK_ValidValueLists_ValidValueLists_ParentValidValueListId",
                        column: x => x.ParentValidValueListId,
                        principalTable: "ValidValueLists",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // WorkCycles use the same nullable Version_Major and Version_Minor pair as
            // ValidValueLists. WorkCycleStatuses and Workflows both point here with Restrict, so a
            // cycle that still has statuses or workflows cannot be removed.
            migrationBuilder.CreateTable(
                name: "WorkCycles",
                columns: table => new
                {
                    Id = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CreatedBy = table.Column<string>(maxLength: 256, nullable: true),
                    CreatedTime = table.Column<DateTime>(nullable: false),
                    Description = table.Column<string>(maxLength: 1000, nullable: true),
                    IsDeleted = table.Column<bool>(nullable: false),
                    ModifiedBy = table.Column<string>(maxLength: 256, nullable: true),
                    ModifiedTime = table.Column<DateTime>(nullable: false),
                    Name = table.Column<string>(maxLength: 50, nullable: false),
                    Version_Major = table.Column<int>(nullable: true),
                    Version_Minor = table.Column<int>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_WorkCycles", x => x.Id);
                });

            // Claims attached to a role. RoleId is required, so every claim belongs to exactly one
            // role.
            migrationBuilder.CreateTable(
                name: "AspNetRoleClaims",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ClaimType = table.Column<string>(nullable: true),
                    ClaimValue = table.Column<string>(nullable: true),
                    RoleId = table.Column<string>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AspNetRoleClaims", x => x.Id);
                    // Cascade means that deleting a role deletes all of its claims with it.
                    table.ForeignKey(
                        name: "FK_AspNetRoleClaims_AspNetRoles_RoleId",
                        column: x => x.RoleId,
                        principalTable: "AspNetRoles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Claims attached to a user. UserId is required, so a claim cannot exist without its
            // user.
            migrationBuilder.CreateTable(
                name: "AspNetUserClaims",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ClaimType = table.Column<string>(nullable: true),
                    ClaimValue = table.Column<string>(nullable: true),
                    UserId = table.Column<string>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AspNetUserClaims", x => x.Id);
                    // Cascade means that deleting a user also deletes that user's claims.
                    table.ForeignKey(
                        name: "FK_AspNetUserClaims_AspNetUsers_UserId",
                        column: x => x.UserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // External logins keyed by the pair of LoginProvider and ProviderKey. The same
            // external account can therefore map to at most one user row.
            migrationBuilder.CreateTable(
                name: "AspNetUserLogins",
                columns: table => new
                {
                    LoginProvider = table.Column<string>(nullable: false),
                    ProviderKey = table.Column<string>(nullable: false),
                    ProviderDisplayName = table.Column<string>(nullable: true),
                    UserId = table.Column<string>(nullable: false)
                },
                constraints: table =>
                {
                    // The key is composite. The same ProviderKey may appear under two different
                    // providers, but a second row with the same provider and key is rejected.
                    table.PrimaryKey("PK_AspNetUserLogins", x => new { x.LoginProvider, x.ProviderKey });
                    // Cascade means that deleting a user also removes every external login that
                    // points at them.
                    table.ForeignKey(
                        name: "FK_AspNetUserLogins_AspNetUsers_UserId",
                        column: x => x.UserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // This is a pure link table between users and roles. Its composite key stops the same
            // role from being assigned to the same user twice.
            migrationBuilder.CreateTable(
                name: "AspNetUserRoles",
                columns: table => new
                {
                    UserId = table.Column<string>(nullable: false),
                    RoleId = table.Column<string>(nullable: false)
                },
                constraints: table =>
                {
                    // The key order is UserId then RoleId. IX_AspNetUserRoles_RoleId, created
                    // later, covers lookups that start from the role side.
                    table.PrimaryKey("PK_AspNetUserRoles", x => new { x.UserId, x.RoleId });
                    // Cascade from roles means that deleting a role removes all of its user links.
                    table.ForeignKey(
                        name: "FK_AspNetUserRoles_AspNetRoles_RoleId",
                        column: x => x.RoleId,
                        principalTable: "AspNetRoles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Cascade from users means that deleting a user removes all of their role
                    // links. Together with the role side, a link row never outlives either end.
                    table.ForeignKey(
                        name: "FK_AspNetUserRoles_AspNetUsers_UserId",
                        column: x => x.UserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Tokens are keyed by user, provider and token name. A user can therefore hold at most
            // one token of each name per provider, and Value may be NULL.
            migrationBuilder.CreateTable(
                name: "AspNetUserTokens",
                columns: table => new
                {
                    UserId = table.Column<string>(nullable: false),
                    LoginProvider = table.Column<string>(nullable: false),
                    Name = table.Column<string>(nullable: false),
                    Value = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    // The key order is UserId, LoginProvider, Name. Lookups by user alone can use
                    // this key without a separate index.
                    table.PrimaryKey("PK_AspNetUserTokens", x => new { x.UserId, x.LoginProvider, x.Name });
                    table.ForeignKey(
                        name: "FK_AspNetUserTokens_AspNetUsers_UserId",
                        column: x => x.UserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Attributes defined on an asset type. AssetTypeId is nullable, so an attribute row
            // may exist with no type. When it is set, Restrict keeps the type from being deleted
            // while the attribute still exists.
            migrationBuilder.CreateTable(
                name: "AssetTypeAttributes",
                columns: table => new
                {
                    Id = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    AssetTypeId = table.Column<long>(nullable: true),
                    CreatedBy = table.Column<string>(maxLength: 256, nullable: true),
                    CreatedTime = table.Column<DateTime>(nullable: false),
                    IsDeleted = table.Column<bool>(nullable: false),
                    ModifiedBy = table.Column<string>(maxLength: 256, nullable: true),
                    ModifiedTime = table.Column<DateTime>(nullable: false),
                    Name = table.Column<string>(maxLength: 50, nullable: true),
                    Type = table.Column<string>(maxLength: 32, nullable: true),
                    Value = table.Column<string>(maxLength: 1000, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssetTypeAttributes", x => x.Id);
                    table.ForeignKey(
                        name: "FK_AssetTypeAttributes_AssetTypes_AssetTypeId",
                        column: x => x.AssetTypeId,
                        principalTable: "AssetTypes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Reference type and value pairs for a register entry. LocationRegisterId is required,
            // so every row belongs to exactly one register entry.
            migrationBuilder.CreateTable(
                name: "LocationReferences",
                columns: table => new
                {
                    Id = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    LocationRegisterId = table.Column<long>(nullable: false),
                    ReferenceType = table.Column<string>(maxLength: 100, nullable: true),
                    ReferenceValue = table.Column<string>(maxLength: 100, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LocationReferences", x => x.Id);
                    // Cascade means these rows are deleted together with their register entry.
                    table.ForeignKey(
                        name: "FK_LocationReferences_LocationRegisters_LocationRegisterId",
                        column: x => x.LocationRegisterId,
                        principalTable: "LocationRegisters",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Snapshots of a register entry. Each carries the full address plus the source
            // columns: LocationSource, a required int, along with Method, Operation and
            // LocationSourceTag. IsPartialMatch is nullable, so rows written without a geocoder
            // verdict hold NULL.
            migrationBuilder.CreateTable(
                name: "LocationVersions",
                columns: table => new
                {
                    Id = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Apartment = table.Column<string>(maxLength: 100, nullable: true),
                    BuildingName = table.Column<string>(maxLength: 100, nullable: true),
                    Confidence = table.Column<float>(nullable: true),
                    Country = table.Column<string>(maxLength: 100, nullable: true),
                    CreatedBy = table.Column<string>(maxLength: 256, nullable: true),
                    CreatedTime = table.Column<DateTime>(nullable: false),
                    FlatOrUnit = table.Column<string>(maxLength: 100, nullable: true),
                    IsPartialMatch = table.Column<bool>(nullable: true),
                    LocationDescription = table.Column<string>(maxLength: 500, nullable: true),
                    LocationRegisterId = table.Column<long>(nullable: false),
                    LocationSource = table.Column<int>(nullable: false),
                    LocationSourceTag = table.Column<string>(maxLength: 100, nullable: true),
                    LocationType = table.Column<string>(nullable: true),
                    Method = table.Column<string>(maxLength: 50, nullable: true),
                    ModifiedBy = table.Column<string>(maxLength: 256, nullable: true),
                    ModifiedTime = table.Column<DateTime>(nullable: false),
                    Operation = table.Column<string>(maxLength: 50, nullable: true),
                    PostCode = table.Column<string>(maxLength: 25, nullable: true),
                    Precision = table.Column<float>(nullable: true),
                    ServiceAddressType = table.Column<string>(nullable: true),
                    ServiceProviderPlaceId = table.Column<string>(nullable: true),
                    StateTerritory = table.Column<string>(maxLength: 100, nullable: true),
                    StreetName = table.Column<string>(maxLength: 100, nullable: true),
                    StreetNumber = table.Column<string>(maxLength: 50, nullable: true),
                    StreetType = table.Column<string>(maxLength: 50, nullable: true),
                    Suburb = table.Column<string>(maxLength: 100, nullable: true),
                    TownCity = table.Column<string>(maxLength: 100, nullable: true),
                    Zone = table.Column<string>(maxLength: 10, nullable: true),
                    GPSCoordinate_Hdop = table.Column<double>(nullable: true),
                    GPSCoordinate_Latitude = table.Column<double>(nullable: true),
                    GPSCoordinate_Longitude = table.Column<double>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LocationVersions", x => x.Id);
                    // Cascade means that deleting a register entry removes its whole version
                    // history.
                    table.ForeignKey(
                        name: "FK_LocationVersions_LocationRegisters_LocationRegisterId",
                        column: x => x.LocationRegisterId,
                        principalTable: "LocationRegisters",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Items of a value list, ordered by ItemOrder. ItemValue is required and capped at 256
            // characters. Items can nest through ParentValidValueListItemId, so a dependent list
            // can restrict which child items apply under a chosen parent item.
            migrationBuilder.CreateTable(
                name: "ValidValueListItems",
                columns: table => new
                {
                    Id = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CreatedBy = table.Column<string>(maxLength: 256, nullable: true),
                    CreatedTime = table.Column<DateTime>(nullable: false),
                    IsDeleted = table.Column<bool>(nullable: false),
                    ItemOrder = table.Column<int>(nullable: false),
                    ItemValue = table.Column<string>(maxLength: 256, nullable: false),
                    ModifiedBy = table.Column<string>(maxLength: 256, nullable: true),
                    ModifiedTime = table.Column<DateTime>(nullable: false),
                    ParentValidValueListItemId = table.Column<long>(nullable: true),
                    ValidValueListId = table.Column<long>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ValidValueListItems", x => x.Id);
                    // The self reference is Restrict, so an item cannot be removed while child
                    // items still point at it.
                    table.ForeignKey(
                        name: "FK_ValidValueListItems_ValidValueListItems_ParentValidValueListItemId",
                        column: x => x.ParentValidValueListItemId,
                        principalTable: "ValidValueListItems",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // ValidValueListId is nullable, so an item may belong to no list. When it is
                    // set, the list cannot be deleted while it still has items.
                    table.ForeignKey(
                        name: "FK_ValidValueListItems_ValidValueLists_ValidValueListId",
                        column: x => x.ValidValueListId,
                        principalTable: "ValidValueLists",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Statuses of a work cycle, ordered by the required Sequence. IsCompletedStatus is a
            // required flag, and MarkerColor is optional text of up to 20 characters.
            // Jobs.CurrentStatusId and JobItems.StatusId point here with Restrict, so a status
            // still held by a job or job item cannot be deleted.
            migrationBuilder.CreateTable(
                name: "WorkCycleStatuses",
                columns: table => new
                {
                    Id = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CreatedBy = table.Column<string>(maxLength: 256, nullable: true),
                    CreatedTime = table.Column<DateTime>(nullable: false),
                    Description = table.Column<string>(maxLength: 1000, nullable: true),
                    IsCompletedStatus = table.Column<bool>(nullable: false),
                    IsDeleted = table.Column<bool>(nullable: false),
                    MarkerColor = table.Column<string>(maxLength: 20, nullable: true),
                    ModifiedBy = table.Column<string>(maxLength: 256, nullable: true),
                    ModifiedTime = table.Column<DateTime>(nullable: false),
                    Name = table.Column<string>(maxLength: 50, nullable: false),
                    Sequence = table.Column<int>(nullable: false),
                    WorkCycleId = table.Column<long>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_WorkCycleStatuses", x => x.Id);
                    // WorkCycleId is nullable, so a status can exist with no cycle. When it is
                    // set, the cycle cannot be deleted out from under it.
                    table.ForeignKey(
                        name: "FK_WorkCycleStatuses_WorkCycles_WorkCycleId",
                        column: x => x.WorkCycleId,
                        principalTable: "WorkCycles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Workflow definitions. The foreign-key column is spelled WorkcycleId with a
            // lower-case c, and IX_Workflows_WorkcycleId uses the same spelling, so any rename
            // must change both. The seven InProcess…Edit columns are required booleans, and
            // EstimatedDuration is a required long.
            migrationBuilder.CreateTable(
                name: "Workflows",
                columns: table => new
                {
                    Id = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CreatedBy = table.Column<string>(maxLength: 256, nullable: true),
                    CreatedTime = table.Column<DateTime>(nullable: false),
                    Description = table.Column<string>(maxLength: 1000, nullable: true),
                    EstimatedDuration = table.Column<long>(nullable: false),
                    InProcessAssetEdit = table.Column<bool>(nullable: false),
                    InProcessAttachmentEdit = table.Column<bool>(nullable: false),
                    InProcessAttributeEdit = table.Column<bool>(nullable: false),
                    InProcessContactEdit = table.Column<bool>(nullable: false),
                    InProcessLocationEdit = table.Column<bool>(nullable: false),
                    InProcessPhotoEdit = table.Column<bool>(nullable: false),
                    InProcessScheduleEdit = table.Column<bool>(nullable: false),
                    IsDeleted = table.Column<bool>(nullable: false),
                    Key = table.Column<string>(maxLength: 50, nullable: true),
                    ModifiedBy = table.Column<string>(maxLength: 256, nullable: true),
                    ModifiedTime = table.Column<DateTime>(nullable: false),
                    Name = table.Column<string>(maxLength: 50, nullable: false),
                    WorkcycleId = table.Column<long>(nullable: true),
                    Version_Major = table.Column<int>(nullable: true),
                    Version_Minor = table.Column<int>(nullable: true)
                },
                constraints: table =>
                {
                    // WorkflowItem cascades from this key, but WorkflowItem rows are in turn
                    // referenced by restricting keys. Suppose a workflow has one item that a
                    // JobItem or a WorkflowTaskItems row points at: deleting the workflow tries to
                    // cascade into that item and fails. Jobs and Workstreams also restrict the
                    // workflow directly.
                    table.PrimaryKey("PK_Workflows", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Workflows_WorkCycles_WorkcycleId",
                        column: x => x.WorkcycleId,
                        principalTable: "WorkCycles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // One table holds every workflow item kind, told apart by the required Discriminator.
            // AppendAssetName and WorkflowTaskSetId are nullable because only some kinds fill
            // them. WorkflowId is required, so every item belongs to a workflow. TaskKey is
            // optional text of up to 50 characters.
            migrationBuilder.CreateTable(
                name: "WorkflowItem",
                columns: table => new
                {
                    Id = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    AssetTypeFilterId = table.Column<long>(nullable: true),
                    CanAppend = table.Column<bool>(nullable: false),
                    CreatedBy = table.Column<string>(maxLength: 256, nullable: true),
                    CreatedTime = table.Column<DateTime>(nullable: false),
                    Description = table.Column<string>(maxLength: 1000, nullable: true),
                    Discriminator = table.Column<string>(nullable: false),
                    IsDefault = table.Column<bool>(nullable: false),
                    IsDeleted = table.Column<bool>(nullable: false),
                    IsRepeated = table.Column<bool>(nullable: false),
                    ModifiedBy = table.Column<string>(maxLength: 256, nullable: true),
                    ModifiedTime = table.Column<DateTime>(nullable: false),
                    Name = table.Column<string>(maxLength: 100, nullable: true),
                    Sequence = table.Column<int>(nullable: false),
                    TaskKey = table.Column<string>(maxLength: 50, nullable: true),
                    WorkflowId = table.Column<long>(nullable: false),
                    AppendAssetName = table.Column<bool>(nullable: true),
                    WorkflowTaskSetId = table.Column<long>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_WorkflowItem", x => x.Id);
                    // AssetTypeFilterId is an optional filter. An asset type that is still used as
                    // a filter cannot be deleted.
                    table.ForeignKey(
                        name: "FK_WorkflowItem_AssetTypes_AssetTypeFilterId",
                        column: x => x.AssetTypeFilterId,
                        principalTable: "AssetTypes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Cascade means that deleting a workflow tries to delete its items. It
                    // succeeds only when no restricting key points at any of those items.
                    table.ForeignKey(
                        name: "FK_WorkflowItem_Workflows_WorkflowId",
                        column: x => x.WorkflowId,
                        principalTable: "Workflows",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Items nest under a task-set row of this same table. A set cannot be deleted
                    // while items still point at it, even when the workflow cascade reaches both,
                    // unless the database happens to remove the children first.
                    table.ForeignKey(
                        name: "FK_WorkflowItem_WorkflowItem_WorkflowTaskSetId",
                        column: x => x.WorkflowTaskSetId,
                        principalTable: "WorkflowItem",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Attachment templates, optionally tied to a workflow item through WorkflowTaskId,
            // which points into WorkflowItem. AlviLinGroups.AttachmentTypeTemplateId points back
            // at this table, and that is why this table has to be created before AlviLinGroups.
            // Name is required.
            migrationBuilder.CreateTable(
                name: "GlobalAttachmentTypeTemplates",
                columns: table => new
                {
                    Id = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CreatedBy = table.Column<string>(maxLength: 256, nullable: true),
                    CreatedTime = table.Column<DateTime>(nullable: false),
                    ModifiedBy = table.Column<string>(maxLength: 256, nullable: true),
                    ModifiedTime = table.Column<DateTime>(nullable: false),
                    Name = table.Column<string>(maxLength: 50, nullable: false),
                    Type = table.Column<string>(maxLength: 50, nullable: true),
                    WorkflowTaskId = table.Column<long>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_GlobalAttachmentTypeTemplates", x => x.Id);
                    // Restrict means a workflow item cannot be deleted while templates still point
                    // at it. This is another key that can block the workflow-to-item cascade.
                    table.ForeignKey(
                        name: "FK_GlobalAttachmentTypeTemplates_WorkflowItem_WorkflowTaskId",
                        column: x => x.WorkflowTaskId,
                        principalTable: "WorkflowItem",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Field definitions of a workflow item. TaskItemKey is required here, while
            // JobTaskItems allows it to be NULL. The query builder matches answers through
            // WorkflowTaskItem.TaskItemKey, so a recorded answer whose WorkflowTaskItemId is NULL
            // can never match a key.
            migrationBuilder.CreateTable(
                name: "WorkflowTaskItems",
                columns: table => new
                {
                    Id = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CreatedBy = table.Column<string>(maxLength: 256, nullable: true),
                    CreatedTime = table.Column<DateTime>(nullable: false),
                    DefaultValue = table.Column<string>(maxLength: 256, nullable: true),
                    DisplayedControlTypeId = table.Column<long>(nullable: true),
                    IsDeleted = table.Column<bool>(nullable: false),
                    Label = table.Column<string>(maxLength: 50, nullable: true),
                    ModifiedBy = table.Column<string>(maxLength: 256, nullable: true),
                    ModifiedTime = table.Column<DateTime>(nullable: false),
                    Name = table.Column<string>(maxLength: 50, nullable: false),
                    ParentVVLOptionFilter = table.Column<string>(maxLength: 50, nullable: true),
                    ReportTemplateId = table.Column<long>(nullable: true),
                    Sequence = table.Column<int>(nullable: false),
                    Suffix = table.Column<string>(maxLength: 50, nullable: true),
                    TaskItemKey = table.Column<string>(maxLength: 50, nullable: false),
                    ValidValueListId = table.Column<long>(nullable: true),
                    WorkflowItemId = table.Column<long>(nullable: true)
                },
                constraints: table =>
                {
                    // JobTaskItems.WorkflowTaskItemId and InputValidationRules.WorkflowTaskItemId
                    // point at this key with Restrict. A field definition with recorded answers or
                    // validation rules cannot be deleted.
                    table.PrimaryKey("PK_WorkflowTaskItems", x => x.Id);
                    // All four references of this table are Restrict. A control type, report
                    // template or value list that a field still uses stays in place.
                    table.ForeignKey(
                        name: "FK_WorkflowTaskItems_ControlTypes_DisplayedControlTypeId",
                        column: x => x.DisplayedControlTypeId,
                        principalTable: "ControlTypes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_WorkflowTaskItems_ReportTemplate_ReportTemplateId",
                        column: x => x.ReportTemplateId,
                        principalTable: "ReportTemplate",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_WorkflowTaskItems_ValidValueLists_ValidValueListId",
                        column: x => x.ValidValueListId,
                        principalTable: "ValidValueLists",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Restrict on the owning item means that when a workflow delete cascades into
                    // an item that still has fields, the whole delete fails. The fields must be
                    // removed first.
                    table.ForeignKey(
                        name: "FK_WorkflowTaskItems_WorkflowItem_WorkflowItemId",
                        column: x => x.WorkflowItemId,
                        principalTable: "WorkflowItem",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Rules on a workflow item. TaskRuleTrigger and TaskRuleType are stored as required
            // integers, Condition is unbounded text, and Sequence sets the order of rules on the
            // same item.
            migrationBuilder.CreateTable(
                name: "WorkflowTaskRules",
                columns: table => new
                {
                    Id = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Condition = table.Column<string>(nullable: true),
                    CreatedBy = table.Column<string>(maxLength: 256, nullable: true),
                    CreatedTime = table.Column<DateTime>(nullable: false),
                    Description = table.Column<string>(maxLength: 1000, nullable: true),
                    IsDeleted = table.Column<bool>(nullable: false),
                    ModifiedBy = table.Column<string>(maxLength: 256, nullable: true),
                    ModifiedTime = table.Column<DateTime>(nullable: false),
                    Name = table.Column<string>(maxLength: 50, nullable: false),
                    Sequence = table.Column<int>(nullable: false),
                    TaskItemKey = table.Column<string>(maxLength: 50, nullable: true),
                    TaskRuleTrigger = table.Column<int>(nullable: false),
                    TaskRuleType = table.Column<int>(nullable: false),
                    WorkflowTask_Id = table.Column<long>(nullable: false)
                },
                constraints: table =>
                {
                    // WorkflowTaskRuleActions cascades from this key, so the actions of a rule go
                    // with it.
                    table.PrimaryKey("PK_WorkflowTaskRules", x => x.Id);
                    // Cascade means that deleting a workflow item deletes its rules, and through
                    // them the rules' actions. That chain still stops at any Restrict that points
                    // into WorkflowItem.
                    table.ForeignKey(
                        name: "FK_WorkflowTaskRules_WorkflowItem_WorkflowTask_Id",
                        column: x => x.WorkflowTask_Id,
                        principalTable: "WorkflowItem",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Groups with an optional data restriction and an optional attachment template.
            // DataRestrictionId is an int to match DataRestriction.Id. The Default Group row with
            // Id 1 is inserted only once this table exists, in CreateIndexesAndSeedData.
            migrationBuilder.CreateTable(
                name: "AlviLinGroups",
                columns: table => new
                {
                    Id = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    AttachmentTypeTemplateId = table.Column<long>(nullable: true),
                    CreatedBy = table.Column<string>(maxLength: 256, nullable: true),
                    CreatedTime = table.Column<DateTime>(nullable: false),
                    DataRestrictionId = table.Column<int>(nullable: true),
                    Description = table.Column<string>(maxLength: 1000, nullable: true),
                    IsDeleted = table.Column<bool>(nullable: false),
                    ModifiedBy = table.Column<string>(maxLength: 256, nullable: true),
                    ModifiedTime = table.Column<DateTime>(nullable: false),
                    Name = table.Column<string>(maxLength: 50, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AlviLinGroups", x => x.Id);
                    // AttachmentTypeTemplateId is nullable and Restrict, so a template still
                    // linked to a group cannot be deleted.
                    table.ForeignKey(
                        name: "FK_AlviLinGroups_GlobalAttachmentTypeTemplates_AttachmentTypeTemplateId",
                        column: x => x.AttachmentTypeTemplateId,
                        principalTable: "GlobalAttachmentTypeTemplates",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // DataRestrictionId is nullable and Restrict, so removing a restriction first
                    // needs every group that uses it to be cleared.
                    table.ForeignKey(
                        name: "FK_AlviLinGroups_DataRestriction_DataRestrictionId",
                        column: x => x.DataRestrictionId,
                        principalTable: "DataRestriction",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // One table holds every validation rule kind, told apart by Discriminator. Columns
            // used by only some kinds are nullable. Operation and
            // StringLengthValidationRule_Operation are separate columns, so code that reads a
            // string-length rule must use the prefixed one. ValidationMessage and Type are
            // required.
            migrationBuilder.CreateTable(
                name: "InputValidationRules",
                columns: table => new
                {
                    Id = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CreatedBy = table.Column<string>(maxLength: 256, nullable: true),
                    CreatedTime = table.Column<DateTime>(nullable: false),
                    Discriminator = table.Column<string>(nullable: false),
                    IsDeleted = table.Column<bool>(nullable: false),
                    ModifiedBy = table.Column<string>(maxLength: 256, nullable: true),
                    ModifiedTime = table.Column<DateTime>(nullable: false),
                    Type = table.Column<string>(maxLength: 50, nullable: false),
                    ValidationMessage = table.Column<string>(maxLength: 500, nullable: false),
                    ValidationMode = table.Column<int>(maxLength: 50, nullable: false),
                    WorkflowTaskItemId = table.Column<long>(nullable: true),
                    CompareBySource = table.Column<int>(nullable: true),
                    CompareByTarget = table.Column<int>(nullable: true),
                    CompareToTaskItemKey = table.Column<string>(maxLength: 50, nullable: true),
                    CompareToTaskKey = table.Column<string>(maxLength: 50, nullable: true),
                    Operation = table.Column<int>(nullable: true),
                    SecondaryCompareToTaskItemKey = table.Column<string>(maxLength: 50, nullable: true),
                    SecondaryCompareToTaskKey = table.Column<string>(maxLength: 50, nullable: true),
                    MaxLength = table.Column<int>(nullable: true),
                    MinLength = table.Column<int>(nullable: true),
                    RegExFormat = table.Column<string>(maxLength: 100, nullable: true),
                    Length1 = table.Column<int>(nullable: true),
                    Length2 = table.Column<int>(nullable: true),
                    StringLengthValidationRule_Operation = table.Column<int>(maxLength: 50, nullable: true),
                    MaxValue = table.Column<double>(nullable: true),
                    MinValue = table.Column<double>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_InputValidationRules", x => x.Id);
                    // WorkflowTaskItemId is nullable and Restrict. A field definition with
                    // validation rules cannot be deleted until those rules are removed or
                    // detached.
                    table.ForeignKey(
                        name: "FK_InputValidationRules_WorkflowTaskItems_WorkflowTaskItemId",
                        column: x => x.WorkflowTaskItemId,
                        principalTable: "WorkflowTaskItems",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Every rule action kind shares this table, told apart by Discriminator. Besides Id,
            // Discriminator, the audit columns and IsDeleted, only Type and WorkflowTaskRuleId are
            // required. Source columns appear twice, once plain and once with the
            // ToggleVisibilityWorkflowTaskRuleAction_ prefix, so that kind keeps its own values.
            // Code reading toggle actions must use the prefixed set.
            migrationBuilder.CreateTable(
                name: "WorkflowTaskRuleActions",
                columns: table => new
                {
                    Id = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CreatedBy = table.Column<string>(maxLength: 256, nullable: true),
                    CreatedTime = table.Column<DateTime>(nullable: false),
                    Discriminator = table.Column<string>(nullable: false),
                    IsDeleted = table.Column<bool>(nullable: false),
                    ModifiedBy = table.Column<string>(maxLength: 256, nullable: true),
                    ModifiedTime = table.Column<DateTime>(nullable: false),
                    Type = table.Column<string>(maxLength: 50, nullable: false),
                    WorkflowTaskRuleId = table.Column<long>(nullable: false),
                    WorkflowItemToAddId = table.Column<long>(nullable: true),
                    UserId = table.Column<string>(maxLength: 100, nullable: true),
                    WorkCycleStatusId = table.Column<long>(nullable: true),
                    WorkflowItemToDeleteId = table.Column<long>(nullable: true),
                    WorkflowTaskItemKeyToHide = table.Column<string>(maxLength: 50, nullable: true),
                    DataSource = table.Column<int>(nullable: true),
                    PrePopulationTarget = table.Column<int>(nullable: true),
                    SourceAssetTypeId = table.Column<long>(nullable: true),
                    SourceAssignedUserProperty = table.Column<string>(maxLength: 50, nullable: true),
                    SourceAttributeId = table.Column<long>(nullable: true),
                    SourceExpression = table.Column<string>(maxLength: 1000, nullable: true),
                    SourceJobContactProperty = table.Column<string>(maxLength: 50, nullable: true),
                    SourceJobLocationProperty = table.Column<string>(maxLength: 50, nullable: true),
                    SourceJobOrganisationProperty = table.Column<string>(maxLength: 50, nullable: true),
                    SourceStaticValue = table.Column<string>(maxLength: 50, nullable: true),
                    SourceWorkflowTaskItemKey = table.Column<string>(maxLength: 50, nullable: true),
                    TargetAssetTypeId = table.Column<long>(nullable: true),
                    TargetAttributeId = table.Column<long>(nullable: true),
                    TargetWorkflowTaskItemKey = table.Column<string>(maxLength: 50, nullable: true),
                    WorkflowTaskItemKeyToShow = table.Column<string>(maxLength: 50, nullable: true),
                    ToggleVisibilityWorkflowTaskRuleAction_DataSource = table.Column<int>(nullable: true),
                    PrePopulateOnHide = table.Column<bool>(nullable: true),
                    ToggleVisibilityWorkflowTaskRuleAction_SourceAssetTypeId = table.Column<long>(nullable: true),
                    ToggleVisibilityWorkflowTaskRuleAction_SourceAssignedUserProperty = table.Column<string>(maxLength: 50, nullable: true),
                    ToggleVisibilityWorkflowTaskRuleAction_SourceAttributeId = table.Column<long>(nullable: true),
                    ToggleVisibilityWorkflowTaskRuleAction_SourceExpression = table.Column<string>(maxLength: 1000, nullable: true),
                    ToggleVisibilityWorkflowTaskRuleAction_SourceJobContactProperty = table.Column<string>(maxLength: 50, nullable: true),
                    ToggleVisibilityWorkflowTaskRuleAction_SourceJobLocationProperty = table.Column<string>(maxLength: 50, nullable: true),
                    ToggleVisibilityWorkflowTaskRuleAction_SourceJobOrganisationProperty = table.Column<string>(maxLength: 50, nullable: true),
                    ToggleVisibilityWorkflowTaskRuleAction_SourceStaticValue = table.Column<string>(maxLength: 50, nullable: true),
                    ToggleVisibilityWorkflowTaskRuleAction_SourceWorkflowTaskItemKey = table.Column<string>(maxLength: 50, nullable: true),
                    WorkflowTaskItemKeyToToggle = table.Column<string>(maxLength: 50, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_WorkflowTaskRuleActions", x => x.Id);
                    // Cascade means that deleting a rule deletes its actions.
                    table.ForeignKey(
                        name: "FK_WorkflowTaskRuleActions_WorkflowTaskRules_WorkflowTaskRuleId",
                        column: x => x.WorkflowTaskRuleId,
                        principalTable: "WorkflowTaskRules",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Restrict means a workflow item that is named as the item to add cannot be
                    // deleted. A workflow cascade that reaches such an item fails.
                    table.ForeignKey(
                        name: "FK_WorkflowTaskRuleActions_WorkflowItem_WorkflowItemToAddId",
                        column: x => x.WorkflowItemToAddId,
                        principalTable: "WorkflowItem",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // The item-to-delete reference behaves the same way, so an item named by any
                    // delete action also blocks its own removal.
                    table.ForeignKey(
                        name: "FK_WorkflowTaskRuleActions_WorkflowItem_WorkflowItemToDeleteId",
                        column: x => x.WorkflowItemToDeleteId,
                        principalTable: "WorkflowItem",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // The source asset type of an action is restricted, so an asset type named
                    // here cannot be deleted.
                    table.ForeignKey(
                        name: "FK_WorkflowTaskRuleActions_AssetTypes_SourceAssetTypeId",
                        column: x => x.SourceAssetTypeId,
                        principalTable: "AssetTypes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // The source pre-population attribute is restricted, matching the asset-type
                    // references above.
                    table.ForeignKey(
                        name: "FK_WorkflowTaskRuleActions_PrePopulationAttributes_SourceAttributeId",
                        column: x => x.SourceAttributeId,
                        principalTable: "PrePopulationAttributes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // The target asset type is a separate column with its own restriction.
                    // Pointing at a type through either source or target blocks deletion of that
                    // type.
                    table.ForeignKey(
                        name: "FK_WorkflowTaskRuleActions_AssetTypes_TargetAssetTypeId",
                        column: x => x.TargetAssetTypeId,
                        principalTable: "AssetTypes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // The target attribute is restricted as well, so one attribute may be blocked
                    // from deletion by several action rows at once.
                    table.ForeignKey(
                        name: "FK_WorkflowTaskRuleActions_PrePopulationAttributes_TargetAttributeId",
                        column: x => x.TargetAttributeId,
                        principalTable: "PrePopulationAttributes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // This is the toggle-visibility copy of the source asset type. It has its own
                    // foreign key and its own index,
                    // IX_WorkflowTaskRuleActions_ToggleVisibilityWorkflowTaskRuleAction_SourceAssetTypeId.
                    table.ForeignKey(
                        name: "FK_WorkflowTaskRuleActions_AssetTypes_ToggleVisibilityWorkflowTaskRuleAction_SourceAssetTypeId",
                        column: x => x.ToggleVisibilityWorkflowTaskRuleAction_SourceAssetTypeId,
                        principalTable: "AssetTypes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // This is the toggle-visibility copy of the source attribute. It also has its
                    // own restriction on PrePopulationAttributes.
                    table.ForeignKey(
                        name: "FK_WorkflowTaskRuleActions_PrePopulationAttributes_ToggleVisibilityWorkflowTaskRuleAction_SourceAttributeId",
                        column: x => x.ToggleVisibilityWorkflowTaskRuleAction_SourceAttributeId,
                        principalTable: "PrePopulationAttributes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Links a group to an entity of any kind through AlviLinEntityId and
            // AlviLinEntityType. Both are plain longs with no foreign key, so the database does
            // not check the entity side. Flags is a required long. Only the group side is
            // enforced.
            migrationBuilder.CreateTable(
                name: "AlviLinEntityGroup",
                columns: table => new
                {
                    Id = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    AlviLinEntityId = table.Column<long>(nullable: false),
                    AlviLinEntityType = table.Column<long>(nullable: false),
                    AlviLinGroupId = table.Column<long>(nullable: false),
                    CreatedBy = table.Column<string>(maxLength: 256, nullable: true),
                    CreatedTime = table.Column<DateTime>(nullable: false),
                    Flags = table.Column<long>(nullable: false),
                    ModifiedBy = table.Column<string>(maxLength: 256, nullable: true),
                    ModifiedTime = table.Column<DateTime>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AlviLinEntityGroup", x => x.Id);
                    // Cascade means that deleting a group removes all of its entity links.
                    table.ForeignKey(
                        name: "FK_AlviLinEntityGroup_AlviLinGroups_AlviLinGroupId",
                        column: x => x.AlviLinGroupId,
                        principalTable: "AlviLinGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Jobs are keyed by Guid. CreateVersion is limited to 8 characters. The planned and
            // scheduled ranges are nullable From and To pairs, and OutcomeTime is nullable. Number
            // is a required long. AssignedUserId and OutcomeById hold the string keys of
            // AspNetUsers. WorkstreamId is created here as a bare column.
            migrationBuilder.CreateTable(
                name: "Jobs",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    AssignedUserId = table.Column<string>(nullable: true),
                    CreateVersion = table.Column<string>(maxLength: 8, nullable: true),
                    CreatedBy = table.Column<string>(maxLength: 256, nullable: true),
                    CreatedTime = table.Column<DateTime>(nullable: false),
                    CurrentStatusId = table.Column<long>(nullable: true),
                    CurrentStatusModifiedTime = table.Column<DateTime>(nullable: true),
                    Description = table.Column<string>(maxLength: 1000, nullable: true),
                    IsDeleted = table.Column<bool>(nullable: false),
                    ModifiedBy = table.Column<string>(maxLength: 256, nullable: true),
                    ModifiedTime = table.Column<DateTime>(nullable: false),
                    Number = table.Column<long>(nullable: false),
                    Outcome = table.Column<string>(maxLength: 150, nullable: true),
                    OutcomeById = table.Column<string>(nullable: true),
                    OutcomeTime = table.Column<DateTime>(nullable: true),
                    PlannedFrom = table.Column<DateTime>(nullable: true),
                    PlannedTo = table.Column<DateTime>(nullable: true),
                    RequiredLongTerm = table.Column<bool>(nullable: false),
                    ScheduleFrom = table.Column<DateTime>(nullable: true),
                    ScheduleTo = table.Column<DateTime>(nullable: true),
                    WorkflowId = table.Column<long>(nullable: true),
                    WorkstreamId = table.Column<long>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Jobs", x => x.Id);
                    // Restrict means an assigned user stays until the job is reassigned or
                    // deleted.
                    table.ForeignKey(
                        name: "FK_Jobs_AspNetUsers_AssignedUserId",
                        column: x => x.AssignedUserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // CurrentStatusId is nullable, so a job may have no status. When it is set,
                    // that status cannot be deleted.
                    table.ForeignKey(
                        name: "FK_Jobs_WorkCycleStatuses_CurrentStatusId",
                        column: x => x.CurrentStatusId,
                        principalTable: "WorkCycleStatuses",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // OutcomeById is a second, independent reference into AspNetUsers. A user can
                    // block their own deletion through either column.
                    table.ForeignKey(
                        name: "FK_Jobs_AspNetUsers_OutcomeById",
                        column: x => x.OutcomeById,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Restrict means a workflow that still has jobs cannot be deleted, and its
                    // item cascade never starts.
                    table.ForeignKey(
                        name: "FK_Jobs_Workflows_WorkflowId",
                        column: x => x.WorkflowId,
                        principalTable: "Workflows",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Assets may belong to a job and to a type, and may nest under a parent asset. The
            // table is created after Jobs because of JobId. All three references are nullable and
            // Restrict.
            migrationBuilder.CreateTable(
                name: "Assets",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    AssetTypeId = table.Column<long>(nullable: true),
                    CreatedBy = table.Column<string>(maxLength: 256, nullable: true),
                    CreatedTime = table.Column<DateTime>(nullable: false),
                    IsDeleted = table.Column<bool>(nullable: false),
                    JobId = table.Column<Guid>(nullable: true),
                    ModifiedBy = table.Column<string>(maxLength: 256, nullable: true),
                    ModifiedTime = table.Column<DateTime>(nullable: false),
                    ParentAssetId = table.Column<Guid>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Assets", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Assets_AssetTypes_AssetTypeId",
                        column: x => x.AssetTypeId,
                        principalTable: "AssetTypes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Assets_Jobs_JobId",
                        column: x => x.JobId,
                        principalTable: "Jobs",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // The parent asset is a self reference, so a parent cannot be deleted while
                    // child assets point at it.
                    table.ForeignKey(
                        name: "FK_Assets_Assets_ParentAssetId",
                        column: x => x.ParentAssetId,
                        principalTable: "Assets",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // One table holds every contact kind, told apart by Discriminator, which the Contact
            // base class also carries. JobId and OrganisationId are both nullable, and each kind
            // fills the one that suits it. FirstName is the only required name column.
            migrationBuilder.CreateTable(
                name: "Contact",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    Active = table.Column<bool>(nullable: false),
                    ContactDescription = table.Column<string>(maxLength: 1000, nullable: true),
                    CreatedBy = table.Column<string>(maxLength: 256, nullable: true),
                    CreatedTime = table.Column<DateTime>(nullable: false),
                    Discriminator = table.Column<string>(nullable: false),
                    Email = table.Column<string>(maxLength: 100, nullable: true),
                    FirstName = table.Column<string>(maxLength: 50, nullable: false),
                    FullName = table.Column<string>(maxLength: 150, nullable: true),
                    IsDeleted = table.Column<bool>(nullable: false),
                    LastName = table.Column<string>(maxLength: 50, nullable: true),
                    MiddleName = table.Column<string>(maxLength: 50, nullable: true),
                    MobileNumber = table.Column<string>(maxLength: 150, nullable: true),
                    ModifiedBy = table.Column<string>(maxLength: 256, nullable: true),
                    ModifiedTime = table.Column<DateTime>(nullable: false),
                    PhoneNumber = table.Column<string>(maxLength: 150, nullable: true),
                    Type = table.Column<string>(maxLength: 50, nullable: true),
                    JobId = table.Column<Guid>(nullable: true),
                    OrganisationId = table.Column<long>(nullable: true)
                },
                constraints: table =>
                {
                    // Workstreams.WorkstreamContactId points at this key. That is why Workstreams
                    // is created only after Contact.
                    table.PrimaryKey("PK_Contact", x => x.Id);
                    // Contacts reference Jobs, and Jobs will reference Workstreams, which
                    // reference Contact. This cycle is why one key of the three has to be added
                    // after all the tables exist.
                    table.ForeignKey(
                        name: "FK_Contact_Jobs_JobId",
                        column: x => x.JobId,
                        principalTable: "Jobs",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Contact_Organisations_OrganisationId",
                        column: x => x.OrganisationId,
                        principalTable: "Organisations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Name, Type and Value have no length limit here, unlike the other attribute tables.
            // The query builder finds these rows by Name, ignoring case, and skips any row whose
            // Value is empty before comparing numbers.
            migrationBuilder.CreateTable(
                name: "JobAttributes",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    CreatedBy = table.Column<string>(maxLength: 256, nullable: true),
                    CreatedTime = table.Column<DateTime>(nullable: false),
                    IsDeleted = table.Column<bool>(nullable: false),
                    IsDisplayedInGrid = table.Column<bool>(nullable: false),
                    JobId = table.Column<Guid>(nullable: true),
                    ModifiedBy = table.Column<string>(maxLength: 256, nullable: true),
                    ModifiedTime = table.Column<DateTime>(nullable: false),
                    Name = table.Column<string>(nullable: true),
                    Type = table.Column<string>(nullable: true),
                    Value = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_JobAttributes", x => x.Id);
                    table.ForeignKey(
                        name: "FK_JobAttributes_Jobs_JobId",
                        column: x => x.JobId,
                        principalTable: "Jobs",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // History rows use an autoincrement long key rather than a Guid. JobId is required.
            // UserId is a Guid here while AspNetUsers uses string keys, and UserId has no foreign
            // key. JobItemId and OfflineId are also unchecked columns.
            migrationBuilder.CreateTable(
                name: "JobHistory",
                columns: table => new
                {
                    Id = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Data = table.Column<string>(nullable: true),
                    EventSource = table.Column<int>(nullable: false),
                    EventType = table.Column<int>(nullable: false),
                    JobId = table.Column<Guid>(nullable: false),
                    JobItemId = table.Column<Guid>(nullable: true),
                    JobTaskState = table.Column<int>(nullable: true),
                    OfflineId = table.Column<Guid>(nullable: true),
                    Timestamp = table.Column<DateTime>(nullable: false),
                    UserId = table.Column<Guid>(nullable: false),
                    VersionInfo = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_JobHistory", x => x.Id);
                    // Cascade means that deleting a job removes its whole history.
                    table.ForeignKey(
                        name: "FK_JobHistory_Jobs_JobId",
                        column: x => x.JobId,
                        principalTable: "Jobs",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Attributes of one asset. The query builder reaches them through a task's asset or
            // its task set's asset, and matches Name case-sensitively there. Name is capped at 50
            // characters and Value at 1000.
            migrationBuilder.CreateTable(
                name: "AssetAttributes",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    AssetId = table.Column<Guid>(nullable: true),
                    CreatedBy = table.Column<string>(maxLength: 256, nullable: true),
                    CreatedTime = table.Column<DateTime>(nullable: false),
                    IsDeleted = table.Column<bool>(nullable: false),
                    ModifiedBy = table.Column<string>(maxLength: 256, nullable: true),
                    ModifiedTime = table.Column<DateTime>(nullable: false),
                    Name = table.Column<string>(maxLength: 50, nullable: true),
                    Type = table.Column<string>(maxLength: 32, nullable: true),
                    Value = table.Column<string>(maxLength: 1000, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssetAttributes", x => x.Id);
                    table.ForeignKey(
                        name: "FK_AssetAttributes_Assets_AssetId",
                        column: x => x.AssetId,
                        principalTable: "Assets",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // One table holds every job item kind, told apart by Discriminator. The query builder
            // narrows it to tasks with OfTypeJobTask and filters by TaskKey. JobTaskSetId points
            // back into JobItems, so a task can belong to a set row of the same table. State and
            // StatusId are nullable and are filled only by some kinds.
            migrationBuilder.CreateTable(
                name: "JobItems",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    AssetId = table.Column<Guid>(nullable: true),
                    CreatedBy = table.Column<string>(maxLength: 256, nullable: true),
                    CreatedTime = table.Column<DateTime>(nullable: false),
                    Discriminator = table.Column<string>(nullable: false),
                    IsAdHoc = table.Column<bool>(nullable: false),
                    IsDeleted = table.Column<bool>(nullable: false),
                    JobId = table.Column<Guid>(nullable: true),
                    ModifiedBy = table.Column<string>(maxLength: 256, nullable: true),
                    ModifiedTime = table.Column<DateTime>(nullable: false),
                    Name = table.Column<string>(maxLength: 500, nullable: true),
                    RequiredLongTerm = table.Column<bool>(nullable: false),
                    Sequence = table.Column<int>(nullable: false),
                    TaskKey = table.Column<string>(maxLength: 50, nullable: true),
                    WorkflowItem_Id = table.Column<long>(nullable: true),
                    GPS_Hdop = table.Column<double>(nullable: true),
                    GPS_Latitude = table.Column<double>(nullable: true),
                    GPS_Longitude = table.Column<double>(nullable: true),
                    JobTaskSetId = table.Column<Guid>(nullable: true),
                    State = table.Column<int>(nullable: true),
                    StatusId = table.Column<long>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_JobItems", x => x.Id);
                    // AssetId gives a task its own asset. The query builder uses this asset only
                    // when the task's set has no asset or when there is no set.
                    table.ForeignKey(
                        name: "FK_JobItems_Assets_AssetId",
                        column: x => x.AssetId,
                        principalTable: "Assets",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // JobId is nullable and Restrict, so a job with items cannot be deleted until
                    // its items are removed. This differs from JobHistory, which cascades.
                    table.ForeignKey(
                        name: "FK_JobItems_Jobs_JobId",
                        column: x => x.JobId,
                        principalTable: "Jobs",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // WorkflowItem_Id records which definition an item came from. Restrict means
                    // that definition cannot be deleted while job items still use it.
                    table.ForeignKey(
                        name: "FK_JobItems_WorkflowItem_WorkflowItem_Id",
                        column: x => x.WorkflowItem_Id,
                        principalTable: "WorkflowItem",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // This is the self reference to the owning set. In the query builder, a
                    // non-null set takes precedence as the asset source for its tasks.
                    table.ForeignKey(
                        name: "FK_JobItems_JobItems_JobTaskSetId",
                        column: x => x.JobTaskSetId,
                        principalTable: "JobItems",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // StatusId is nullable and restricts deletion of a status that is still held
                    // by an item.
                    table.ForeignKey(
                        name: "FK_JobItems_WorkCycleStatuses_StatusId",
                        column: x => x.StatusId,
                        principalTable: "WorkCycleStatuses",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // One table holds every location kind, told apart by Discriminator. AssetId, JobId,
            // LocationRegisterId and OrganisationId are each nullable, and each points at a
            // different owner. AssetLocation maps onto AssetId. The declared lengths differ from
            // LocationRegisters: StreetName is 50 here and 100 there, and PostCode is 10 against
            // 25.
            migrationBuilder.CreateTable(
                name: "Location",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    Apartment = table.Column<string>(maxLength: 50, nullable: true),
                    City = table.Column<string>(maxLength: 50, nullable: true),
                    Country = table.Column<string>(maxLength: 50, nullable: true),
                    CreatedBy = table.Column<string>(maxLength: 256, nullable: true),
                    CreatedTime = table.Column<DateTime>(nullable: false),
                    Discriminator = table.Column<string>(nullable: false),
                    IsDeleted = table.Column<bool>(nullable: false),
                    LocationDescription = table.Column<string>(maxLength: 1000, nullable: true),
                    ModifiedBy = table.Column<string>(maxLength: 256, nullable: true),
                    ModifiedTime = table.Column<DateTime>(nullable: false),
                    PostCode = table.Column<string>(maxLength: 10, nullable: true),
                    State = table.Column<string>(maxLength: 50, nullable: true),
                    StreetName = table.Column<string>(maxLength: 50, nullable: true),
                    StreetNo = table.Column<string>(maxLength: 15, nullable: true),
                    Suburb = table.Column<string>(maxLength: 50, nullable: true),
                    Type = table.Column<string>(maxLength: 50, nullable: true),
                    GPS_Hdop = table.Column<double>(nullable: true),
                    GPS_Latitude = table.Column<double>(nullable: true),
                    GPS_Longitude = table.Column<double>(nullable: true),
                    AssetId = table.Column<Guid>(nullable: true),
                    Confidence = table.Column<float>(nullable: true),
                    JobId = table.Column<Guid>(nullable: true),
                    LocationRegisterId = table.Column<long>(nullable: true),
                    Precision = table.Column<float>(nullable: true),
                    OrganisationId = table.Column<long>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Location", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Location_Assets_AssetId",
                        column: x => x.AssetId,
                        principalTable: "Assets",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Location_Jobs_JobId",
                        column: x => x.JobId,
                        principalTable: "Jobs",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // LocationRegisterId is optional. When it is set, the register row cannot be
                    // deleted while this location still points at it.
                    table.ForeignKey(
                        name: "FK_Location_LocationRegisters_LocationRegisterId",
                        column: x => x.LocationRegisterId,
                        principalTable: "LocationRegisters",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Location_Organisations_OrganisationId",
                        column: x => x.OrganisationId,
                        principalTable: "Organisations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Workstreams point at Workflows, Contact and Organisations. WorkstreamName is
            // required and capped at 50 characters. WorkstreamContactId is a Guid because Contact
            // uses Guid keys, while WorkstreamOrganisationId is a long to match Organisations.
            migrationBuilder.CreateTable(
                name: "Workstreams",
                columns: table => new
                {
                    Id = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Code = table.Column<string>(maxLength: 100, nullable: true),
                    CreatedBy = table.Column<string>(maxLength: 256, nullable: true),
                    CreatedTime = table.Column<DateTime>(nullable: false),
                    Description = table.Column<string>(maxLength: 1000, nullable: true),
                    IsDeleted = table.Column<bool>(nullable: false),
                    ModifiedBy = table.Column<string>(maxLength: 256, nullable: true),
                    ModifiedTime = table.Column<DateTime>(nullable: false),
                    WorkflowId = table.Column<long>(nullable: true),
                    WorkstreamContactId = table.Column<Guid>(nullable: true),
                    WorkstreamName = table.Column<string>(maxLength: 50, nullable: false),
                    WorkstreamOrganisationId = table.Column<long>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Workstreams", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Workstreams_Workflows_WorkflowId",
                        column: x => x.WorkflowId,
                        principalTable: "Workflows",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Restrict on the contact means that a contact serving as a workstream's
                    // contact cannot be deleted while the workstream points at it.
                    table.ForeignKey(
                        name: "FK_Workstreams_Contact_WorkstreamContactId",
                        column: x => x.WorkstreamContactId,
                        principalTable: "Contact",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Workstreams_Organisations_WorkstreamOrganisationId",
                        column: x => x.WorkstreamOrganisationId,
                        principalTable: "Organisations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Answers recorded for the fields of a job item. Value is unbounded, nullable text,
            // and the query builder hands it to CompareNumber only after checking that it is not
            // empty. IsHidden defaults to false when an insert leaves it out. JobItemId and
            // TaskItemKey are nullable.
            migrationBuilder.CreateTable(
                name: "JobTaskItems",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    CompletionRequired = table.Column<bool>(nullable: false),
                    CreatedBy = table.Column<string>(maxLength: 256, nullable: true),
                    CreatedTime = table.Column<DateTime>(nullable: false),
                    DisplayedControlTypeId = table.Column<long>(nullable: true),
                    IsDeleted = table.Column<bool>(nullable: false),
                    IsHidden = table.Column<bool>(nullable: false, defaultValue: false),
                    JobItemId = table.Column<Guid>(nullable: true),
                    Label = table.Column<string>(maxLength: 50, nullable: true),
                    ModifiedBy = table.Column<string>(maxLength: 256, nullable: true),
                    ModifiedTime = table.Column<DateTime>(nullable: false),
                    Name = table.Column<string>(maxLength: 50, nullable: true),
                    ParentVVLOptionFilter = table.Column<string>(maxLength: 50, nullable: true),
                    ReportTemplateId = table.Column<long>(nullable: true),
                    RequiredLongTerm = table.Column<bool>(nullable: false),
                    Sequence = table.Column<int>(nullable: false),
                    Suffix = table.Column<string>(maxLength: 50, nullable: true),
                    TaskItemKey = table.Column<string>(maxLength: 50, nullable: true),
                    ValidValueListId = table.Column<long>(nullable: true),
                    Value = table.Column<string>(nullable: true),
                    WorkflowTaskItemId = table.Column<long>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_JobTaskItems", x => x.Id);
                    table.ForeignKey(
                        name: "FK_JobTaskItems_ControlTypes_DisplayedControlTypeId",
                        column: x => x.DisplayedControlTypeId,
                        principalTable: "ControlTypes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // JobItemId is Restrict, so a job item cannot be deleted while answers still
                    // point at it.
                    table.ForeignKey(
                        name: "FK_JobTaskItems_JobItems_JobItemId",
                        column: x => x.JobItemId,
                        principalTable: "JobItems",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_JobTaskItems_ReportTemplate_ReportTemplateId",
                        column: x => x.ReportTemplateId,
                        principalTable: "ReportTemplate",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_JobTaskItems_ValidValueLists_ValidValueListId",
                        column: x => x.ValidValueListId,
                        principalTable: "ValidValueLists",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // WorkflowTaskItemId links an answer to its field definition. The query
                    // builder reads TaskItemKey through this link rather than through this table's
                    // own TaskItemKey column.
                    table.ForeignKey(
                        name: "FK_JobTaskItems_WorkflowTaskItems_WorkflowTaskItemId",
                        column: x => x.WorkflowTaskItemId,
                        principalTable: "WorkflowTaskItems",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Free-text notes on a job item, limited to 1000 characters. JobItemId is nullable.
            // Attachments can point at a note through JobTaskNoteId.
            migrationBuilder.CreateTable(
                name: "JobTaskNotes",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    CreatedBy = table.Column<string>(maxLength: 256, nullable: true),
                    CreatedTime = table.Column<DateTime>(nullable: false),
                    IsDeleted = table.Column<bool>(nullable: false),
                    JobItemId = table.Column<Guid>(nullable: true),
                    ModifiedBy = table.Column<string>(maxLength: 256, nullable: true),
                    ModifiedTime = table.Column<DateTime>(nullable: false),
                    RequiredLongTerm = table.Column<bool>(nullable: false),
                    Text = table.Column<string>(maxLength: 1000, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_JobTaskNotes", x => x.Id);
                    table.ForeignKey(
                        name: "FK_JobTaskNotes_JobItems_JobItemId",
                        column: x => x.JobItemId,
                        principalTable: "JobItems",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // The Name, Type and Value layout is the same as GlobalAttributes, with an optional
            // WorkstreamId. Restrict means a workstream with attributes cannot be deleted.
            migrationBuilder.CreateTable(
                name: "WorkstreamAttributes",
                columns: table => new
                {
                    Id = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CreatedBy = table.Column<string>(maxLength: 256, nullable: true),
                    CreatedTime = table.Column<DateTime>(nullable: false),
                    IsDeleted = table.Column<bool>(nullable: false),
                    ModifiedBy = table.Column<string>(maxLength: 256, nullable: true),
                    ModifiedTime = table.Column<DateTime>(nullable: false),
                    Name = table.Column<string>(maxLength: 50, nullable: true),
                    Type = table.Column<string>(maxLength: 32, nullable: true),
                    Value = table.Column<string>(maxLength: 1000, nullable: true),
                    WorkstreamId = table.Column<long>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_WorkstreamAttributes", x => x.Id);
                    table.ForeignKey(
                        name: "FK_WorkstreamAttributes_Workstreams_WorkstreamId",
                        column: x => x.WorkstreamId,
                        principalTable: "Workstreams",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Attachments may hang off a job, a job item or a note. All three keys are nullable
            // and Restrict, so each of those owners is blocked from deletion while attachments
            // remain. Name and Type are required, and Discriminator separates the attachment
            // kinds.
            migrationBuilder.CreateTable(
                name: "Attachments",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    CreatedBy = table.Column<string>(maxLength: 256, nullable: true),
                    CreatedTime = table.Column<DateTime>(nullable: false),
                    Discriminator = table.Column<string>(nullable: false),
                    IsDeleted = table.Column<bool>(nullable: false),
                    JobId = table.Column<Guid>(nullable: true),
                    JobItemId = table.Column<Guid>(nullable: true),
                    JobTaskNoteId = table.Column<Guid>(nullable: true),
                    ModifiedBy = table.Column<string>(maxLength: 256, nullable: true),
                    ModifiedTime = table.Column<DateTime>(nullable: false),
                    Name = table.Column<string>(maxLength: 100, nullable: false),
                    Type = table.Column<string>(maxLength: 50, nullable: false),
                    Url = table.Column<string>(maxLength: 1000, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Attachments", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Attachments_Jobs_JobId",
                        column: x => x.JobId,
                        principalTable: "Jobs",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Attachments_JobItems_JobItemId",
                        column: x => x.JobItemId,
                        principalTable: "JobItems",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Attachments_JobTaskNotes_JobTaskNoteId",
                        column: x => x.JobTaskNoteId,
                        principalTable: "JobTaskNotes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // This key is added only now because Workstreams did not yet exist when Jobs was
            // created. Restrict means a workstream that a job still names cannot be deleted. Its
            // index, IX_Jobs_WorkstreamId, is created with the others in the next step.
            migrationBuilder.AddForeignKey(
                name: "FK_Jobs_Workstreams_WorkstreamId",
                table: "Jobs",
                column: "WorkstreamId",
                principalTable: "Workstreams",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        /// <summary>
        /// Seeds the fixed rows of the target model (the default group, the roles and the control
        /// types) and creates its indexes, once every table exists.
        /// </summary>
        private void CreateIndexesAndSeedData(MigrationBuilder migrationBuilder)
        {
            // The default group is inserted with Id 1, and both of its times are
            // DateTime.MinValue. Because the Id is given explicitly, SQLite's AUTOINCREMENT
            // numbers later groups from 2 upward.
            migrationBuilder.InsertData(
                table: "AlviLinGroups",
                columns: new[] { "Id", "AttachmentTypeTemplateId", "CreatedBy", "CreatedTime", "DataRestrictionId", "Description", "IsDeleted", "ModifiedBy", "ModifiedTime", "Name" },
                values: new object[] { 1L, null, null, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), null, "Default Group", false, null, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Default Group" });

            // Seven roles are seeded with fixed Ids and concurrency stamps, and all of them have
            // Discriminator AlviLinRole. DeviceUser is the only one with IsInternal set to true.
            // Each NormalizedName is the upper-case form of its Name, and these rows go in before
            // the unique RoleNameIndex is built.
            migrationBuilder.InsertData(
                table: "AspNetRoles",
                columns: new[] { "Id", "ConcurrencyStamp", "Discriminator", "Name", "NormalizedName", "Description", "IsInternal" },
                values: new object[] { "b5fa6e82-f899-4b57-9e54-6ec6750f72f1", "779d044a-af72-410c-96e8-f6c33bd97933", "AlviLinRole", "DeviceUser", "DEVICEUSER", "Device User", true });

            // Operator's NormalizedName is OPERATOR. A later role whose name upper-cases to the
            // same value would be rejected by RoleNameIndex.
            migrationBuilder.InsertData(
                table: "AspNetRoles",
                columns: new[] { "Id", "ConcurrencyStamp", "Discriminator", "Name", "NormalizedName", "Description", "IsInternal" },
                values: new object[] { "13554dbc-78d8-4d86-bbf7-f2a0982da684", "960737fb-cfc7-40be-aed3-29c0b6d95fc1", "AlviLinRole", "Operator", "OPERATOR", "Can execute job tasks, but cannot edit job master data or properties.", false });

            // Administrator is seeded with IsInternal set to false, the same as every other role
            // except DeviceUser.
            migrationBuilder.InsertData(
                table: "AspNetRoles",
                columns: new[] { "Id", "ConcurrencyStamp", "Discriminator", "Name", "NormalizedName", "Description", "IsInternal" },
                values: new object[] { "41f4caad-a523-4e7d-b78c-efd555ccc500", "6fc06802-1931-45ca-ae21-776119966154", "AlviLinRole", "Administrator", "ADMINISTRATOR", "Has full permission to modify all configurations and perform all application operations, including Job Automation and API Key management.", false });

            // Manager is seeded in the same way, with a fixed Id and stamp, so every device
            // database gets identical role keys.
            migrationBuilder.InsertData(
                table: "AspNetRoles",
                columns: new[] { "Id", "ConcurrencyStamp", "Discriminator", "Name", "NormalizedName", "Description", "IsInternal" },
                values: new object[] { "a3f20579-f206-47ad-bd06-9b45eff76b33", "587ac591-6c32-4f36-808d-32295ea61fc0", "AlviLinRole", "Manager", "MANAGER", "Can manage all job configurations, as well as users, groups and roles configuration.", false });

            // Reviewer follows the same pattern. A role Id referenced from AspNetUserRoles must
            // match one of these fixed strings.
            migrationBuilder.InsertData(
                table: "AspNetRoles",
                columns: new[] { "Id", "ConcurrencyStamp", "Discriminator", "Name", "NormalizedName", "Description", "IsInternal" },
                values: new object[] { "fe7b00ea-0192-4388-8d7a-5ae177446ce7", "3a5fce64-3829-4b85-8efb-052f0abf62fc", "AlviLinRole", "Reviewer", "REVIEWER", "Has read-only access to jobs and reports.", false });

            // Coordinator is seeded in the same way. Its Description, like the others, is free
            // text with no length limit in this table.
            migrationBuilder.InsertData(
                table: "AspNetRoles",
                columns: new[] { "Id", "ConcurrencyStamp", "Discriminator", "Name", "NormalizedName", "Description", "IsInternal" },
                values: new object[] { "1df783e8-0986-4333-a3c1-72a268cedb7a", "b2f7c796-200c-4f87-846f-8a8bb403e651", "AlviLinRole", "Coordinator", "COORDINATOR", "Can execute all job operations such as creating new jobs, editing master data, job attributes, job task results, changing status, scheduling, archiving etc.", false });

            // APIUser, with NormalizedName APIUSER, is the last of the seven roles.
            migrationBuilder.InsertData(
                table: "AspNetRoles",
                columns: new[] { "Id", "ConcurrencyStamp", "Discriminator", "Name", "NormalizedName", "Description", "IsInternal" },
                values: new object[] { "75689aeb-1230-4f0c-89ce-092697fbba3a", "f376444e-7efc-4f94-8604-b2bb57d471e0", "AlviLinRole", "APIUser", "APIUSER", "API User", false });

            // Control types are inserted with explicit ids from 18 downward, with 12 and 1 coming
            // last. Insertion order does not matter, because every row names its own Id. Each id
            // from 1 to 18 appears exactly once.
            migrationBuilder.InsertData(
                table: "ControlTypes",
                columns: new[] { "Id", "CreatedBy", "CreatedTime", "IsDeleted", "ModifiedBy", "ModifiedTime", "Name" },
                values: new object[] { 18L, null, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), false, null, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "BarcodeScanner" });

            // Rows referencing these control types must use the same fixed ids, because
            // DisplayedControlTypeId stores the number rather than the name.
            migrationBuilder.InsertData(
                table: "ControlTypes",
                columns: new[] { "Id", "CreatedBy", "CreatedTime", "IsDeleted", "ModifiedBy", "ModifiedTime", "Name" },
                values: new object[] { 17L, null, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), false, null, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "JobAssignee" });

            migrationBuilder.InsertData(
                table: "ControlTypes",
                columns: new[] { "Id", "CreatedBy", "CreatedTime", "IsDeleted", "ModifiedBy", "ModifiedTime", "Name" },
                values: new object[] { 16L, null, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), false, null, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "NumericReference" });

            migrationBuilder.InsertData(
                table: "ControlTypes",
                columns: new[] { "Id", "CreatedBy", "CreatedTime", "IsDeleted", "ModifiedBy", "ModifiedTime", "Name" },
                values: new object[] { 15L, null, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), false, null, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "PhotoCapture" });

            // Names are not constrained to be unique by any index created here, so two types with
            // the same name could coexist.
            migrationBuilder.InsertData(
                table: "ControlTypes",
                columns: new[] { "Id", "CreatedBy", "CreatedTime", "IsDeleted", "ModifiedBy", "ModifiedTime", "Name" },
                values: new object[] { 14L, null, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), false, null, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "TimePicker 24hr" });

            migrationBuilder.InsertData(
                table: "ControlTypes",
                columns: new[] { "Id", "CreatedBy", "CreatedTime", "IsDeleted", "ModifiedBy", "ModifiedTime", "Name" },
                values: new object[] { 13L, null, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), false, null, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "JobOutcome" });

            // Id 11 follows 13 here, because 12 is inserted separately near the end of the list.
            migrationBuilder.InsertData(
                table: "ControlTypes",
                columns: new[] { "Id", "CreatedBy", "CreatedTime", "IsDeleted", "ModifiedBy", "ModifiedTime", "Name" },
                values: new object[] { 11L, null, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), false, null, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "SignatureBox" });

            migrationBuilder.InsertData(
                table: "ControlTypes",
                columns: new[] { "Id", "CreatedBy", "CreatedTime", "IsDeleted", "ModifiedBy", "ModifiedTime", "Name" },
                values: new object[] { 10L, null, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), false, null, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "TimePicker 12hr" });

            migrationBuilder.InsertData(
                table: "ControlTypes",
                columns: new[] { "Id", "CreatedBy", "CreatedTime", "IsDeleted", "ModifiedBy", "ModifiedTime", "Name" },
                values: new object[] { 9L, null, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), false, null, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "DatePicker" });

            migrationBuilder.InsertData(
                table: "ControlTypes",
                columns: new[] { "Id", "CreatedBy", "CreatedTime", "IsDeleted", "ModifiedBy", "ModifiedTime", "Name" },
                values: new object[] { 8L, null, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), false, null, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "RadioButton" });

            // Every control type row uses DateTime.MinValue for both timestamps and null for both
            // user columns.
            migrationBuilder.InsertData(
                table: "ControlTypes",
                columns: new[] { "Id", "CreatedBy", "CreatedTime", "IsDeleted", "ModifiedBy", "ModifiedTime", "Name" },
                values: new object[] { 7L, null, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), false, null, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Number" });

            migrationBuilder.InsertData(
                table: "ControlTypes",
                columns: new[] { "Id", "CreatedBy", "CreatedTime", "IsDeleted", "ModifiedBy", "ModifiedTime", "Name" },
                values: new object[] { 6L, null, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), false, null, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "DropDownList" });

            migrationBuilder.InsertData(
                table: "ControlTypes",
                columns: new[] { "Id", "CreatedBy", "CreatedTime", "IsDeleted", "ModifiedBy", "ModifiedTime", "Name" },
                values: new object[] { 5L, null, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), false, null, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "CheckBox" });

            migrationBuilder.InsertData(
                table: "ControlTypes",
                columns: new[] { "Id", "CreatedBy", "CreatedTime", "IsDeleted", "ModifiedBy", "ModifiedTime", "Name" },
                values: new object[] { 4L, null, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), false, null, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "ComboBox" });

            migrationBuilder.InsertData(
                table: "ControlTypes",
                columns: new[] { "Id", "CreatedBy", "CreatedTime", "IsDeleted", "ModifiedBy", "ModifiedTime", "Name" },
                values: new object[] { 3L, null, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), false, null, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Memo" });

            migrationBuilder.InsertData(
                table: "ControlTypes",
                columns: new[] { "Id", "CreatedBy", "CreatedTime", "IsDeleted", "ModifiedBy", "ModifiedTime", "Name" },
                values: new object[] { 2L, null, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), false, null, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "TextBox" });

            // Id 12 is inserted out of numeric order. This changes only the order of the inserts,
            // not the ids that end up stored.
            migrationBuilder.InsertData(
                table: "ControlTypes",
                columns: new[] { "Id", "CreatedBy", "CreatedTime", "IsDeleted", "ModifiedBy", "ModifiedTime", "Name" },
                values: new object[] { 12L, null, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), false, null, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "JobStatus" });

            // Label, with Id 1, is the last insert. After it, the next autoincrement value for
            // ControlTypes is 19.
            migrationBuilder.InsertData(
                table: "ControlTypes",
                columns: new[] { "Id", "CreatedBy", "CreatedTime", "IsDeleted", "ModifiedBy", "ModifiedTime", "Name" },
                values: new object[] { 1L, null, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), false, null, new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), "Label" });

            // Indexes are created after the seed rows, so the unique ones check data that is
            // already present. Most of the indexes below sit on foreign-key columns, so finding
            // dependents, and the checks that Restrict makes on delete, can use an index instead
            // of scanning the table.
            migrationBuilder.CreateIndex(
                name: "IX_AlviLinEntityGroup_AlviLinGroupId",
                table: "AlviLinEntityGroup",
                column: "AlviLinGroupId");

            migrationBuilder.CreateIndex(
                name: "IX_AlviLinGroups_AttachmentTypeTemplateId",
                table: "AlviLinGroups",
                column: "AttachmentTypeTemplateId");

            migrationBuilder.CreateIndex(
                name: "IX_AlviLinGroups_DataRestrictionId",
                table: "AlviLinGroups",
                column: "DataRestrictionId");

            // AlviLinUserGroups is not one of the tables made in CreateTables. It has to exist
            // before this call, otherwise creating this index fails.
            migrationBuilder.CreateIndex(
                name: "IX_AlviLinUserGroups_AlviLinGroupId",
                table: "AlviLinUserGroups",
                column: "AlviLinGroupId");

            // The indexed column is spelled AlvilinRoleId, with a lower-case l, unlike the AlviLin
            // prefix elsewhere. The index refers to that exact spelling.
            migrationBuilder.CreateIndex(
                name: "IX_AlviLinUserRoles_AlvilinRoleId",
                table: "AlviLinUserRoles",
                column: "AlvilinRoleId");

            migrationBuilder.CreateIndex(
                name: "IX_AspNetRoleClaims_RoleId",
                table: "AspNetRoleClaims",
                column: "RoleId");

            // RoleNameIndex is unique on NormalizedName. SQLite lets several NULL values coexist
            // in a unique index, so only non-null names are forced to be distinct. The seven
            // seeded names are all different, so building the index succeeds.
            migrationBuilder.CreateIndex(
                name: "RoleNameIndex",
                table: "AspNetRoles",
                column: "NormalizedName",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_AspNetUserClaims_UserId",
                table: "AspNetUserClaims",
                column: "UserId");

            migrationBuilder.CreateIndex(
                name: "IX_AspNetUserLogins_UserId",
                table: "AspNetUserLogins",
                column: "UserId");

            migrationBuilder.CreateIndex(
                name: "IX_AspNetUserRoles_RoleId",
                table: "AspNetUserRoles",
                column: "RoleId");

            // Email is made unique here, while NormalizedEmail below is not. Two emails that
            // differ only in letter case, such as A@x and a@x, can both be stored.
            migrationBuilder.CreateIndex(
                name: "IX_AspNetUsers_Email",
                table: "AspNetUsers",
                column: "Email",
                unique: true);

            // EmailIndex is non-unique and serves lookups by normalised email.
            migrationBuilder.CreateIndex(
                name: "EmailIndex",
                table: "AspNetUsers",
                column: "NormalizedEmail");

            // UserNameIndex is unique, so no two users may share a non-null normalised user name.
            migrationBuilder.CreateIndex(
                name: "UserNameIndex",
                table: "AspNetUsers",
                column: "NormalizedUserName",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_AssetAttributes_AssetId",
                table: "AssetAttributes",
                column: "AssetId");

            migrationBuilder.CreateIndex(
                name: "IX_Assets_AssetTypeId",
                table: "Assets",
                column: "AssetTypeId");

            migrationBuilder.CreateIndex(
                name: "IX_Assets_JobId",
                table: "Assets",
                column: "JobId");

            migrationBuilder.CreateIndex(
                name: "IX_Assets_ParentAssetId",
                table: "Assets",
                column: "ParentAssetId");

            migrationBuilder.CreateIndex(
                name: "IX_AssetTypeAttributes_AssetTypeId",
                table: "AssetTypeAttributes",
                column: "AssetTypeId");

            migrationBuilder.CreateIndex(
                name: "IX_AssetTypes_ParentAssetTypeId",
                table: "AssetTypes",
                column: "ParentAssetTypeId");

            migrationBuilder.CreateIndex(
                name: "IX_Attachments_JobId",
                table: "Attachments",
                column: "JobId");

            migrationBuilder.CreateIndex(
                name: "IX_Attachments_JobItemId",
                table: "Attachments",
                column: "JobItemId");

            migrationBuilder.CreateIndex(
                name: "IX_Attachments_JobTaskNoteId",
                table: "Attachments",
                column: "JobTaskNoteId");

            migrationBuilder.CreateIndex(
                name: "IX_Contact_JobId",
                table: "Contact",
                column: "JobId");

            migrationBuilder.CreateIndex(
                name: "IX_Contact_OrganisationId",
                table: "Contact",
                column: "OrganisationId");

            migrationBuilder.CreateIndex(
                name: "IX_GlobalAttachmentTypeTemplates_WorkflowTaskId",
                table: "GlobalAttachmentTypeTemplates",
                column: "WorkflowTaskId");

            migrationBuilder.CreateIndex(
                name: "IX_InputValidationRules_WorkflowTaskItemId",
                table: "InputValidationRules",
                column: "WorkflowTaskItemId");

            migrationBuilder.CreateIndex(
                name: "IX_JobAttributes_JobId",
                table: "JobAttributes",
                column: "JobId");

            migrationBuilder.CreateIndex(
                name: "IX_JobHistory_JobId",
                table: "JobHistory",
                column: "JobId");

            // These five JobItems indexes cover the asset, job, definition, set and status
            // references. The query builder's walks from a job to its items and from a task to its
            // set can use them.
            migrationBuilder.CreateIndex(
                name: "IX_JobItems_AssetId",
                table: "JobItems",
                column: "AssetId");

            migrationBuilder.CreateIndex(
                name: "IX_JobItems_JobId",
                table: "JobItems",
                column: "JobId");

            migrationBuilder.CreateIndex(
                name: "IX_JobItems_WorkflowItem_Id",
                table: "JobItems",
                column: "WorkflowItem_Id");

            migrationBuilder.CreateIndex(
                name: "IX_JobItems_JobTaskSetId",
                table: "JobItems",
                column: "JobTaskSetId");

            migrationBuilder.CreateIndex(
                name: "IX_JobItems_StatusId",
                table: "JobItems",
                column: "StatusId");

            migrationBuilder.CreateIndex(
                name: "IX_Jobs_AssignedUserId",
                table: "Jobs",
                column: "AssignedUserId");

            migrationBuilder.CreateIndex(
                name: "IX_Jobs_CurrentStatusId",
                table: "Jobs",
                column: "CurrentStatusId");

            migrationBuilder.CreateIndex(
                name: "IX_Jobs_OutcomeById",
                table: "Jobs",
                column: "OutcomeById");

            migrationBuilder.CreateIndex(
                name: "IX_Jobs_WorkflowId",
                table: "Jobs",
                column: "WorkflowId");

            // This index belongs to the key added last in CreateTables. It is created here along
            // with the other Jobs indexes.
            migrationBuilder.CreateIndex(
                name: "IX_Jobs_WorkstreamId",
                table: "Jobs",
                column: "WorkstreamId");

            migrationBuilder.CreateIndex(
                name: "IX_JobTaskItems_DisplayedControlTypeId",
                table: "JobTaskItems",
                column: "DisplayedControlTypeId");

            migrationBuilder.CreateIndex(
                name: "IX_JobTaskItems_JobItemId",
                table: "JobTaskItems",
                column: "JobItemId");

            migrationBuilder.CreateIndex(
                name: "IX_JobTaskItems_ReportTemplateId",
                table: "JobTaskItems",
                column: "ReportTemplateId");

            migrationBuilder.CreateIndex(
                name: "IX_JobTaskItems_ValidValueListId",
                table: "JobTaskItems",
                column: "ValidValueListId");

            migrationBuilder.CreateIndex(
                name: "IX_JobTaskItems_WorkflowTaskItemId",
                table: "JobTaskItems",
                column: "WorkflowTaskItemId");

            migrationBuilder.CreateIndex(
                name: "IX_JobTaskNotes_JobItemId",
                table: "JobTaskNotes",
                column: "JobItemId");

            migrationBuilder.CreateIndex(
                name: "IX_Location_AssetId",
                table: "Location",
                column: "AssetId");

            migrationBuilder.CreateIndex(
                name: "IX_Location_JobId",
                table: "Location",
                column: "JobId");

            migrationBuilder.CreateIndex(
                name: "IX_Location_LocationRegisterId",
                table: "Location",
                column: "LocationRegisterId");

            migrationBuilder.CreateIndex(
                name: "IX_Location_OrganisationId",
                table: "Location",
                column: "OrganisationId");

            migrationBuilder.CreateIndex(
                name: "IX_LocationReferences_LocationRegisterId",
                table: "LocationReferences",
                column: "LocationRegisterId");

            migrationBuilder.CreateIndex(
                name: "IX_LocationVersions_LocationRegisterId",
                table: "LocationVersions",
                column: "LocationRegisterId");

            // OrganisationOrganisationTypes is another link table that CreateTables does not make.
            // It has to exist before this index is created.
            migrationBuilder.CreateIndex(
                name: "IX_OrganisationOrganisationTypes_OrganisationTypeId",
                table: "OrganisationOrganisationTypes",
                column: "OrganisationTypeId");

            migrationBuilder.CreateIndex(
                name: "IX_ValidValueListItems_ParentValidValueListItemId",
                table: "ValidValueListItems",
                column: "ParentValidValueListItemId");

            migrationBuilder.CreateIndex(
                name: "IX_ValidValueListItems_ValidValueListId",
                table: "ValidValueListItems",
                column: "ValidValueListId");

            migrationBuilder.CreateIndex(
                name: "IX_ValidValueLists_ParentValidValueListId",
                table: "ValidValueLists",
                column: "ParentValidValueListId");

            migrationBuilder.CreateIndex(
                name: "IX_WorkCycleStatuses_WorkCycleId",
                table: "WorkCycleStatuses",
                column: "WorkCycleId");

            migrationBuilder.CreateIndex(
                name: "IX_WorkflowItem_AssetTypeFilterId",
                table: "WorkflowItem",
                column: "AssetTypeFilterId");

            migrationBuilder.CreateIndex(
                name: "IX_WorkflowItem_WorkflowId",
                table: "WorkflowItem",
                column: "WorkflowId");

            migrationBuilder.CreateIndex(
                name: "IX_WorkflowItem_WorkflowTaskSetId",
                table: "WorkflowItem",
                column: "WorkflowTaskSetId");

            // WorkflowItemWorkCycleStatuses is likewise created outside CreateTables and must
            // exist before this call.
            migrationBuilder.CreateIndex(
                name: "IX_WorkflowItemWorkCycleStatuses_WorkCycleStatusId",
                table: "WorkflowItemWorkCycleStatuses",
                column: "WorkCycleStatusId");

            // This index uses the lower-case spelling WorkcycleId, matching the column in
            // Workflows.
            migrationBuilder.CreateIndex(
                name: "IX_Workflows_WorkcycleId",
                table: "Workflows",
                column: "WorkcycleId");

            migrationBuilder.CreateIndex(
                name: "IX_WorkflowTaskItems_DisplayedControlTypeId",
                table: "WorkflowTaskItems",
                column: "DisplayedControlTypeId");

            migrationBuilder.CreateIndex(
                name: "IX_WorkflowTaskItems_ReportTemplateId",
                table: "WorkflowTaskItems",
                column: "ReportTemplateId");

            migrationBuilder.CreateIndex(
                name: "IX_WorkflowTaskItems_ValidValueListId",
                table: "WorkflowTaskItems",
                column: "ValidValueListId");

            migrationBuilder.CreateIndex(
                name: "IX_WorkflowTaskItems_WorkflowItemId",
                table: "WorkflowTaskItems",
                column: "WorkflowItemId");

            migrationBuilder.CreateIndex(
                name: "IX_WorkflowTaskRuleActions_WorkflowTaskRuleId",
                table: "WorkflowTaskRuleActions",
                column: "WorkflowTaskRuleId");

            migrationBuilder.CreateIndex(
                name: "IX_WorkflowTaskRuleActions_WorkflowItemToAddId",
                table: "WorkflowTaskRuleActions",
                column: "WorkflowItemToAddId");

            migrationBuilder.CreateIndex(
                name: "IX_WorkflowTaskRuleActions_WorkflowItemToDeleteId",
                table: "WorkflowTaskRuleActions",
                column: "WorkflowItemToDeleteId");

            migrationBuilder.CreateIndex(
                name: "IX_WorkflowTaskRuleActions_SourceAssetTypeId",
                table: "WorkflowTaskRuleActions",
                column: "SourceAssetTypeId");

            migrationBuilder.CreateIndex(
                name: "IX_WorkflowTaskRuleActions_SourceAttributeId",
                table: "WorkflowTaskRuleActions",
                column: "SourceAttributeId");

            migrationBuilder.CreateIndex(
                name: "IX_WorkflowTaskRuleActions_TargetAssetTypeId",
                table: "WorkflowTaskRuleActions",
                column: "TargetAssetTypeId");

            migrationBuilder.CreateIndex(
                name: "IX_WorkflowTaskRuleActions_TargetAttributeId",
                table: "WorkflowTaskRuleActions",
                column: "TargetAttributeId");

            // The toggle-visibility source columns get their own indexes, mirroring their separate
            // foreign keys on AssetTypes and PrePopulationAttributes.
            migrationBuilder.CreateIndex(
                name: "IX_WorkflowTaskRuleActions_ToggleVisibilityWorkflowTaskRuleAction_SourceAssetTypeId",
                table: "WorkflowTaskRuleActions",
                column: "ToggleVisibilityWorkflowTaskRuleAction_SourceAssetTypeId");

            migrationBuilder.CreateIndex(
                name: "IX_WorkflowTaskRuleActions_ToggleVisibilityWorkflowTaskRuleAction_SourceAttributeId",
                table: "WorkflowTaskRuleActions",
                column: "ToggleVisibilityWorkflowTaskRuleAction_SourceAttributeId");

            // WorkflowTask_Id contains an underscore and is indexed under that exact name. It
            // backs the cascade from WorkflowItem to its rules.
            migrationBuilder.CreateIndex(
                name: "IX_WorkflowTaskRules_WorkflowTask_Id",
                table: "WorkflowTaskRules",
                column: "WorkflowTask_Id");

            migrationBuilder.CreateIndex(
                name: "IX_WorkstreamAttributes_WorkstreamId",
                table: "WorkstreamAttributes",
                column: "WorkstreamId");

            migrationBuilder.CreateIndex(
                name: "IX_Workstreams_WorkflowId",
                table: "Workstreams",
                column: "WorkflowId");

            migrationBuilder.CreateIndex(
                name: "IX_Workstreams_WorkstreamContactId",
                table: "Workstreams",
                column: "WorkstreamContactId");

            // The three Workstreams indexes match its three foreign keys. They are the last
            // operations recorded by this step.
            migrationBuilder.CreateIndex(
                name: "IX_Workstreams_WorkstreamOrganisationId",
                table: "Workstreams",
                column: "WorkstreamOrganisationId");
        }
    }
}
