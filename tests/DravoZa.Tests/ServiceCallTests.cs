/*
 * Exercises service and DTO code directly rather than through pages: asset ownership links,
 * database credential sets and connection-string resolution, legacy credential migration, and the
 * mapping and parsing helpers. The ownership and credential tests still start a TestApp and sign
 * in, so the program's start-up has run and its database and IWebHostEnvironment are available;
 * they then call the services themselves against the app's database context or a configuration
 * they build. After each successful write the credential tests call Reload, because the service
 * writes appsettings.Database.json and the built configuration only sees the file's new contents
 * after a reload.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using DravoZa.Api;
using DravoZa.Models;
using DravoZa.Services;

namespace DravoZa.Tests;

public class ServiceCallTests
{
    [Fact]
    public async Task OwnershipIsAppliedReadBackAndClearedOnlyWhereLinked()
    {
        using var app = new TestApp();
        await app.SignInAsync();
        await app.DbAsync(async db =>
        {
            var team = new Team { Name = "Ops" };
            var contact = new Contact { Name = "Ann" };
            var asset = new ManagedAsset { Name = "web01", SubjectMatterExpert = "free text" };
            db.AddRange(team, contact, asset);
            await db.SaveChangesAsync();

            // Options list contacts and teams labelled "Kind · Name", and the expected order puts
            // the contact before the team.
            Assert.Equal(["Contact · Ann", "Team · Ops"], (await AssetOwnershipService.OptionsAsync(db)).Select(option => option.Label));
            // The business owner is passed with an upper-case TEAM prefix and the SME as null, so
            // the test shows that the prefix is accepted in either case and that a null selection
            // leaves the free-text SubjectMatterExpert untouched.
            await AssetOwnershipService.ApplyAsync(db, asset, $"TEAM:{team.Id}", $"contact:{contact.Id}", null);
            await db.SaveChangesAsync();
            var selections = await AssetOwnershipService.SelectionsAsync(db, asset);
            // Selections read back from the stored links come out with lower-case prefixes, and
            // the SME stays null because no link exists for it.
            Assert.Equal(($"team:{team.Id}", $"contact:{contact.Id}", (string?)null), (selections.Business, selections.Support, selections.Sme));
            // ApplyAsync also copies the linked names into the text fields Owner and SupportOwner,
            // so code reading those columns sees "Ops" and "Ann".
            Assert.Equal(("Ops", "Ann", "free text"), (asset.Owner, asset.SupportOwner, asset.SubjectMatterExpert));

            // An id that is not a number clears the business owner: Owner becomes null and only
            // the support link remains, so the relationship count drops to one.
            await AssetOwnershipService.ApplyAsync(db, asset, "team:x", $"contact:{contact.Id}", null);
            await db.SaveChangesAsync();
            Assert.Null(asset.Owner);
            Assert.Equal(1, await db.ConfigurationRelationships.CountAsync());
            // DbAsync needs a result type, so the lambda returns 0, which is ignored.
            return 0;
        });
    }

    [Fact]
    public async Task CredentialSetsAreCheckedProtectedAndResolvedIntoTheConnectionString()
    {
        using var app = new TestApp();
        await app.SignInAsync();
        var root = app.ContentRoot;
        // The in-memory string uses integrated security; the JSON file is added after it so keys
        // the service writes there take precedence on Reload.
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Database:SqlServer:ConnectionString"] = "Server=db;Database=cmdb;Integrated Security=true"
        }).AddJsonFile(Path.Combine(root, "appsettings.Database.json"), optional: true).Build();
        var service = new DatabaseConfigurationService(configuration, app.Services.GetRequiredService<IWebHostEnvironment>());

        // A set without a password is refused with ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(() => service.SaveCredentialAsync(new DatabaseCredentialInput { Name = "Prod", UserName = "sa" }));
        // Integrated security has no user or password in the connection string, so there is
        // nothing to migrate and the call returns false.
        Assert.False(await service.MigrateLegacyCredentialsAsync());
        await service.SaveCredentialAsync(new DatabaseCredentialInput { Name = "Prod", UserName = "sa", Password = "Secret-1" });
        configuration.Reload();
        // " prod " differs from "Prod" only by surrounding spaces and case, and is still refused
        // as a duplicate name.
        await Assert.ThrowsAsync<ArgumentException>(() => service.SaveCredentialAsync(new DatabaseCredentialInput { Name = " prod ", UserName = "x", Password = "y" }));

        var saved = service.GetSettings().CredentialSets.Single();
        // The saved set does not hold the plain password; ProtectedSecret keeps it in protected
        // form.
        Assert.NotEqual("Secret-1", saved.ProtectedSecret);
        // The credential id selects the saved set, and the old User ID and Password in the
        // connection string must be replaced by the set's.
        configuration["Database:SqlServer:CredentialId"] = saved.Id;
        configuration["Database:SqlServer:ConnectionString"] = "Server=db;Database=cmdb;User ID=old;Password=old";
        var resolved = DatabaseConfigurationService.ResolveConnectionString(configuration, root, "SqlServer");
        // Trace: old/old become sa/Secret-1, while Server and Database come back with lower-case
        // keys, so this comparison depends on that exact formatting.
        Assert.Equal("server=db;database=cmdb;User ID=sa;Password=Secret-1", resolved);
        // A relative Data Source is resolved against the content root and other keywords such as
        // Mode are ignored: "data/x.sqlite" becomes root/data/x.sqlite.
        Assert.Equal(Path.Combine(root, "data", "x.sqlite"), service.ResolveSqlitePath("Mode=ReadWrite; Data Source=data/x.sqlite"));
    }

    [Fact]
    public async Task LegacyCredentialsMoveIntoASelectedSetOnce()
    {
        using var app = new TestApp();
        await app.SignInAsync();
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Database:SqlServer:ConnectionString"] = "Server=db;Database=cmdb;UID=legacy;Pwd=Legacy-1"
        }).AddJsonFile(Path.Combine(app.ContentRoot, "appsettings.Database.json"), optional: true).Build();
        var service = new DatabaseConfigurationService(configuration, app.Services.GetRequiredService<IWebHostEnvironment>());
        // A set saved and deleted before the migration leaves the stored login as it was.
        await service.SaveCredentialAsync(new DatabaseCredentialInput { Name = "Reporting", UserName = "report", Password = "Report-1" });
        configuration.Reload();
        await service.DeleteCredentialAsync(service.GetSettings().CredentialSets.Single().Id);
        configuration.Reload();
        Assert.Equal("Server=db;Database=cmdb;UID=legacy;Pwd=Legacy-1", DatabaseConfigurationService.ResolveConnectionString(configuration, app.ContentRoot, "SqlServer"));

        // The UID and Pwd pair in the connection string counts as a legacy login, so migration
        // runs and returns true.
        Assert.True(await service.MigrateLegacyCredentialsAsync());
        configuration.Reload();
        var settings = service.GetSettings();
        Assert.Equal("legacy", settings.CredentialSets.Single().UserName);
        // Migration both creates the set from the legacy user name and selects it as the SQL
        // Server credential.
        Assert.Equal(settings.CredentialSets[0].Id, settings.SqlServerCredentialId);
        // The legacy password no longer appears in plain text in the written settings file.
        Assert.DoesNotContain("Legacy-1", await File.ReadAllTextAsync(Path.Combine(app.ContentRoot, "appsettings.Database.json")));
        // A second call finds nothing left to migrate and returns false, so the move happens once.
        Assert.False(await service.MigrateLegacyCredentialsAsync());
    }

    [Fact]
    public void DtosRefsAndImportCountsMapAsWritten()
    {
        var asset = new ManagedAsset { Name = "old" };
        // Trace: " web01 " becomes Name "web01", " Ops " becomes Owner "Ops", and the
        // whitespace-only "  " becomes a null Location.
        new AssetWriteDto(" web01 ", SystemKind.Website, EnvironmentKind.Test, " Ops ", "  ", null, "10.0.0.1", AssetHostingKind.HyperV,
            null, null, null, null, null, null, null, null, null, "Web", null, null, "Ann").ApplyTo(asset);
        var dto = AssetDto.From(asset);
        Assert.Equal(("web01", "Ops", null, "10.0.0.1", "Web", "Ann"), (dto.Name, dto.Owner, dto.Location, dto.IpAddress, dto.TypeName, dto.SubjectMatterExpert));
        // ContactDto.From copies TeamId 3 and leaves unset fields null; Id is 0 because the
        // contact was never saved.
        Assert.Equal(new ContactDto(0, "Ann", null, null, null, 3, null), ContactDto.From(new Contact { Name = "Ann", TeamId = 3 }));

        // The Assets page's EntityRef reads the kind by name in "Kind:id" form.
        Assert.Equal(new DravoZa.Pages.Assets.EntityRef(EntityKind.Team, 4), DravoZa.Pages.Assets.EntityRef.Parse("Team:4"));
        // The Relationships page's EntityRef takes the kind as a number, and 5 parses to
        // EntityKind.Contact.
        Assert.Equal(new DravoZa.Pages.Relationships.EntityRef(EntityKind.Contact, 2), DravoZa.Pages.Relationships.EntityRef.Parse("5:2"));
        // More than two parts, or a missing id as on the next line, parse to null instead of
        // throwing.
        Assert.Null(ApiEntityRef.Parse("Asset:1:2"));
        Assert.Null(DravoZa.Pages.Assets.EntityRef.Parse("Asset"));

        var result = new ImportResult(new ImportTarget("assets", "Assets", "", ""),
            [new(1, "a", ImportAction.Create, ""), new(2, "b", ImportAction.Error, ""), new(3, "c", ImportAction.Create, "")]);
        // ImportResult counts rows by action: two Create rows and one Error row give (2, 0, 0, 1).
        Assert.Equal((2, 0, 0, 1), (result.Creates, result.Updates, result.Duplicates, result.Errors));
    }
}
