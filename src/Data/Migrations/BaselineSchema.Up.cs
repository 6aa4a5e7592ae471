/*
 * Creates three link tables, each pairing two integer ids under a composite primary key, with a
 * cascading foreign key to a parent table for each id. The rows tie applications to assets,
 * failover groups to assets, and assets to teams, and they hold no other data. The referenced
 * tables ManagedApplications, ManagedAssets, FailoverGroups and Teams must already exist with an
 * Id column when Up runs, or the foreign keys cannot be created.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace DravoZa.Data.Migrations
{
    /// <inheritdoc />
    public partial class BaselineSchema : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "ApplicationAssets",
                columns: table => new
                {
                    ManagedApplicationId = table.Column<int>(type: "int", nullable: false),
                    ManagedAssetId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key lets each application and asset pair appear only once, so
                    // inserting (3, 7) a second time fails.
                    table.PrimaryKey("PK_ApplicationAssets", x => new { x.ManagedApplicationId, x.ManagedAssetId });
                    // With cascade, deleting an application removes its link rows but leaves the
                    // assets themselves in place.
                    table.ForeignKey(
                        name: "FK_ApplicationAssets_ManagedApplications_ManagedApplicationId",
                        column: x => x.ManagedApplicationId,
                        principalTable: "ManagedApplications",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting asset 7 removes every ApplicationAssets row with ManagedAssetId 7,
                    // whichever application it names.
                    table.ForeignKey(
                        name: "FK_ApplicationAssets_ManagedAssets_ManagedAssetId",
                        column: x => x.ManagedAssetId,
                        principalTable: "ManagedAssets",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Group membership is stored only as these pairs; an asset can belong to several
            // groups, and a group can hold several assets.
            migrationBuilder.CreateTable(
                name: "FailoverMembers",
                columns: table => new
                {
                    FailoverGroupId = table.Column<int>(type: "int", nullable: false),
                    ManagedAssetId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // The group id comes first in the key, so the key is ordered by group and then
                    // by asset.
                    table.PrimaryKey("PK_FailoverMembers", x => new { x.FailoverGroupId, x.ManagedAssetId });
                    table.ForeignKey(
                        name: "FK_FailoverMembers_FailoverGroups_FailoverGroupId",
                        column: x => x.FailoverGroupId,
                        principalTable: "FailoverGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting an asset also drops it from every failover group, with no separate
                    // cleanup step.
                    table.ForeignKey(
                        name: "FK_FailoverMembers_ManagedAssets_ManagedAssetId",
                        column: x => x.ManagedAssetId,
                        principalTable: "ManagedAssets",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "AssetTeams",
                columns: table => new
                {
                    ManagedAssetId = table.Column<int>(type: "int", nullable: false),
                    TeamId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // Unlike the other two tables, the asset id leads this key.
                    table.PrimaryKey("PK_AssetTeams", x => new { x.ManagedAssetId, x.TeamId });
                    table.ForeignKey(
                        name: "FK_AssetTeams_ManagedAssets_ManagedAssetId",
                        column: x => x.ManagedAssetId,
                        principalTable: "ManagedAssets",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a team removes only its assignments; the assets stay.
                    table.ForeignKey(
                        name: "FK_AssetTeams_Teams_TeamId",
                        column: x => x.TeamId,
                        principalTable: "Teams",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });
        }
    }
}
