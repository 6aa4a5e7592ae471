/*
 * Checks the update page's upload and apply handlers. Package builds zip files in memory with an
 * update.json manifest listing each file's SHA-256, and UploadAsync posts them and follows the
 * handler's redirect to read the resulting page. The tests check that a valid package is unpacked
 * under updates/staged/<version>, that each kind of bad package is refused with its message and
 * stages nothing, and that applying an unknown version neither stops the host nor creates backups.
 */
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace DravoZa.Tests;

public class UpdateTests
{
    [Fact]
    public async Task APackageStagesAndIsListed()
    {
        using var app = new TestApp();
        var client = await app.SignInAsync();

        var page = await UploadAsync(client, "update.zip", Package("1.2.0", null, ("DravoZa.dll", "new build"), ("wwwroot/site.css", "body{}")));

        Assert.Contains("Version 1.2.0 is staged and ready to apply.", page);
        Assert.Contains("<td>1.2.0</td>", page);
        // Paths inside the zip are kept, so wwwroot/site.css lands in a wwwroot folder under the
        // staged version.
        Assert.Equal("body{}", File.ReadAllText(Path.Combine(app.ContentRoot, "updates", "staged", "1.2.0", "wwwroot", "site.css")));
    }

    [Fact]
    public async Task BadPackagesAreRefusedWithTheirMessage()
    {
        using var app = new TestApp();
        var client = await app.SignInAsync();

        // Tampering changes DravoZa.dll after its hash was computed, so the manifest hash no
        // longer matches.
        Assert.Contains("The file DravoZa.dll does not match its SHA-256 in update.json.",
            await UploadAsync(client, "update.zip", Package("1.2.0", "DravoZa.dll", ("DravoZa.dll", "new build"))));
        Assert.Contains("notes.txt is not a .zip update package.", await UploadAsync(client, "notes.txt", Encoding.UTF8.GetBytes("plain text")));
        Assert.Contains("The package has no update.json manifest.", await UploadAsync(client, "update.zip", Package(null, null, ("DravoZa.dll", "x"))));
        // A version containing a path segment is refused.
        Assert.Contains("is not a plain name", await UploadAsync(client, "update.zip", Package("../1.2.0", null, ("DravoZa.dll", "x"))));
        // Entry names are checked too: "../DravoZa.dll" would resolve above the staging folder.
        Assert.Contains("The file ../DravoZa.dll lies outside the package folder.", await UploadAsync(client, "update.zip", Package("1.2.0", null, ("../DravoZa.dll", "x"))));
        // After all five refusals no staged folder for 1.2.0 exists.
        Assert.False(Directory.Exists(Path.Combine(app.ContentRoot, "updates", "staged", "1.2.0")));
    }

    [Fact]
    public async Task ApplyOfAVersionNotStagedShowsTheErrorAndStopsNothing()
    {
        using var app = new TestApp();
        var client = await app.SignInAsync();

        var response = await client.PostFormAsync("/Security/Updates?handler=Apply", "/Security/Updates", ("version", "9.9"));

        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        Assert.Contains("Version 9.9 is not staged.", await client.GetStringAsync(response.Headers.Location));
        // The apply handler must not have asked the host to stop, and no backup folder was
        // created.
        Assert.False(app.Services.GetRequiredService<IHostApplicationLifetime>().ApplicationStopping.IsCancellationRequested);
        Assert.False(Directory.Exists(Path.Combine(app.ContentRoot, "updates", "backups")));
    }

    /// <summary>A zip of the files with update.json for the version (none when null); a tampered file changes after hashing.</summary>
    private static byte[] Package(string? version, string? tamper, params (string Name, string Text)[] files)
    {
        using var buffer = new MemoryStream();
        // The archive is disposed before buffer.ToArray because the zip's central directory is
        // written on dispose; without it the bytes would not form a complete zip.
        using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create))
        {
            foreach (var (name, text) in files)
                using (var writer = new StreamWriter(zip.CreateEntry(name).Open())) writer.Write(name == tamper ? text + " changed" : text);
            if (version is not null)
                using (var writer = new StreamWriter(zip.CreateEntry("update.json").Open()))
                    writer.Write(JsonSerializer.Serialize(new { version, files = files.ToDictionary(f => f.Name, f => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(f.Text)))) }));
        }
        return buffer.ToArray();
    }

    /// <summary>Posts the file as Package with the page's antiforgery token and returns the page the redirect leads to.</summary>
    private static async Task<string> UploadAsync(HttpClient client, string fileName, byte[] bytes)
    {
        var response = await client.PostFileAsync("/Security/Updates?handler=Upload", "/Security/Updates", ("Package", fileName, bytes));
        // For every upload here the handler answers with a redirect; the client does not follow
        // redirects, so the message page is fetched from Location.
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        return await client.GetStringAsync(response.Headers.Location);
    }
}
