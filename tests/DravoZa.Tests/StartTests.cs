/*
 * Starts the whole program through TestApp and checks sign-in and start-up behaviour over HTTP:
 * anonymous redirects, the screens an admin reaches, each reason sign-in is refused,
 * permission-based denial of the API docs, and the data repairs the program makes when it starts.
 * Clients are created with AllowAutoRedirect off so the tests can read redirect targets from the
 * Location header.
 */
using System.Net;
using Microsoft.EntityFrameworkCore;
using DravoZa.Models;
using DravoZa.Services;

namespace DravoZa.Tests;

public class StartTests
{
    [Fact]
    public async Task AdminSignsInAndSeesTheScreens()
    {
        using var app = new TestApp();
        var anonymous = app.CreateClient(new() { AllowAutoRedirect = false });
        // Without a session, a protected page answers with a redirect whose target starts with the
        // login path.
        Assert.StartsWith("/Account/Login", (await anonymous.GetAsync("/Contacts")).Headers.Location?.PathAndQuery);

        var client = await app.SignInAsync();
        Assert.Contains("Sign out", await client.GetStringAsync("/"));
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/Contacts")).StatusCode);
        Assert.Contains("Collection templates", await client.GetStringAsync("/Discovery/Templates"));
    }

    [Fact]
    public async Task SignInRefusesUnknownDisabledPasswordlessAndWrongPassword()
    {
        using var app = new TestApp();
        var hash = new PasswordService().Hash("Right-Password-1");
        await app.DbAsync(db =>
        {
            db.SystemUsers.AddRange(
                new SystemUser { UserName = "off", PasswordHash = hash, IsEnabled = false },
                new SystemUser { UserName = "directory", Source = "Entra" });
            return db.SaveChangesAsync();
        });
        var client = app.CreateClient(new() { AllowAutoRedirect = false });
        // Each case pairs a user with the message the re-shown login page must contain: an unknown
        // name and a wrong password share "not correct", a disabled user gets "disabled", and a
        // directory user with no password hash gets "not correct" even with an empty password.
        foreach (var (user, password, message) in new[]
                 {
                     ("nobody", "Right-Password-1", "not correct"), ("off", "Right-Password-1", "disabled"),
                     ("directory", "", "not correct"), ("admin", "Wrong-Password-1", "not correct")
                 })
        {
            var response = await client.PostFormAsync("/Account/Login", ("UserName", user), ("Password", password));
            // A refused sign-in answers 200 with the form again, not a redirect.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains(message, await response.Content.ReadAsStringAsync());
        }
    }

    [Fact]
    public async Task UserWithoutApiDocsIsRefusedTheApiDocs()
    {
        using var app = new TestApp();
        var hash = new PasswordService().Hash("Reader-Password-1");
        await app.DbAsync(db =>
        {
            // The role is assigned by user name before the user row exists; its only permission is
            // Contacts.Read, which does not cover the API docs.
            db.SystemUserRoles.Add(new SystemUserRole { UserName = "reader", SystemRole = new SystemRole { Name = "Readers", Permissions = "Contacts.Read" } });
            db.SystemUsers.Add(new SystemUser { UserName = "reader", PasswordHash = hash });
            return db.SaveChangesAsync();
        });
        // The admin can fetch the swagger document, so the refusal below comes from the reader's
        // permissions, not from the endpoint.
        Assert.Equal(HttpStatusCode.OK, (await (await app.SignInAsync()).GetAsync("/swagger/v1/swagger.json")).StatusCode);
        var reader = await app.SignInAsync("reader", "Reader-Password-1");
        // The reader is redirected to /Denied for the API docs yet still reaches Contacts with its
        // one permission.
        Assert.StartsWith("/Denied", (await reader.GetAsync("/swagger/v1/swagger.json")).Headers.Location?.PathAndQuery);
        Assert.Equal(HttpStatusCode.OK, (await reader.GetAsync("/Contacts")).StatusCode);
    }

