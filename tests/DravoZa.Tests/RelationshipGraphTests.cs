using DravoZa.Models;

namespace DravoZa.Tests;

public class RelationshipGraphTests
{
    [Fact]
    public async Task SeedDepthAndFiltersShapeTheGraph()
    {
        using var app = new TestApp();
        var client = await app.SignInAsync();
        var web = await app.DbAsync(async db =>
        {
            // web01 depends on db01 and host01 hosts db01, so host01 is two steps from web01.
            var (web, database, host) = (new ManagedAsset { Name = "web01" }, new ManagedAsset { Name = "db01" }, new ManagedAsset { Name = "host01" });
            var team = new Team { Name = "Ops" };
            var contact = new Contact { Name = "Ana Lopez" };
            db.AddRange(web, database, host, team, contact);
            await db.SaveChangesAsync();
            // Asset 999 does not exist, and the team-to-contact link has no path to web01.
            db.ConfigurationRelationships.AddRange(
                Link(EntityKind.Asset, web.Id, RelationshipKind.DependsOn, EntityKind.Asset, database.Id),
                Link(EntityKind.Asset, host.Id, RelationshipKind.Hosts, EntityKind.Asset, database.Id),
                Link(EntityKind.Asset, web.Id, RelationshipKind.DependsOn, EntityKind.Asset, 999),
                Link(EntityKind.Team, team.Id, RelationshipKind.HasMember, EntityKind.Contact, contact.Id));
            await db.SaveChangesAsync();
            return web.Id;
        });

        // Depth 1 shows the direct neighbours only; a vanished asset still gets a name and no link.
        var depth1 = await GraphAsync(client, $"?Seed=Asset:{web}&Depth=1");
        Assert.Contains($"<a href=\"/Assets/Print?id={web}\">web01</a>", depth1);
        Assert.Contains("db01", depth1);
        Assert.Contains("<td>Asset #999</td>", depth1);
        Assert.DoesNotContain("host01", depth1);
        Assert.DoesNotContain("Ops", depth1);

        var depth2 = await GraphAsync(client, $"?Seed=Asset:{web}&Depth=2");
        Assert.Contains("host01", depth2);
        Assert.Contains("<td>Hosts</td>", depth2);
        // The Ops team is not reachable from web01 at any depth.
        Assert.DoesNotContain("Ops", depth2);

        // With only DependsOn allowed, the Hosts link is skipped, so host01 stays out even at
        // depth 2.
        var dependsOn = await GraphAsync(client, $"?Seed=Asset:{web}&Depth=2&RelationshipFilterActive=true&Kinds=DependsOn");
        Assert.Contains("<td>Depends on</td>", dependsOn);
        Assert.DoesNotContain("<td>Hosts</td>", dependsOn);
        Assert.DoesNotContain("host01", dependsOn);

        // Without a seed, a node-kind filter keeps only links whose both ends pass it.
        var people = await GraphAsync(client, "?NodeFilterActive=true&NodeKinds=Team&NodeKinds=Contact");
        // Team and contact nodes link to their list pages, while asset nodes link to the print
        // page.
        Assert.Contains("<a href=\"/Teams\">Ops</a>", people);
        Assert.Contains("<a href=\"/Contacts\">Ana Lopez</a>", people);
        Assert.Contains("<td>Has member</td>", people);
        Assert.DoesNotContain("web01", people);
    }

    /// <summary>The page from its nodes table on, leaving out the seed list of the filter form.</summary>
    private static async Task<string> GraphAsync(HttpClient client, string query) =>
        (await client.GetStringAsync("/Relationships" + query)).Split("<h2>Nodes")[1];

    private static ConfigurationRelationship Link(EntityKind sourceKind, int sourceId, RelationshipKind kind, EntityKind targetKind, int targetId) =>
        new() { SourceKind = sourceKind, SourceId = sourceId, Kind = kind, TargetKind = targetKind, TargetId = targetId };
}
