using System.Net;
using Microsoft.EntityFrameworkCore;
using DravoZa.Models;

namespace DravoZa.Tests;

public class InventoryPageTests
{
    [Fact]
    public async Task ContactsAreAddedEditedJoinedToTeamsAndDeleted()
    {
        using var app = new TestApp();
        var client = await app.SignInAsync();
        var teamId = await app.DbAsync(async db => { var team = new Team { Name = "Ops" }; db.Teams.Add(team); await db.SaveChangesAsync(); return team.Id; });
        // The surrounding spaces are trimmed, so the contact is found as "Ann".
        await client.PostFormAsync("/Contacts?handler=Add", "/Contacts", ("Input.Name", " Ann "), ("Input.Email", "ann@example.org"));
        // TeamId is a plain column. It does not make a relationship row, so none remains once
        // Ann's links go.
        await client.PostFormAsync("/Contacts?handler=Add", "/Contacts", ("Input.Name", "Bob"), ("Input.TeamId", teamId.ToString()));
        var (ann, bob) = await app.DbAsync(async db => (await db.Contacts.SingleAsync(c => c.Name == "Ann"), await db.Contacts.SingleAsync(c => c.Name == "Bob")));
        Assert.Equal(teamId, bob.TeamId);

        await client.PostFormAsync($"/Contacts?handler=Update&id={ann.Id}", "/Contacts", ("Input.Name", "Ann Lee"), ("Input.Phone", "123"));
        // The same team id sent twice still yields one HasMember link, from the team as source to
        // the contact as target.
        var added = await client.PostFormAsync("/Contacts?handler=AddTeams", "/Contacts", ("MembershipContactId", ann.Id.ToString()),
            ("MembershipTeamIds", teamId.ToString()), ("MembershipTeamIds", teamId.ToString()));
        Assert.Equal(HttpStatusCode.Redirect, added.StatusCode);
        Assert.Contains("Ann Lee", await client.GetStringAsync("/Contacts"));
        Assert.Equal(1, await app.DbAsync(db => db.ConfigurationRelationships.CountAsync(link =>
            link.Kind == RelationshipKind.HasMember && link.SourceId == teamId && link.TargetId == ann.Id)));

        // Deleting a contact also deletes the relationship rows that point at it.
        await client.PostFormAsync("/Contacts?handler=Manage", "/Contacts", ("SelectedIds", ann.Id.ToString()), ("ManageAction", "delete"));
        Assert.Equal(["Bob"], await app.DbAsync(db => db.Contacts.Select(c => c.Name).ToListAsync()));
        Assert.Equal(0, await app.DbAsync(db => db.ConfigurationRelationships.CountAsync()));
    }

    [Fact]
    public async Task TeamsAreAddedEditedGivenMembersAndDeleted()
    {
        using var app = new TestApp();
        var client = await app.SignInAsync();
        var contactId = await app.DbAsync(async db => { var contact = new Contact { Name = "Cy" }; db.Contacts.Add(contact); await db.SaveChangesAsync(); return contact.Id; });
        // A whitespace-only Function is stored as null.
        await client.PostFormAsync("/Teams?handler=Add", "/Teams", ("Input.Name", "Network"), ("Input.Function", " "));
        await client.PostFormAsync("/Teams?handler=Add", "/Teams", ("Input.Name", "Storage"));
        // Ordered by name, teams[0] is Network and teams[1] is Storage.
        var teams = await app.DbAsync(db => db.Teams.OrderBy(t => t.Name).ToListAsync());
        Assert.Null(teams[0].Function);

        await client.PostFormAsync($"/Teams?handler=Update&id={teams[1].Id}", "/Teams", ("Input.Name", "Storage Ops"), ("Input.Email", "st@example.org"));
        var added = await client.PostFormAsync("/Teams?handler=AddMembers", "/Teams", ("TeamId", teams[0].Id.ToString()), ("ContactIds", contactId.ToString()));
        Assert.Equal(HttpStatusCode.Redirect, added.StatusCode);
        Assert.Contains("Storage Ops", await client.GetStringAsync("/Teams"));
        // TeamId is set directly in the database, so the delete below has to clear it.
        await app.DbAsync(async db => { (await db.Contacts.FindAsync(contactId))!.TeamId = teams[0].Id; return await db.SaveChangesAsync(); });

        // Deleting a team clears TeamId on its contacts and removes its member links.
        await client.PostFormAsync("/Teams?handler=Manage", "/Teams", ("SelectedIds", teams[0].Id.ToString()), ("ManageAction", "delete"));
        Assert.Equal(["Storage Ops"], await app.DbAsync(db => db.Teams.Select(t => t.Name).ToListAsync()));
        var contact = await app.DbAsync(db => db.Contacts.SingleAsync());
        Assert.Null(contact.TeamId);
        Assert.Equal(0, await app.DbAsync(db => db.ConfigurationRelationships.CountAsync()));
    }

    [Fact]
    public async Task PrintShowsTheChosenSections()
    {
        using var app = new TestApp();
        var client = await app.SignInAsync();
        var assetId = await app.DbAsync(async db =>
        {
            var asset = new ManagedAsset { Name = "db01", Location = "Rack room" };
            asset.IpAddresses.Add(new AssetIpAddress { Address = "10.0.0.5" });
            asset.Teams.Add(new AssetTeam { Team = new Team { Name = "DBA" } });
            db.ManagedAssets.Add(asset);
            await db.SaveChangesAsync();
            return asset.Id;
        });
        // Without a tabs value all nine sections are printed.
        var all = await client.GetStringAsync($"/Assets/Print?id={assetId}");
        foreach (var heading in new[] { "Summary", "Hardware", "Network", "Services", "Applications", "Software", "Certificates", "Teams", "Contacts" })
            Assert.Contains($"<h2>{heading}</h2>", all);
        Assert.Contains("Rack room", all);

        // Tab names are comma-separated, matched regardless of case, and may have a space after
        // the comma. Unchosen sections such as Summary are left out.
        var chosen = await client.GetStringAsync($"/Assets/Print?id={assetId}&tabs=Network,%20teams");
        Assert.Contains("10.0.0.5", chosen);
        Assert.Contains("DBA", chosen);
        Assert.DoesNotContain("<h2>Summary</h2>", chosen);
        // An unknown asset id gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/Assets/Print?id=999")).StatusCode);
    }
}