    [Fact]
    public async Task StartUpUpkeepMendsTheStoredData()
    {
        using var app = new TestApp();
        // Settings only reach the program if added before its first request, which here is the
        // sign-in further down.
        app.Settings["Database:SqlServer:ConnectionString"] = "Server=db;Database=cmdb;User ID=sa;Password=Legacy-Secret-1";
        // The context is built by hand against cmdb.sqlite in the content root and the schema
        // created with EnsureCreatedAsync, so these rows exist before the program starts.
        var options = new DbContextOptionsBuilder<DravoZa.Data.CmdbDbContext>()
            .UseSqlite($"Data Source={Path.Combine(app.ContentRoot, "cmdb.sqlite")}").Options;
        await using (var db = new DravoZa.Data.CmdbDbContext(options))
        {
            await db.Database.EnsureCreatedAsync();
            var team = new Team { Name = "Ops" };
            var asset = new ManagedAsset { Name = "web01", Owner = "Ops" };
            db.AddRange(team, asset);
            await db.SaveChangesAsync();
            // The first link points from asset to team as Subordinate; the second points at
            // contact 99, which does not exist.
            db.ConfigurationRelationships.AddRange(
                new ConfigurationRelationship { SourceKind = EntityKind.Asset, SourceId = asset.Id, TargetKind = EntityKind.Team, TargetId = team.Id, Kind = RelationshipKind.Subordinate },
                new ConfigurationRelationship { SourceKind = EntityKind.Asset, SourceId = asset.Id, TargetKind = EntityKind.Contact, TargetId = 99, Kind = RelationshipKind.DependsOn });
            // Audit descriptions hold "Key: value" pairs separated by "; ", with a password and
            // host key pins in plain text.
            db.AuditLogs.AddRange(new AuditLog { ChangedBy = "old", EntityName = "SystemUser", Action = "Create", Description = "UserName: bob; Password: hunter2; Email: b@x" },
                new AuditLog { ChangedBy = "pins", EntityName = "DiscoveryCredential", Action = "Create", Description = "Name: core; HostKeyPins: SHA256:abc; Port: 22" });
            await db.SaveChangesAsync();
        }

        // Signing in makes the first request, which starts the host and runs its start-up upkeep
        // on this database.
        await app.SignInAsync();

        var links = await app.DbAsync(db => db.ConfigurationRelationships.OrderBy(link => link.Id).ToListAsync());
        // Two links remain, ordered by Id: the Subordinate link is now Contains with source and
        // target swapped to team then asset, and the second is a BusinessOwnedBy link to a team,
        // the only team being Ops, the asset's Owner; no link to contact 99 remains.
        Assert.Collection(links,
            link => Assert.Equal((RelationshipKind.Contains, EntityKind.Team, EntityKind.Asset), (link.Kind, link.SourceKind, link.TargetKind)),
            link => Assert.Equal((RelationshipKind.BusinessOwnedBy, EntityKind.Team), (link.Kind, link.TargetKind)));
        var audit = await app.DbAsync(db => db.AuditLogs.SingleAsync(log => log.ChangedBy == "old"));
        // Only the value of the sensitive field becomes [redacted]; the other pairs and their
        // order stay.
        Assert.Equal("UserName: bob; Password: [redacted]; Email: b@x", audit.Description);
        Assert.Equal("Name: core; HostKeyPins: [redacted]; Port: 22", (await app.DbAsync(db => db.AuditLogs.SingleAsync(log => log.ChangedBy == "pins"))).Description);
        var databaseSettings = await File.ReadAllTextAsync(Path.Combine(app.ContentRoot, "appsettings.Database.json"));
        // The legacy login from the connection string is moved into a credential set named
        // "Migrated SqlServer credential", and its password no longer appears in the file.
        Assert.Contains("Migrated SqlServer credential", databaseSettings);
        Assert.DoesNotContain("Legacy-Secret-1", databaseSettings);
    }
}
