using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using DravoZa.Models;

namespace DravoZa.Data;

/// <summary>
/// The inventory database. The http context accessor is null outside a request, as when
/// DatabaseConfigurationService only generates a schema script.
/// </summary>
public class CmdbDbContext(DbContextOptions<CmdbDbContext> options, IHttpContextAccessor? httpContextAccessor = null) : DbContext(options)
{
    private readonly IHttpContextAccessor? _httpContextAccessor = httpContextAccessor;

    /// <summary>The field names AuditRedaction scrubs; their values are written as "[redacted]".</summary>
    private static readonly HashSet<string> SecretFields = new(AuditRedaction.SecretFields, StringComparer.OrdinalIgnoreCase);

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

    /// <summary>Saves, then records an AuditLog for each entity saved, as SaveChangesAsync does.</summary>
    public override int SaveChanges(bool acceptAllChangesOnSuccess)
    {
        var changes = CollectChanges();
        var saved = base.SaveChanges(acceptAllChangesOnSuccess);
        if (AddAuditLogs(changes)) base.SaveChanges(acceptAllChangesOnSuccess);
        return saved;
    }

    /// <summary>
    /// Saves, then records one AuditLog for each entity saved as added, changed or deleted, apart
    /// from AuditLogs themselves. The logs go in a second save, since new rows get their keys in the first.
    /// </summary>
    public override async Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
    {
        var changes = CollectChanges();
        var saved = await base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
        if (AddAuditLogs(changes)) await base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
        return saved;
    }

    /// <summary>
    /// The pending changes with their action; key and description are taken now for changes and
    /// deletes, and left null for creates, whose keys and generated values come with the save.
    /// </summary>
    private List<(EntityEntry Entry, string Action, string? Key, string? Description)> CollectChanges() =>
        ChangeTracker.Entries()
            .Where(entry => entry.Entity is not AuditLog && entry.State is EntityState.Added or EntityState.Modified or EntityState.Deleted)
            .Select(entry => entry.State == EntityState.Added ? (entry, "Create", (string?)null, (string?)null)
                : (entry, entry.State == EntityState.Modified ? "Update" : "Delete", Key(entry), Describe(entry)))
            .ToList();

    /// <summary>Adds the logs for the saved changes, by the signed-in user or "system"; false when there are none.</summary>
    private bool AddAuditLogs(List<(EntityEntry Entry, string Action, string? Key, string? Description)> changes)
    {
        var user = _httpContextAccessor?.HttpContext?.User.Identity?.Name ?? "system";
        AuditLogs.AddRange(changes.Select(change => new AuditLog
        {
            ChangedBy = user, EntityName = change.Entry.Metadata.ClrType.Name, Action = change.Action,
            EntityKey = change.Key ?? Key(change.Entry), Description = change.Description ?? Describe(change.Entry)
        }));
        return changes.Count > 0;
    }

    /// <summary>The entry's key value(s), comma-separated.</summary>
    private static string Key(EntityEntry entry) =>
        string.Join(",", entry.Metadata.FindPrimaryKey()!.Properties.Select(property => entry.Property(property.Name).CurrentValue));

    /// <summary>
    /// "Field: value; ..." over all fields, or "Field: old -> new; ..." over the changed ones of an
    /// update, with secret fields as "Field: [redacted]", cut to the column's 2000 characters.
    /// </summary>
    private static string Describe(EntityEntry entry)
    {
        var fields = entry.State == EntityState.Modified
            ? entry.Properties.Where(property => property.IsModified && !Equals(property.OriginalValue, property.CurrentValue))
                .Select(property => SecretFields.Contains(property.Metadata.Name) ? $"{property.Metadata.Name}: [redacted]"
                    : $"{property.Metadata.Name}: {property.OriginalValue} -> {property.CurrentValue}")
            : entry.Properties.Select(property => $"{property.Metadata.Name}: {(SecretFields.Contains(property.Metadata.Name) ? "[redacted]" : property.CurrentValue)}");
        var description = string.Join("; ", fields);
        return description.Length > 2000 ? description[..2000] : description;
    }
}
