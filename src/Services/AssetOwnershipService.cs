/*
 * Links an asset to a team or contact for each of three ownership roles, keeping a relationship
 * row and a copied display name on the asset in step. Choices travel as string keys such as
 * "team:5": OptionsAsync lists them, SelectionsAsync rebuilds them from stored links, and
 * ResolveAsync turns them back into an entity for AssignAsync. AssignAsync replaces a role's links
 * and sets the asset's name field. ApplyAsync and AssignAsync only stage changes in the context,
 * so the caller must save; EnsureAllAsync saves once after it has processed every asset.
 */
using Microsoft.EntityFrameworkCore;
using DravoZa.Data;
using DravoZa.Models;

namespace DravoZa.Services;

/// <summary>
/// Owns the mapping between an asset and the three canonical ownership roles.
///
/// Assets hold denormalised owner fields for display (owner, support owner and
/// SME). A single service sets every ownership value plus a relationship object
/// so the team or contact can be selected once and reused consistently.
/// </summary>
public static class AssetOwnershipService
{
    /// <summary>
    /// The roles that SelectionsAsync loads in one query; AssignAsync handles each role separately
    /// by its own kind.
    /// </summary>
    private static readonly RelationshipKind[] OwnershipKinds =
    [
        RelationshipKind.BusinessOwnedBy,
        RelationshipKind.SupportedBy,
        RelationshipKind.SubjectMatterExpert
    ];

    public static async Task<IReadOnlyList<OwnershipOption>> OptionsAsync(CmdbDbContext db)
    {
        var teams = await db.Teams
            .OrderBy(team => team.Name)
            .Select(team => new OwnershipOption($"team:{team.Id}", $"Team · {team.Name}"))
            .ToListAsync();

        var contacts = await db.Contacts
            .OrderBy(contact => contact.Name)
            .Select(contact => new OwnershipOption($"contact:{contact.Id}", $"Contact · {contact.Name}"))
            .ToListAsync();

        // Every label starts with its kind prefix, so the merged list puts all contacts before all
        // teams, and each group stays alphabetical by name.
        return teams.Concat(contacts).OrderBy(option => option.Label).ToList();
    }

    public static async Task<OwnershipSelections> SelectionsAsync(CmdbDbContext db, ManagedAsset asset)
    {
        var links = await db.ConfigurationRelationships
            .Where(link => link.SourceKind == EntityKind.Asset && link.SourceId == asset.Id && OwnershipKinds.Contains(link.Kind))
            .ToListAsync();

        return new OwnershipSelections
        {
            Business = Key(links, RelationshipKind.BusinessOwnedBy),
            Support = Key(links, RelationshipKind.SupportedBy),
            Sme = Key(links, RelationshipKind.SubjectMatterExpert)
        };

        // Builds the key from the first link of the role. The lower-cased enum name matches the
        // prefixes ResolveAsync accepts: EntityKind.Team with id 5 gives "team:5".
        static string? Key(List<ConfigurationRelationship> links, RelationshipKind kind)
        {
            var link = links.FirstOrDefault(link => link.Kind == kind);
            return link is null ? null : $"{link.TargetKind.ToString().ToLowerInvariant()}:{link.TargetId}";
        }
    }

    /// <summary>Replaces the three ownership roles for an asset.</summary>
    public static async Task ApplyAsync(CmdbDbContext db, ManagedAsset asset, string? business, string? support, string? sme)
    {
        await AssignAsync(db, asset, RelationshipKind.BusinessOwnedBy, business, value => asset.Owner = value);
        await AssignAsync(db, asset, RelationshipKind.SupportedBy, support, value => asset.SupportOwner = value);
        await AssignAsync(db, asset, RelationshipKind.SubjectMatterExpert, sme, value => asset.SubjectMatterExpert = value);
    }

