/*
 * Adds a helper to the Initial migration that builds the join table linking users to groups, with
 * one row per membership.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

namespace AlviLin.DataDomain.DeviceDb.Migrations
{
    public partial class Initial : Migration
    {
        /// <summary>
        /// Creates only the link table; AlviLinGroups and AspNetUsers must already exist for the
        /// foreign keys.
        /// </summary>
        private void CreateUserGroups(MigrationBuilder migrationBuilder)
        {
            // Both columns are non-nullable because together they form the primary key.
            migrationBuilder.CreateTable(
                name: "AlviLinUserGroups",
                columns: table => new
                {
                    AlviLinUserId = table.Column<string>(nullable: false),
                    AlviLinGroupId = table.Column<long>(nullable: false)
                },
                constraints: table =>
                {
                    // The composite key lets a given user appear in a given group at most once, so
                    // inserting the same pair twice fails.
                    table.PrimaryKey("PK_AlviLinUserGroups", x => new { x.AlviLinUserId, x.AlviLinGroupId });
                    // Cascade delete removes a group's membership rows when that group is deleted.
                    table.ForeignKey(
                        name: "FK_AlviLinUserGroups_AlviLinGroups_AlviLinGroupId",
                        column: x => x.AlviLinGroupId,
                        principalTable: "AlviLinGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Likewise, deleting a user removes their memberships, so a row disappears
                    // when either side goes.
                    table.ForeignKey(
                        name: "FK_AlviLinUserGroups_AspNetUsers_AlviLinUserId",
                        column: x => x.AlviLinUserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });
        }
    }
}
