using Microsoft.EntityFrameworkCore;
using DravoZa.Data;
using DravoZa.Models;

namespace DravoZa.Pages.Relationships;

/// <summary>
/// Names, detail lines and links of every entity a relationship can point at, read once per request.
/// </summary>
public sealed class EntityLookup
{
    private readonly Dictionary<EntityRef, string> names;
    private readonly Dictionary<EntityRef, string?> details;

    private EntityLookup(Dictionary<EntityRef, string> names, Dictionary<EntityRef, string?> details) => (this.names, this.details) = (names, details);

    /// <summary>
    /// Names come from the choices of EntityChoice.BuildAsync, so the graph labels match the seed
    /// list; detail lines join a few fields of each kind with " · ", leaving out blank ones.
    /// </summary>
    public static async Task<EntityLookup> BuildAsync(CmdbDbContext db, IReadOnlyList<EntityChoice> choices)
    {
        var names = choices.ToDictionary(item => new EntityRef(item.Kind, item.Id), item => item.Name);
        var details = new List<Detail>();
        details.AddRange(await db.ManagedAssets.Select(x => new Detail(EntityKind.Asset, x.Id, Line(x.Kind.ToString(), x.Environment.ToString(), x.IpAddress))).ToListAsync());
        details.AddRange(await db.ManagedApplications.Select(x => new Detail(EntityKind.Application, x.Id, Line(x.Portfolio, x.Tier, x.LifecycleStatus))).ToListAsync());
        details.AddRange(await db.BusinessServices.Select(x => new Detail(EntityKind.BusinessService, x.Id, Line(x.Criticality, x.LifecycleStatus))).ToListAsync());
        details.AddRange(await db.SoftwareProducts.Select(x => new Detail(EntityKind.Software, x.Id, Line(x.Vendor, x.Category))).ToListAsync());
        details.AddRange(await db.SslCertificates.Select(x => new Detail(EntityKind.Certificate, x.Id, Line(x.Issuer, "expires " + x.ExpiresOn.ToString("yyyy-MM-dd")))).ToListAsync());
        details.AddRange(await db.Teams.Select(x => new Detail(EntityKind.Team, x.Id, Line(x.Function, x.Email))).ToListAsync());
        details.AddRange(await db.Contacts.Select(x => new Detail(EntityKind.Contact, x.Id, Line(x.Title, x.Email))).ToListAsync());
        details.AddRange(await db.ManagedLocations.Select(x => new Detail(EntityKind.Location, x.Id, Line(x.LocationType, x.Region))).ToListAsync());
        details.AddRange(await db.DocumentationLinks.Select(x => new Detail(EntityKind.Documentation, x.Id, x.Url)).ToListAsync());
        details.AddRange(await db.AssetPorts.Select(x => new Detail(EntityKind.Port, x.Id, x.State)).ToListAsync());
        details.AddRange(await db.NetworkServices.Select(x => new Detail(EntityKind.Service, x.Id, Line(x.Product, x.Version))).ToListAsync());
        return new(names, details.ToDictionary(item => new EntityRef(item.Kind, item.Id), item => item.Text));
    }

    /// <summary>An id that no longer exists is named by kind and id, e.g. "Asset #7".</summary>
    public string NameFor(EntityKind kind, int id) => names.GetValueOrDefault(new(kind, id)) ?? $"{kind} #{id}";

    public string? DetailFor(EntityKind kind, int id) => details.GetValueOrDefault(new(kind, id));

    /// <summary>
    /// The screen that shows the entity: an asset's print view, or the team and contact lists;
    /// null for other kinds and for ids that no longer exist.
    /// </summary>
    public string? UrlFor(EntityKind kind, int id) => !names.ContainsKey(new(kind, id)) ? null : kind switch
    {
        EntityKind.Asset => $"/Assets/Print?id={id}",
        EntityKind.Team => "/Teams",
        EntityKind.Contact => "/Contacts",
        _ => null
    };

    private static string? Line(params string?[] parts) =>
        string.Join(" · ", parts.Where(part => !string.IsNullOrWhiteSpace(part))) is { Length: > 0 } line ? line : null;

    private sealed record Detail(EntityKind Kind, int Id, string? Text);
}
