/*
 * Reverts the baseline schema by dropping its thirty tables in a fixed order, one DropTable
 * operation per table.
 */
namespace DravoZa.Data.Migrations
{
    using Microsoft.EntityFrameworkCore.Migrations;

    public partial class BaselineSchema : Migration
    {
        /// <summary>
        /// Entity Framework calls this when the migration is rolled back, and the operations run in
        /// the order they are added here.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // A table still referenced by a foreign key from a table not yet dropped cannot be
            // dropped, so a new table's drop belongs above any table it references.
            migrationBuilder.DropTable("ApplicationAssets");
            migrationBuilder.DropTable("AssetContacts");
            migrationBuilder.DropTable("AssetNetworkInterfaces");
            migrationBuilder.DropTable("AssetTeams");
            migrationBuilder.DropTable("AuditLogs");
            migrationBuilder.DropTable("CertificateDeployments");
            migrationBuilder.DropTable("ConfigurationRelationships");
            migrationBuilder.DropTable("DiscoveryCredentials");
            migrationBuilder.DropTable("DiscoveryScans");
            migrationBuilder.DropTable("DnsRecords");
            migrationBuilder.DropTable("DocumentationLinks");
            migrationBuilder.DropTable("FailoverMembers");
            migrationBuilder.DropTable("ManagedLocations");
            migrationBuilder.DropTable("NetworkServices");
            migrationBuilder.DropTable("SavedCustomReports");
            migrationBuilder.DropTable("SoftwareInstallations");
            migrationBuilder.DropTable("SwitchPortLearnings");
            // SystemUserRoles is dropped before both SystemUsers and SystemRoles.
            migrationBuilder.DropTable("SystemUserRoles");
            migrationBuilder.DropTable("SystemUsers");
            migrationBuilder.DropTable("ManagedApplications");
            migrationBuilder.DropTable("Contacts");
            migrationBuilder.DropTable("SslCertificates");
            migrationBuilder.DropTable("AssetIpAddresses");
            migrationBuilder.DropTable("FailoverGroups");
            migrationBuilder.DropTable("AssetPorts");
            migrationBuilder.DropTable("SoftwareReleases");
            migrationBuilder.DropTable("SystemRoles");
            migrationBuilder.DropTable("Teams");
            migrationBuilder.DropTable("ManagedAssets");
            // SoftwareProducts goes last, after SoftwareReleases and SoftwareInstallations.
            migrationBuilder.DropTable("SoftwareProducts");
        }
    }
}
