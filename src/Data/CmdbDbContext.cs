using Microsoft.EntityFrameworkCore;
using DravoZa.Models;

namespace DravoZa.Data;

/// <summary>
/// The inventory database. The http context accessor is null outside a request, as when
/// DatabaseConfigurationService only generates a schema script.
/// </summary>
public class CmdbDbContext(DbContextOptions<CmdbDbContext> options, IHttpContextAccessor? httpContextAccessor = null) : DbContext(options)
{
    private readonly IHttpContextAccessor? _httpContextAccessor = httpContextAccessor;

    public DbSet<ManagedAsset> ManagedAssets => Set<ManagedAsset>();
    public DbSet<ManagedApplication> ManagedApplications => Set<ManagedApplication>();
    public DbSet<BusinessService> BusinessServices => Set<BusinessService>();
    public DbSet<BusinessServiceApplication> BusinessServiceApplications => Set<BusinessServiceApplication>();
    public DbSet<SoftwareProduct> SoftwareProducts => Set<SoftwareProduct>();
    public DbSet<SoftwareRelease> SoftwareReleases => Set<SoftwareRelease>();
    public DbSet<SoftwareInstallation> SoftwareInstallations => Set<SoftwareInstallation>();
    public DbSet<SslCertificate> SslCertificates => Set<SslCertificate>();
    public DbSet<CertificateDeployment> CertificateDeployments => Set<CertificateDeployment>();
    public DbSet<Team> Teams => Set<Team>();
    public DbSet<Contact> Contacts => Set<Contact>();
    public DbSet<AssetTeam> AssetTeams => Set<AssetTeam>();
    public DbSet<AssetContact> AssetContacts => Set<AssetContact>();
    public DbSet<ApplicationAsset> ApplicationAssets => Set<ApplicationAsset>();
    public DbSet<ManagedLocation> ManagedLocations => Set<ManagedLocation>();
    public DbSet<DocumentationLink> DocumentationLinks => Set<DocumentationLink>();
    public DbSet<AssetPort> AssetPorts => Set<AssetPort>();
    public DbSet<NetworkService> NetworkServices => Set<NetworkService>();
    public DbSet<ConfigurationRelationship> ConfigurationRelationships => Set<ConfigurationRelationship>();
    public DbSet<AuditLog> AuditLogs => Set<AuditLog>();
    public DbSet<SystemUser> SystemUsers => Set<SystemUser>();
    public DbSet<SystemRole> SystemRoles => Set<SystemRole>();
    public DbSet<SystemUserRole> SystemUserRoles => Set<SystemUserRole>();
    public DbSet<SavedCustomReport> SavedCustomReports => Set<SavedCustomReport>();

    /// <summary>
    /// Gives the join entities without an Id the composite keys their comments name, and maps
    /// ManagedAsset's text columns other than Name as optional, since the program writes them null.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<ApplicationAsset>().HasKey(link => new { link.ManagedApplicationId, link.ManagedAssetId });
        modelBuilder.Entity<BusinessServiceApplication>().HasKey(link => new { link.BusinessServiceId, link.ManagedApplicationId });
        modelBuilder.Entity<FailoverMember>().HasKey(link => new { link.FailoverGroupId, link.ManagedAssetId });
        modelBuilder.Entity<AssetTeam>().HasKey(link => new { link.ManagedAssetId, link.TeamId });
        modelBuilder.Entity<AssetContact>().HasKey(link => new { link.ManagedAssetId, link.ContactId });
        modelBuilder.Entity<AssetDiscoveryCredential>().HasKey(link => new { link.ManagedAssetId, link.DiscoveryCredentialId });
        foreach (var property in modelBuilder.Entity<ManagedAsset>().Metadata.GetProperties()
                     .Where(property => property.ClrType == typeof(string) && property.Name != nameof(ManagedAsset.Name)))
            property.IsNullable = true;
    }
}
