/*
 * Tests the users page at /Security/Users: adding local users, disabling and deleting them, and
 * loading and importing users from the Entra directory. Directory tests start a Python process
 * that serves directory data on a free local port and point a TestApp at it through the
 * Authentication settings, which must be set before the app's first request. Database state is
 * checked through TestApp.DbAsync after the posts.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Microsoft.EntityFrameworkCore;
using DravoZa.Models;

namespace DravoZa.Tests;

public class UsersTests
{
    private const string Page = "/Security/Users";

    [Fact]
    public async Task AddsLocalUserWhoCanSignIn_RefusingShortPasswordsAndCaseOnlyDuplicates()
    {
        using var app = new TestApp();
        var client = await app.SignInAsync();
        var added = await client.PostFormAsync($"{Page}?handler=AddLocal", ("NewUser.UserName", "alice"), ("NewUser.Password", "Alice-Password-1"));
        Assert.Equal(HttpStatusCode.Redirect, added.StatusCode);
        // Signing in as alice on a fresh client proves the new password works, since SignInAsync
        // asserts the redirect to "/".
        await app.SignInAsync("alice", "Alice-Password-1");

        // "Short-pass1" is 11 characters, one under the minimum.
        var weak = await client.PostFormAsync($"{Page}?handler=AddLocal", ("NewUser.UserName", "bob"), ("NewUser.Password", "Short-pass1"));
        Assert.Contains("at least 12 characters", await weak.Content.ReadAsStringAsync());
        // "ALICE" differs from alice only in case and is refused as a duplicate.
        var duplicate = await client.PostFormAsync($"{Page}?handler=AddLocal", ("NewUser.UserName", "ALICE"), ("NewUser.Password", "Other-Password-1"));
        Assert.Contains("already exists", await duplicate.Content.ReadAsStringAsync());
        // Neither refused user was stored, and the two users carry the sources BuiltIn and Local.
        Assert.Equal(["admin:BuiltIn", "alice:Local"], await app.DbAsync(db => db.SystemUsers.OrderBy(user => user.UserName).Select(user => user.UserName + ":" + user.Source).ToListAsync()));
    }

    [Fact]
    public async Task TogglesAndDeletesUsers_ButNeverTheBuiltInAdmin()
    {
        using var app = new TestApp();
        var client = await app.SignInAsync();
        var (adminId, userId) = await app.DbAsync(async db =>
        {
            var user = new SystemUser { UserName = "carol" };
            db.SystemUsers.Add(user);
            await db.SaveChangesAsync();
            return ((await db.SystemUsers.SingleAsync(item => item.UserName == "admin")).Id, user.Id);
        });

        // After one toggle carol reads back as disabled.
        await client.PostFormAsync($"{Page}?handler=Toggle&id={userId}", Page);
        Assert.False(await app.DbAsync(db => db.SystemUsers.Where(user => user.Id == userId).Select(user => user.IsEnabled).SingleAsync()));
        await client.PostFormAsync($"{Page}?handler=Delete&id={userId}", Page);
        Assert.False(await app.DbAsync(db => db.SystemUsers.AnyAsync(user => user.Id == userId)));

        // The built-in admin is refused both actions with a message on the page, and stays
        // enabled.
        Assert.Contains("cannot be disabled", await (await client.PostFormAsync($"{Page}?handler=Toggle&id={adminId}", Page)).Content.ReadAsStringAsync());
        Assert.Contains("cannot be deleted", await (await client.PostFormAsync($"{Page}?handler=Delete&id={adminId}", Page)).Content.ReadAsStringAsync());
        Assert.True(await app.DbAsync(db => db.SystemUsers.Where(user => user.Id == adminId).Select(user => user.IsEnabled).SingleAsync()));
    }

    [Fact]
    public async Task LoadsEveryPageOfDirectoryUsers_AndImportsTheTickedOnesWithoutPasswords()
    {
        using var standIn = StandIn.Start();
        using var app = standIn.App("secret");
        var client = await app.SignInAsync();
        await app.DbAsync(async db =>
        {
            // A local user with the same name as a directory user already exists, with a password
            // hash.
            db.SystemUsers.Add(new SystemUser { UserName = "ben.stone@contoso.example", PasswordHash = "local-hash" });
            return await db.SaveChangesAsync();
        });

        var loaded = await (await client.PostFormAsync($"{Page}?handler=LoadEntra", Page)).Content.ReadAsStringAsync();
        // The count covers every page the directory returns.
        Assert.Contains("5 Entra users loaded.", loaded);
        Assert.Contains("eva.berg@contoso.example", loaded);

        // Three names are ticked: one already stored locally, one new, and one not among the
        // loaded users.
        var imported = await client.PostFormAsync($"{Page}?handler=ImportEntra", Page, ("SelectedEntraUsers", "ben.stone@contoso.example"),
            ("SelectedEntraUsers", "cara.diaz@contoso.example"), ("SelectedEntraUsers", "nobody@contoso.example"));
        // Only cara counts as imported, and the name that was never loaded is ignored.
        Assert.Contains("1 Entra users imported.", await imported.Content.ReadAsStringAsync());
        var users = await app.DbAsync(db => db.SystemUsers.Where(user => user.UserName != "admin").OrderBy(user => user.UserName).ToListAsync());
        Assert.Equal(["ben.stone@contoso.example", "cara.diaz@contoso.example"], users.Select(user => user.UserName));
        // The existing ben row also ends up with Source Entra and no password hash, so its local
        // password no longer applies.
        Assert.All(users, user => { Assert.Equal("Entra", user.Source); Assert.Null(user.PasswordHash); });
        // The newly imported user starts disabled.
        Assert.False(users[1].IsEnabled);
    }

    [Fact]
    public async Task DirectoryErrorsShowOnThePage()
    {
        // The first app has no directory settings and is disposed before the second one starts.
        using (var app = new TestApp())
        {
            var client = await app.SignInAsync();
            Assert.Contains("Entra ID is not configured", await (await client.PostFormAsync($"{Page}?handler=LoadEntra", Page)).Content.ReadAsStringAsync());
        }
        using var standIn = StandIn.Start();
        using var wrongSecret = standIn.App("wrong");
        // The process was started expecting the secret "secret", so an app configured with "wrong"
        // is turned away and the page shows the 401 status.
        var page = await (await (await wrongSecret.SignInAsync()).PostFormAsync($"{Page}?handler=LoadEntra", Page)).Content.ReadAsStringAsync();
        Assert.Contains("could not be read", page);
        Assert.Contains("401", page);
    }

    /// <summary>The stand-in directory (stubs/entra_directory.py) on a free port, killed on dispose.</summary>
    private sealed class StandIn(Process process, string url) : IDisposable
    {
        public static StandIn Start()
        {
            // Binding to port 0 lets the system pick a free port, which is released again so the
            // Python process can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // Walks up from the test output folder until a folder containing stubs is found.
            var root = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(root.FullName, "stubs"))) root = root.Parent!;
            var stubs = Path.Combine(root.FullName, "stubs");
            var process = Process.Start(new ProcessStartInfo("python3", [Path.Combine(stubs, "entra_directory.py"), $"{port}", "client", "secret", Path.Combine(stubs, "entra_users.json")])
                { RedirectStandardOutput = true })!;
            // Reading one line of standard output waits until the process has written its first
            // line before the URL is handed out.
            process.StandardOutput.ReadLine();
            return new(process, $"http://127.0.0.1:{port}");
        }

        /// <summary>
        /// Points the directory settings at the local process; Authority and GraphUrl share one
        /// base URL, and ClientId "client" matches the id the process was started with.
        /// </summary>
        public TestApp App(string secret)
        {
            var app = new TestApp();
            foreach (var (key, value) in new[] { ("TenantId", "tenant"), ("ClientId", "client"), ("ClientSecret", secret), ("Authority", url), ("GraphUrl", url) })
                app.Settings[$"Authentication:{key}"] = value;
            return app;
        }

        /// <summary>
        /// Kill stops the process when the test that started it ends.
        /// </summary>
        public void Dispose() { process.Kill(); process.Dispose(); }
    }
}