    /// <summary>
    /// Backfills relationships and denormalised names from legacy free-text
    /// values at startup. Relationships already present are kept and
    /// the existing names are re-resolved from them, which normalises the
    /// organisation name to the single canonical Team or Contact spelling.
    /// </summary>
    public static async Task EnsureAllAsync(IServiceProvider services)
    {
        // A scope of its own lets the scoped CmdbDbContext be resolved outside any request, and
        // the context is disposed with the scope.
        await using var scope = services.CreateAsyncScope();
        var db = scope.ServiceProvider.GetRequiredService<CmdbDbContext>();

        List<ManagedAsset> assets = await db.ManagedAssets.ToListAsync();
        foreach (ManagedAsset asset in assets)
        {
            var current = await SelectionsAsync(db, asset);
            // A stored link wins over the free text. Only roles without a link fall back to
            // matching the text against team and contact names.
            string? business = current.Business ?? await LegacyKeyAsync(db, asset.Owner);
            string? support = current.Support ?? await LegacyKeyAsync(db, asset.SupportOwner);
            string? sme = current.Sme ?? await LegacyKeyAsync(db, asset.SubjectMatterExpert);

            // Reassigning a role that already has a link rewrites the asset's name field from the
            // linked entity, so an old spelling becomes that entity's current name. A link whose
            // target no longer exists resolves to null, so it is removed and the field is cleared.
            if (business is not null) { await AssignAsync(db, asset, RelationshipKind.BusinessOwnedBy, business, value => asset.Owner = value); }
            if (support is not null) { await AssignAsync(db, asset, RelationshipKind.SupportedBy, support, value => asset.SupportOwner = value); }
            if (sme is not null) { await AssignAsync(db, asset, RelationshipKind.SubjectMatterExpert, sme, value => asset.SubjectMatterExpert = value); }
        }

        await db.SaveChangesAsync();
    }

    private static async Task AssignAsync(CmdbDbContext db, ManagedAsset asset, RelationshipKind kind, string? key, Action<string?> setValue)
    {
        // Every link of this role is removed, so duplicates collapse into the single link added
        // below.
        var existing = await db.ConfigurationRelationships
            .Where(link => link.SourceKind == EntityKind.Asset && link.SourceId == asset.Id && link.Kind == kind)
            .ToListAsync();
        bool hadExisting = existing.Count > 0;
        db.ConfigurationRelationships.RemoveRange(existing);

        (EntityKind Kind, int Id, string Name)? resolved = await ResolveAsync(db, key);
        if (resolved is null)
        {
            // With no resolvable key, the name field is cleared only if a link existed. An asset
            // whose role was never linked keeps its free text.
            if (hadExisting) { setValue(null); }
            return;
        }

        // For "team:5", where team 5 is named Platform, the field becomes "Platform" and one
        // Asset-to-Team-5 link is staged with the same label.
        setValue(resolved.Value.Name);
        db.ConfigurationRelationships.Add(new ConfigurationRelationship
        {
            SourceKind = EntityKind.Asset,
            SourceId = asset.Id,
            TargetKind = resolved.Value.Kind,
            TargetId = resolved.Value.Id,
            Kind = kind,
            Label = resolved.Value.Name,
            Notes = "Maintained from the asset ownership assignment."
        });
    }

    private static async Task<string?> LegacyKeyAsync(CmdbDbContext db, string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) { return null; }
        // Names must match exactly under the database's comparison, and a team wins over a contact
        // with the same name.
        Team? team = await db.Teams.FirstOrDefaultAsync(item => item.Name == value);
        if (team is not null) { return $"team:{team.Id}"; }
        Contact? contact = await db.Contacts.FirstOrDefaultAsync(item => item.Name == value);
        return contact is null ? null : $"contact:{contact.Id}";
    }

    private static async Task<(EntityKind Kind, int Id, string Name)?> ResolveAsync(CmdbDbContext db, string? key)
    {
        // Splitting at most once with trimming turns " Team : 7 " into ["Team", "7"]. A missing
        // colon or a non-integer id gives null.
        var parts = key?.Split(':', 2, StringSplitOptions.TrimEntries);
        if (parts is not { Length: 2 } || !int.TryParse(parts[1], out var id))
        {
            return null;
        }

        // The prefix is compared ignoring case, and FindAsync returns an already tracked entity
        // before querying. An id with no row gives null.
        if (parts[0].Equals("team", StringComparison.OrdinalIgnoreCase))
        {
            Team? team = await db.Teams.FindAsync(id);
            return team is null ? null : (EntityKind.Team, team.Id, team.Name);
        }

        if (parts[0].Equals("contact", StringComparison.OrdinalIgnoreCase))
        {
            Contact? contact = await db.Contacts.FindAsync(id);
            return contact is null ? null : (EntityKind.Contact, contact.Id, contact.Name);
        }

        return null;
    }
}

/// <summary>A team or contact that can take an ownership role, keyed as "team:5" or "contact:12".</summary>
public sealed record OwnershipOption(string Key, string Label);

/// <summary>The keys of an asset's three ownership roles; null where a role has no link.</summary>
public sealed class OwnershipSelections
{
    public string? Business { get; init; }
    public string? Support { get; init; }
    public string? Sme { get; init; }
}
