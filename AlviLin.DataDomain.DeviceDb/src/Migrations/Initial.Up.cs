/*
 * Builds the database schema for the first migration. It creates the base tables, then four link
 * tables, then user groups, and finally indexes and seed data. Each link table uses both of its
 * columns as a composite primary key and has foreign keys with cascading delete. MigrationBuilder
 * runs its queued operations in call order, so a table must be created before any foreign key that
 * points at it.
 */
using AlviLin.DataDomain.DeviceDb;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace AlviLin.DataDomain.DeviceDb.Migrations
{
    public partial class Initial : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Every table the link tables below point at, parents first (Initial.Schema.cs).
            CreateTables(migrationBuilder);

            // Links users to roles. Because the key covers both columns, a given user and role
            // pair can be stored only once, and a second insert of the same pair fails. Deleting a
            // user or a role removes that user's or role's rows here through the cascade.
            migrationBuilder.CreateTable(
                name: "AlviLinUserRoles",
                columns: table => new
                {
                    AlviLinUserId = table.Column<string>(nullable: false),
                    AlvilinRoleId = table.Column<string>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AlviLinUserRoles", x => new {x.AlviLinUserId, x.AlvilinRoleId});
                    table.ForeignKey(
                        name: "FK_AlviLinUserRoles_AspNetUsers_AlviLinUserId",
                        column: x => x.AlviLinUserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_AlviLinUserRoles_AspNetRoles_AlvilinRoleId",
                        column: x => x.AlvilinRoleId,
                        principalTable: "AspNetRoles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Many-to-many link between organisations and organisation types. For example,
            // organisation 5 with types 1 and 2 is stored as rows (5,1) and (5,2), and inserting
            // (5,1) again breaks the primary key.
            migrationBuilder.CreateTable(
                name: "OrganisationOrganisationTypes",
                columns: table => new
                {
                    OrganisationId = table.Column<long>(nullable: false),
                    OrganisationTypeId = table.Column<long>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_OrganisationOrganisationTypes", x => new { x.OrganisationId, x.OrganisationTypeId });
                    table.ForeignKey(
                        name: "FK_OrganisationOrganisationTypes_Organisations_OrganisationId",
                        column: x => x.OrganisationId,
                        principalTable: "Organisations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_OrganisationOrganisationTypes_OrganisationTypes_OrganisationTypeId",
                        column: x => x.OrganisationTypeId,
                        principalTable: "OrganisationTypes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Each row pairs a status with a status it can move to, so a move from status 3 to
            // status 4 is stored as the row (3,4).
            migrationBuilder.CreateTable(
                name: "WorkCycleTransitions",
                columns: table => new
                {
                    WorkCycleStatusId = table.Column<long>(nullable: false),
                    WorkCycleStatusToId = table.Column<long>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_WorkCycleTransitions", x => new { x.WorkCycleStatusId, x.WorkCycleStatusToId });
                    // This constraint covers only WorkCycleStatusId, so it cascades only when the
                    // first status in a pair is deleted. In the row (3,4), deleting status 3
                    // removes the row, while deleting status 4 is not handled by any constraint
                    // declared on this table.
                    table.ForeignKey(
                        name: "FK_WorkCycleTransitions_WorkCycleStatuses_WorkCycleStatusId",
                        column: x => x.WorkCycleStatusId,
                        principalTable: "WorkCycleStatuses",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Both foreign keys here name principal tables that must already exist. That
            // requirement is why CreateTables runs at the start of Up and not after these link
            // tables.
            migrationBuilder.CreateTable(
                name: "WorkflowItemWorkCycleStatuses",
                columns: table => new
                {
                    WorkflowItemId = table.Column<long>(nullable: false),
                    WorkCycleStatusId = table.Column<long>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_WorkflowItemWorkCycleStatuses", x => new { x.WorkflowItemId, x.WorkCycleStatusId });
                    table.ForeignKey(
                        name: "FK_WorkflowItemWorkCycleStatuses_WorkCycleStatuses_WorkCycleStatusId",
                        column: x => x.WorkCycleStatusId,
                        principalTable: "WorkCycleStatuses",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_WorkflowItemWorkCycleStatuses_WorkflowItem_WorkflowItemId",
                        column: x => x.WorkflowItemId,
                        principalTable: "WorkflowItem",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Queued after every CreateTable call above, so these operations can refer to any
            // table created so far.
            CreateUserGroups(migrationBuilder);
            // Runs last, after all tables, so indexes and seed rows are applied to the complete
            // schema.
            CreateIndexesAndSeedData(migrationBuilder);
        }
    }
}
