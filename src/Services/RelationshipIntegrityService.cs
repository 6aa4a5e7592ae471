/*
 * Deletes configuration relationships whose source or target entity no longer exists. It loads the
 * ids of every entity kind into per-kind sets, checks both endpoints of each relationship against
 * the set for its kind, and removes all failing links in one save.
 */
using Microsoft.EntityFrameworkCore;
using DravoZa.Data;
using DravoZa.Models;

namespace DravoZa.Services;

public static class RelationshipIntegrityService
{
    public static async Task RemoveStaleAsync(IServiceProvider services)
    {
        // The method creates its own scope, so the context it resolves is disposed when the method
        // returns.
        await using var scope = services.CreateAsyncScope();
        var db = scope.ServiceProvider.GetRequiredService<CmdbDbContext>();
        // Every EntityKind that a relationship can carry needs an entry here. A kind missing from
        // this map makes the indexer in the filter below throw KeyNotFoundException.
        var valid = new Dictionary<EntityKind, HashSet<int>>
        {
            [EntityKind.Asset] = (await db.ManagedAssets.Select(item => item.Id).ToListAsync()).ToHashSet(),
            [EntityKind.Application] = (await db.ManagedApplications.Select(item => item.Id).ToListAsync()).ToHashSet(),
            [EntityKind.BusinessService] = (await db.BusinessServices.Select(item => item.Id).ToListAsync()).ToHashSet(),
            [EntityKind.Software] = (await db.SoftwareProducts.Select(item => item.Id).ToListAsync()).ToHashSet(),
            [EntityKind.Certificate] = (await db.SslCertificates.Select(item => item.Id).ToListAsync()).ToHashSet(),
            [EntityKind.Team] = (await db.Teams.Select(item => item.Id).ToListAsync()).ToHashSet(),
            [EntityKind.Contact] = (await db.Contacts.Select(item => item.Id).ToListAsync()).ToHashSet(),
            [EntityKind.Location] = (await db.ManagedLocations.Select(item => item.Id).ToListAsync()).ToHashSet(),
            [EntityKind.Documentation] = (await db.DocumentationLinks.Select(item => item.Id).ToListAsync()).ToHashSet(),
            [EntityKind.Port] = (await db.AssetPorts.Select(item => item.Id).ToListAsync()).ToHashSet(),
            [EntityKind.Service] = (await db.NetworkServices.Select(item => item.Id).ToListAsync()).ToHashSet()
        };

        // All relationships are loaded and filtered in memory because the test uses the
        // dictionary. For example, a link from Asset 7 to Team 3 is stale if asset 7 has been
        // deleted, even though team 3 still exists.
        var stale = (await db.ConfigurationRelationships.ToListAsync())
            .Where(link => !valid[link.SourceKind].Contains(link.SourceId)
                || !valid[link.TargetKind].Contains(link.TargetId))
            .ToList();
        // If nothing is stale, no removal is queued and no save is made.
        if (stale.Count > 0)
        {
            db.ConfigurationRelationships.RemoveRange(stale);
            await db.SaveChangesAsync();
        }
    }
}
