/*
 * Builds the list of entities a user can pick from on the relationship pages, and turns the
 * "Kind:Id" keys of those picks back into typed references. BuildAsync runs one query per entity
 * table and appends the results in a fixed kind order, with each kind sorted by its display text.
 * Key and EntityRef.Parse share the same format, so a key written out by one is read back by the
 * other.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using DravoZa.Data;
using DravoZa.Models;

namespace DravoZa.Pages.Relationships;

public sealed record EntityChoice(EntityKind Kind, int Id, string Name)
{
    /// <summary>
    /// Composite form-value key, for example Kind Asset with Id 12 gives "Asset:12", which
    /// EntityRef.Parse turns back into the same pair.
    /// </summary>
    public string Key => $"{Kind}:{Id}";

    /// <summary>
    /// Returns choices grouped by kind in the order of the calls below, not sorted by name across
    /// kinds, so picker lists and default node fill follow this order.
    /// </summary>
    public static async Task<IReadOnlyList<EntityChoice>> BuildAsync(CmdbDbContext db)
    {
        var choices = new List<EntityChoice>();
        choices.AddRange(await db.ManagedAssets.OrderBy(item => item.Name).Select(item => new EntityChoice(EntityKind.Asset, item.Id, item.Name)).ToListAsync());
        choices.AddRange(await db.ManagedApplications.OrderBy(item => item.Name).Select(item => new EntityChoice(EntityKind.Application, item.Id, item.Name)).ToListAsync());
        choices.AddRange(await db.BusinessServices.OrderBy(item => item.Name).Select(item => new EntityChoice(EntityKind.BusinessService, item.Id, item.Name)).ToListAsync());
        choices.AddRange(await db.SoftwareProducts.OrderBy(item => item.Name).Select(item => new EntityChoice(EntityKind.Software, item.Id, item.Name)).ToListAsync());
        // Certificates have no Name here, so their Subject serves as both the sort key and the
        // display text.
        choices.AddRange(await db.SslCertificates.OrderBy(item => item.Subject).Select(item => new EntityChoice(EntityKind.Certificate, item.Id, item.Subject)).ToListAsync());
        choices.AddRange(await db.Teams.OrderBy(item => item.Name).Select(item => new EntityChoice(EntityKind.Team, item.Id, item.Name)).ToListAsync());
        choices.AddRange(await db.Contacts.OrderBy(item => item.Name).Select(item => new EntityChoice(EntityKind.Contact, item.Id, item.Name)).ToListAsync());
        choices.AddRange(await db.ManagedLocations.OrderBy(item => item.Name).Select(item => new EntityChoice(EntityKind.Location, item.Id, item.Name)).ToListAsync());
        choices.AddRange(await db.DocumentationLinks.OrderBy(x => x.Title).Select(x => new EntityChoice(EntityKind.Documentation, x.Id, x.Title)).ToListAsync());
        // Ports have no name of their own and are shown as owning asset plus protocol and number,
        // for example "web01 · Tcp/443", ordered by asset name and then port number.
        choices.AddRange(await db.AssetPorts.Include(x => x.ManagedAsset).OrderBy(x => x.ManagedAsset.Name).ThenBy(x => x.PortNumber).Select(x => new EntityChoice(EntityKind.Port, x.Id, x.ManagedAsset.Name + " · " + x.Transport + "/" + x.PortNumber)).ToListAsync());
        // Services are labelled with their host asset's name in front, but sorted by service name
        // alone.
        choices.AddRange(await db.NetworkServices.Include(x => x.AssetPort).ThenInclude(x => x.ManagedAsset).OrderBy(x => x.Name).Select(x => new EntityChoice(EntityKind.Service, x.Id, x.AssetPort.ManagedAsset.Name + " · " + x.Name)).ToListAsync());
        return choices;
    }
}

public readonly record struct EntityRef(EntityKind Kind, int Id)
{
    public static EntityRef? Parse(string key)
    {
        // Splitting into at most two parts makes only the first colon a separator. A key without a
        // colon, including the empty string, yields one part and so null.
        var parts = key.Split(':', 2);
        // Returns null instead of throwing when the kind name or the id is not valid, so callers
        // treat bad input as "no reference".
        return parts.Length == 2 && Enum.TryParse<EntityKind>(parts[0], out var kind) && int.TryParse(parts[1], out var id)
            ? new(kind, id)
            : null;
    }
}

public sealed record RelationshipRow(int Id, EntityKind SourceKind, int SourceId, string Source, string Kind, EntityKind TargetKind, int TargetId, string Target, string Label, string SourceUrl, string TargetUrl);
