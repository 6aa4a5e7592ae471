using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using DravoZa.Data;

namespace DravoZa.Tests;

/// <summary>
/// Hosts the program as it starts, on a fresh SQLite file in a content root of its own, with the
/// admin password set. Settings added before the first request reach the program's configuration.
/// </summary>
public sealed class TestApp : WebApplicationFactory<Program>
{
    public const string AdminPassword = "Admin-Password-1";
    public string ContentRoot { get; } = Directory.CreateTempSubdirectory("dravoza-").FullName;
    public Dictionary<string, string> Settings { get; } = [];

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseContentRoot(ContentRoot);
        builder.UseSetting("Authentication:AdminPassword", AdminPassword);
        builder.UseSetting("Application:LaunchBrowser", "false");
        foreach (var (key, value) in Settings) builder.UseSetting(key, value);
    }

    /// <summary>Runs work against the program's database in a scope of its own.</summary>
    public async Task<T> DbAsync<T>(Func<CmdbDbContext, Task<T>> work)
    {
        await using var scope = Services.CreateAsyncScope();
        return await work(scope.ServiceProvider.GetRequiredService<CmdbDbContext>());
    }

    /// <summary>A client that does not follow redirects, signed in through the sign-in page.</summary>
    public async Task<HttpClient> SignInAsync(string userName = "admin", string password = AdminPassword)
    {
        var client = CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        var response = await client.PostFormAsync("/Account/Login", ("UserName", userName), ("Password", password));
        Assert.Equal("/", response.Headers.Location?.OriginalString);
        return client;
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        try { Directory.Delete(ContentRoot, true); } catch (IOException) { }
    }
}

public static class FormPosting
{
    /// <summary>
    /// Opens the page that holds the form for its antiforgery token, then posts the fields to the
    /// url; the page is the url's path unless given.
    /// </summary>
    public static async Task<HttpResponseMessage> PostFormAsync(this HttpClient client, string url, params (string Name, string Value)[] fields) =>
        await client.PostFormAsync(url, url.Split('?')[0], fields);

    public static async Task<HttpResponseMessage> PostFormAsync(this HttpClient client, string url, string page, params (string Name, string Value)[] fields)
    {
        var content = new FormUrlEncodedContent(fields.Select(field => KeyValuePair.Create(field.Name, field.Value))
            .Append(KeyValuePair.Create("__RequestVerificationToken", await TokenAsync(client, page))));
        return await client.PostAsync(url, content);
    }

    /// <summary>Posts a file upload with the fields to the url, with the antiforgery token of the page.</summary>
    public static async Task<HttpResponseMessage> PostFileAsync(this HttpClient client, string url, string page,
        (string Name, string FileName, byte[] Data) file, params (string Name, string Value)[] fields)
    {
        var content = new MultipartFormDataContent { { new StringContent(await TokenAsync(client, page)), "__RequestVerificationToken" }, { new ByteArrayContent(file.Data), file.Name, file.FileName } };
        foreach (var (name, value) in fields) content.Add(new StringContent(value), name);
        return await client.PostAsync(url, content);
    }

    private static async Task<string> TokenAsync(HttpClient client, string page) =>
        Regex.Match(await client.GetStringAsync(page), "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
}
