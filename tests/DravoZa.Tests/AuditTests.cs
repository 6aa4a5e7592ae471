using System.Net;
using Microsoft.EntityFrameworkCore;
using DravoZa.Models;

namespace DravoZa.Tests;

public class AuditTests
{
    [Fact]
    public async Task EditingAContactShowsOnTheChangeLog()
    {
        using var app = new TestApp();
        // Saved straight through the context with no request, so the Create entry is attributed to
        // "system".
        var id = await app.DbAsync(async db =>
        {
            var contact = new Contact { Name = "Ada", Email = "ada@example.test" };
            db.Contacts.Add(contact);
            await db.SaveChangesAsync();
            return contact.Id;
        });
        var client = await app.SignInAsync();

        // Email is sent unchanged, so the description names only the changed Name.
        var response = await client.PostFormAsync($"/Contacts?handler=Update&id={id}", "/Contacts",
            ("Input.Name", "Ada Lovelace"), ("Input.Email", "ada@example.test"));
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);

        var log = await app.DbAsync(db => db.AuditLogs.SingleAsync(item => item.EntityName == "Contact" && item.Action == "Update"));
        Assert.Equal(("admin", id.ToString(), "Name: Ada -> Ada Lovelace"), (log.ChangedBy, log.EntityKey, log.Description));
        var created = await app.DbAsync(db => db.AuditLogs.SingleAsync(item => item.EntityName == "Contact" && item.Action == "Create"));
        Assert.Equal(("system", id.ToString()), (created.ChangedBy, created.EntityKey));
        Assert.Contains($"Id: {id}; ", created.Description);

        var page = await client.GetStringAsync("/Security/Audit");
        // The page HTML-encodes "->" as "-&gt;".
        Assert.Matches(@"<span>admin</span>\s*<strong>Update</strong>\s*<span>Contact</span>\s*<span>\d+</span>\s*<span>Name: Ada -&gt; Ada Lovelace</span>", page);
        // Newest first: the update stands above the create.
        Assert.True(page.IndexOf("<strong>Update</strong>") < page.IndexOf("<strong>Create</strong>"));
    }

    [Fact]
    public async Task PasswordHashNeverReachesADescription()
    {
        using var app = new TestApp();
        // Each save writes its own entries, giving Create, Update and Delete for "local".
        await app.DbAsync(async db =>
        {
            var user = new SystemUser { UserName = "local", PasswordHash = "hash-value-1" };
            db.SystemUsers.Add(user);
            await db.SaveChangesAsync();
            user.PasswordHash = "hash-value-2";
            user.IsEnabled = false;
            await db.SaveChangesAsync();
            db.SystemUsers.Remove(user);
            return db.SaveChanges();
        });

        var logs = await app.DbAsync(db => db.AuditLogs.Where(log => log.EntityName == "SystemUser").OrderBy(log => log.Id).ToListAsync());
        // The first Create is the built-in admin seeded at start-up; the other three belong to
        // "local".
        Assert.Equal(["Create", "Create", "Update", "Delete"], logs.Select(log => log.Action));
        Assert.Contains("UserName: admin", logs[0].Description);
        Assert.All(logs, log => Assert.Contains("PasswordHash: [redacted]", log.Description));
        Assert.All(logs, log => Assert.DoesNotContain("hash-value", log.Description));
        // The changed hash is named in the update, but neither of its values is shown.
        Assert.Equal("IsEnabled: True -> False; PasswordHash: [redacted]", logs[2].Description);
    }
}
