/*
 * Reverts the initial schema by dropping the tables it created; EF Core runs this Down step when
 * the database is taken back past this migration. On providers other than SQLite it first removes
 * three foreign keys that link Jobs, Contact and AspNetUsers, and then drops tables one at a time
 * in a fixed sequence. Moving a table ahead of one that still references it would make that drop
 * fail on providers that enforce foreign keys. The sequence therefore has to be kept when tables
 * are added or renamed.
 */
namespace AlviLin.DataDomain.DeviceDb.Migrations
{
    using Microsoft.EntityFrameworkCore.Migrations;
    using Microsoft.EntityFrameworkCore;

    public partial class Initial : Migration
    {
        /// <summary>
        /// Runs once per revert, with no state of its own. Each call queues an operation on the
        /// builder, and the operations run in the order they are written here.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Jobs and Contact point at each other and Jobs points at AspNetUsers, so no table
            // order alone clears these links. Dropping the foreign keys first breaks the cycle
            // before any table goes.
            // SQLite cannot drop a foreign key on its own; there each key goes with its table below.
            if (!migrationBuilder.IsSqlite())
            {
                // The key name shows a link from Jobs.AssignedUserId to AspNetUsers. Removing it
                // is what lets AspNetUsers drop before Jobs further down.
                migrationBuilder.DropForeignKey(
                    name: "FK_Jobs_AspNetUsers_AssignedUserId",
                    table: "Jobs");

                // A second link from Jobs to AspNetUsers, through OutcomeById. Both links must be
                // gone before AspNetUsers can drop while Jobs still exists.
                migrationBuilder.DropForeignKey(
                    name: "FK_Jobs_AspNetUsers_OutcomeById",
                    table: "Jobs");

                // The key name shows a link from Contact to Jobs. With it gone, Jobs can drop
                // before Contact even though Jobs still points at Contact.
                migrationBuilder.DropForeignKey(
                    name: "FK_Contact_Jobs_JobId",
                    table: "Contact");
            }

            // The identity claim, login, role and token tables go first, ahead of AspNetRoles and
            // AspNetUsers, which they are dropped before.
            migrationBuilder.DropTable(
                name: "AspNetRoleClaims");

            migrationBuilder.DropTable(
                name: "AspNetUserClaims");

            migrationBuilder.DropTable(
                name: "AspNetUserLogins");

            migrationBuilder.DropTable(
                name: "AspNetUserRoles");

            migrationBuilder.DropTable(
                name: "AspNetUserTokens");

            migrationBuilder.DropTable(
                name: "AssetAttributes");

            migrationBuilder.DropTable(
                name: "AssetTypeAttributes");

            migrationBuilder.DropTable(
                name: "Attachments");

            migrationBuilder.DropTable(
                name: "AlviLinEntityGroup");

            migrationBuilder.DropTable(
                name: "AlviLinUserGroups");

            migrationBuilder.DropTable(
                name: "AlviLinUserRoles");

            migrationBuilder.DropTable(
                name: "DeviceProfiles");

            migrationBuilder.DropTable(
                name: "GeocodeReliabilityMatrices");

            migrationBuilder.DropTable(
                name: "GlobalAttributes");

            migrationBuilder.DropTable(
                name: "InputValidationRules");

            migrationBuilder.DropTable(
                name: "JobAttributes");

            migrationBuilder.DropTable(
                name: "JobHistory");

            migrationBuilder.DropTable(
                name: "JobTaskItems");

            migrationBuilder.DropTable(
                name: "Location");

            migrationBuilder.DropTable(
                name: "LocationReferences");

            migrationBuilder.DropTable(
                name: "LocationVersions");

            migrationBuilder.DropTable(
                name: "OrganisationOrganisationTypes");

            migrationBuilder.DropTable(
                name: "Schedules");

            migrationBuilder.DropTable(
                name: "ServiceProviders");

            migrationBuilder.DropTable(
                name: "SyncSettings");

            migrationBuilder.DropTable(
                name: "UserActivityLogs");

            migrationBuilder.DropTable(
                name: "ValidValueListItems");

            migrationBuilder.DropTable(
                name: "WorkCycleTransitions");

            migrationBuilder.DropTable(
                name: "WorkflowItemWorkCycleStatuses");

            migrationBuilder.DropTable(
                name: "WorkflowTaskRuleActions");

            migrationBuilder.DropTable(
                name: "WorkstreamAttributes");

            // From here on, the sequence reaches tables that the earlier drops may have pointed
            // at.
            migrationBuilder.DropTable(
                name: "JobTaskNotes");

            migrationBuilder.DropTable(
                name: "AlviLinGroups");

            migrationBuilder.DropTable(
                name: "AspNetRoles");

            migrationBuilder.DropTable(
                name: "WorkflowTaskItems");

            migrationBuilder.DropTable(
                name: "LocationRegisters");

            migrationBuilder.DropTable(
                name: "OrganisationTypes");

            migrationBuilder.DropTable(
                name: "WorkflowTaskRules");

            migrationBuilder.DropTable(
                name: "PrePopulationAttributes");

            migrationBuilder.DropTable(
                name: "JobItems");

            migrationBuilder.DropTable(
                name: "GlobalAttachmentTypeTemplates");

            migrationBuilder.DropTable(
                name: "DataRestriction");

            migrationBuilder.DropTable(
                name: "ControlTypes");

            migrationBuilder.DropTable(
                name: "ReportTemplate");

            migrationBuilder.DropTable(
                name: "ValidValueLists");

            migrationBuilder.DropTable(
                name: "Assets");

            migrationBuilder.DropTable(
                name: "WorkflowItem");

            migrationBuilder.DropTable(
                name: "AssetTypes");

            // AspNetUsers goes before Jobs. Without the two Jobs key drops above, this step would
            // fail on providers that enforce foreign keys.
            migrationBuilder.DropTable(
                name: "AspNetUsers");

            // Jobs drops after AspNetUsers and before Contact. Contact's key to Jobs was removed
            // above, and Jobs still points at Contact, so Contact has to outlive it.
            migrationBuilder.DropTable(
                name: "Jobs");

            migrationBuilder.DropTable(
                name: "WorkCycleStatuses");

            migrationBuilder.DropTable(
                name: "Workstreams");

            migrationBuilder.DropTable(
                name: "Workflows");

            // Contact can go now that Jobs, the table pointing at it, is gone.
            migrationBuilder.DropTable(
                name: "Contact");

            migrationBuilder.DropTable(
                name: "WorkCycles");

            // Organisations is dropped last of all the tables.
            migrationBuilder.DropTable(
                name: "Organisations");
        }
    }
}
