/*
 * Reads the database settings from configuration and lets a setup UI save the provider, connection
 * strings and named SQL Server credential sets to a separate JSON file under the content root.
 * Each save method reloads the current settings through GetSettings, changes them and hands the
 * whole object to WriteAsync, which replaces the Database and ConnectionStrings sections and keeps
 * other top-level keys. Passwords are encrypted with Data Protection keys kept in a folder under
 * the content root. The instance methods and the static ResolveConnectionString reach those keys
 * through the same CreateProtector, so secrets written by one can be read by the other.
 */
using System.Data.Common;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.EntityFrameworkCore;
using DravoZa.Data;

namespace DravoZa.Services;

public sealed class DatabaseConfigurationService(IConfiguration configuration, IWebHostEnvironment environment)
{
    private const string DatabaseConfigFile = "appsettings.Database.json";
    // A separate settings file lets the setup UI change the database target
    // without modifying the committed appsettings.json file.

    public DatabaseSettings GetSettings() => new()
    {
        Provider = configuration["Database:Provider"] ?? "SQLite",
        SqliteConnectionString = configuration.GetConnectionString("Cmdb") ?? "Data Source=cmdb.sqlite",
        SqlServerConnectionString = StripCredentials(configuration["Database:SqlServer:ConnectionString"] ?? ""),
        SqlServerCredentialId = configuration["Database:SqlServer:CredentialId"] ?? "",
        CredentialSets = configuration.GetSection("Database:CredentialSets").Get<List<DatabaseCredentialSettings>>() ?? []
    };

    /// <summary>
    /// An empty CredentialSets list from the caller keeps the stored sets, so a form that doesn't
    /// post them can't wipe them; removing sets goes through DeleteCredentialAsync.
    /// </summary>
    public async Task SaveAsync(DatabaseSettings settings)
    {
        var existing = GetSettings();
        settings.CredentialSets = settings.CredentialSets.Count == 0 ? existing.CredentialSets : settings.CredentialSets;
        await WriteAsync(settings);
    }

    public async Task<DatabaseSettings> SaveCredentialAsync(DatabaseCredentialInput input)
    {
        var current = GetSettings();
        if (string.IsNullOrWhiteSpace(input.Name) || string.IsNullOrWhiteSpace(input.UserName))
        {
            throw new ArgumentException("Credential set name and user name are required.");
        }

        // A blank password is allowed only when an Id is given, so that editing a set can keep its
        // stored secret.
        if (string.IsNullOrWhiteSpace(input.Password) && string.IsNullOrWhiteSpace(input.Id))
        {
            throw new ArgumentException("A password is required for a new credential set.");
        }

        // If the Id is null or matches no stored set, a new set is created with a fresh
        // 32-character hex GUID.
        var credential = current.CredentialSets.FirstOrDefault(item => item.Id == input.Id);
        if (credential is null)
        {
            credential = new DatabaseCredentialSettings { Id = Guid.NewGuid().ToString("N") };
            current.CredentialSets.Add(credential);
        }

        // Names are compared after trimming and without regard to case, and the set being edited
        // is excluded; "Prod " is rejected if "prod" exists. Throwing here skips WriteAsync, so
        // the set just added to the list is never saved.
        if (current.CredentialSets.Any(item => item != credential &&
            item.Name.Equals(input.Name.Trim(), StringComparison.OrdinalIgnoreCase)))
        {
            throw new ArgumentException("A database credential set with that name already exists.");
        }

        credential.Name = input.Name.Trim();
        credential.Provider = NormalizeProvider(input.Provider);
        credential.UserName = input.UserName.Trim();
        // A blank password leaves ProtectedSecret as it was.
        if (!string.IsNullOrWhiteSpace(input.Password))
        {
            // Data Protection keeps the settings file from becoming a plaintext
            // credential store.
            credential.ProtectedSecret = Protector().Protect(input.Password);
        }
        credential.UpdatedAtUtc = DateTime.UtcNow;

        await WriteAsync(current);
        return GetSettings();
    }

    /// <summary>
    /// An unknown id returns without writing the file.
    /// </summary>
    public async Task DeleteCredentialAsync(string id)
    {
        var current = GetSettings();
        var credential = current.CredentialSets.FirstOrDefault(item => item.Id == id);
        if (credential is null)
        {
            return;
        }

        current.CredentialSets.Remove(credential);
        // Clearing the selection makes ResolveConnectionString fall back to the stored connection
        // string.
        if (current.SqlServerCredentialId == id)
        {
            current.SqlServerCredentialId = "";
        }
        await WriteAsync(current);
    }

    /// <summary>
    /// Returns true only if a set was created and the file was rewritten. A target is skipped if a
    /// set is already selected or it has no connection string.
    /// </summary>
    public async Task<bool> MigrateLegacyCredentialsAsync()
    {
        var current = GetSettings();
        var changed = false;
        foreach (var (provider, connectionString, selectedId) in new[]
        {
            ("SqlServer", configuration["Database:SqlServer:ConnectionString"], current.SqlServerCredentialId)
        })
        {
            if (!string.IsNullOrWhiteSpace(selectedId) || string.IsNullOrWhiteSpace(connectionString))
            {
                continue;
            }

            try
            {
                // DbConnectionStringBuilder throws ArgumentException on a malformed string; the
                // catch below leaves that target unchanged.
                var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
                // The first key present wins; "Server=s;User ID=app;Password=p" gives app and p.
                var userName = FirstValue(builder, "User ID", "User", "UID");
                var password = FirstValue(builder, "Password", "Pwd");
                if (string.IsNullOrWhiteSpace(userName) || string.IsNullOrWhiteSpace(password))
                {
                    continue;
                }

                var credential = new DatabaseCredentialSettings
                {
                    Id = Guid.NewGuid().ToString("N"),
                    Name = "Migrated " + provider + " credential",
                    Provider = provider,
                    UserName = userName,
                    ProtectedSecret = Protector().Protect(password),
                    UpdatedAtUtc = DateTime.UtcNow
                };

                current.CredentialSets.Add(credential);
                // With a set selected, WriteAsync stores the connection string without its user
                // and password, so the plaintext password leaves the file.
                current.SqlServerCredentialId = credential.Id;
                changed = true;
            }
            catch (ArgumentException)
            {
                // A malformed connection string cannot be safely migrated.
            }
        }

        if (changed)
        {
            await WriteAsync(current);
        }

        return changed;
    }

    /// <summary>
    /// When a set is selected, any login is removed from the stored string and User ID and Password
    /// are added from the decrypted secret. Unprotect throws if the key folder no longer holds the
    /// key that encrypted it.
    /// </summary>
    public static string ResolveConnectionString(IConfiguration configuration, string contentRootPath, string provider)
    {
        // Keep old appsettings credentials working until an administrator migrates
        // them: without a selected credential set the stored connection string is used as is.
        const string targetKey = "SqlServer";
        var connectionString = configuration["Database:" + targetKey + ":ConnectionString"] ?? "";
        var selectedId = configuration["Database:" + targetKey + ":CredentialId"];
        var selected = (configuration.GetSection("Database:CredentialSets").Get<List<DatabaseCredentialSettings>>() ?? [])
            .FirstOrDefault(item => item.Id == selectedId);
        return selected is null ? connectionString :
            new DbConnectionStringBuilder
            {
                ConnectionString = StripCredentials(connectionString),
                ["User ID"] = selected.UserName,
                ["Password"] = CreateProtector(contentRootPath).Unprotect(selected.ProtectedSecret)
            }.ConnectionString;
    }

    public string GenerateSchemaScript(string provider)
    {
        // Generate from the same EF model the app uses so the displayed script
        // covers every current mapping.
        var builder = new DbContextOptionsBuilder<CmdbDbContext>();
        // Any provider other than SqlServer, compared without regard to case, gets SQLite DDL.
        if (provider.Equals("SqlServer", StringComparison.OrdinalIgnoreCase))
        {
            builder.UseSqlServer("Server=(localdb)\\MSSQLLocalDB;Database=CmdbSchemaExport;Trusted_Connection=True");
        }
        else
        {
            builder.UseSqlite("Data Source=:memory:");
        }

        using var database = new CmdbDbContext(builder.Options, null);
        return database.Database.GenerateCreateScript();
    }

    /// <summary>
    /// With "Data Source=cmdb.sqlite;Cache=Shared" and content root /app, this returns
    /// /app/cmdb.sqlite. It returns "" when no Data Source part exists, and an absolute path is
    /// kept as is.
    /// </summary>
    public string ResolveSqlitePath(string connectionString)
    {
        var source = connectionString.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .FirstOrDefault(value => value.StartsWith("Data Source=", StringComparison.OrdinalIgnoreCase));
        if (source is null)
        {
            return "";
        }

        var path = source["Data Source=".Length..].Trim();
        return Path.IsPathFullyQualified(path)
            ? path
            : Path.GetFullPath(Path.Combine(environment.ContentRootPath, path));
    }

    private async Task WriteAsync(DatabaseSettings settings)
    {
        var configPath = Path.Combine(environment.ContentRootPath, DatabaseConfigFile);
        // A root that isn't a JSON object is replaced by an empty object. Invalid JSON makes Parse
        // throw, and nothing is written.
        var document = File.Exists(configPath)
            ? JsonNode.Parse(await File.ReadAllTextAsync(configPath)) as JsonObject ?? []
            : [];

        // Merge into the existing configuration object instead of rewriting
        // other settings that may be present in the file.
        // Until a credential set is selected, the stored string that GetSettings showed without its
        // user and password is written back with them, so its login keeps working.
        var storedConnectionString = configuration["Database:SqlServer:ConnectionString"] ?? "";
        var connectionString = StripCredentials(settings.SqlServerConnectionString ?? "");
        document["Database"] = new JsonObject
        {
            ["Provider"] = NormalizeProvider(settings.Provider),
            ["SqlServer"] = new JsonObject
            {
                ["ConnectionString"] = string.IsNullOrWhiteSpace(settings.SqlServerCredentialId) && connectionString == StripCredentials(storedConnectionString) ? storedConnectionString : connectionString,
                ["CredentialId"] = settings.SqlServerCredentialId ?? ""
            },
            ["CredentialSets"] = JsonSerializer.SerializeToNode(settings.CredentialSets)
        };
        // A blank SQLite string is replaced by the default file name.
        document["ConnectionStrings"] = new JsonObject
        {
            ["Cmdb"] = string.IsNullOrWhiteSpace(settings.SqliteConnectionString) ? "Data Source=cmdb.sqlite" : settings.SqliteConnectionString
        };

        // The whole file is rewritten as indented JSON.
        await File.WriteAllTextAsync(configPath, document.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
    }

    private IDataProtector Protector() => CreateProtector(environment.ContentRootPath);

    /// <summary>
    /// The folder, application name and purpose string must stay the same for Unprotect to read
    /// what Protect wrote; changing any of them makes the stored secrets unreadable.
    /// </summary>
    private static IDataProtector CreateProtector(string contentRootPath) => DataProtectionProvider.Create(
            new DirectoryInfo(Path.Combine(contentRootPath, ".sycon-secrets")),
            options => options.SetApplicationName("DravoZa.DatabaseCredentials"))
        .CreateProtector("DravoZa.DatabaseCredentials.v1");

    private static string NormalizeProvider(string? provider)
    {
        // Null or any value other than SqlServer maps to SQLite, so the file only ever holds these
        // two spellings.
        return provider?.Equals("SqlServer", StringComparison.OrdinalIgnoreCase) == true
            ? "SqlServer"
            : "SQLite";
    }

    private static string StripCredentials(string connectionString)
    {
        if (string.IsNullOrWhiteSpace(connectionString))
        {
            return "";
        }

        try
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            // Keys match without regard to case. They are copied with ToArray before removal
            // because removing while enumerating the builder's keys would throw.
            foreach (var key in builder.Keys.Cast<string>().Where(key =>
                key.Equals("Password", StringComparison.OrdinalIgnoreCase) ||
                key.Equals("Pwd", StringComparison.OrdinalIgnoreCase) ||
                key.Equals("User ID", StringComparison.OrdinalIgnoreCase) ||
                key.Equals("UID", StringComparison.OrdinalIgnoreCase) ||
                key.Equals("User", StringComparison.OrdinalIgnoreCase)).ToArray())
            {
                builder.Remove(key);
            }

            return builder.ConnectionString;
        }
        catch (ArgumentException)
        {
            // A string the builder can't parse is returned unchanged.
            return connectionString;
        }
    }

    /// <summary>
    /// The order of keys sets the priority. Returns null if none of the keys is present.
    /// </summary>
    private static string? FirstValue(DbConnectionStringBuilder builder, params string[] keys)
    {
        var key = keys.FirstOrDefault(builder.ContainsKey);
        return key is null ? null : Convert.ToString(builder[key]);
    }
}

// The operator chooses the active database target and its credential set
// from the setup UI.
public sealed class DatabaseSettings
{
    public string Provider { get; set; } = "SQLite";
    public string SqliteConnectionString { get; set; } = "Data Source=cmdb.sqlite";
    /// <summary>
    /// As returned by GetSettings, this string has no user or password.
    /// </summary>
    public string? SqlServerConnectionString { get; set; }
    /// <summary>
    /// Empty means no set is selected, and the stored connection string is then used as is.
    /// </summary>
    public string? SqlServerCredentialId { get; set; }
    public List<DatabaseCredentialSettings> CredentialSets { get; set; } = [];
}

/// <summary>
/// One named login. Its Id is the value that SqlServerCredentialId selects.
/// </summary>
public sealed class DatabaseCredentialSettings
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string Provider { get; set; } = "SqlServer";
    public string UserName { get; set; } = "";
    // Encrypted with ASP.NET Core Data Protection.
    public string ProtectedSecret { get; set; } = "";
    /// <summary>
    /// Set again to the current UTC time on each save through SaveCredentialAsync.
    /// </summary>
    public DateTime UpdatedAtUtc { get; set; } = DateTime.UtcNow;
}

public sealed class DatabaseCredentialInput
{
    /// <summary>
    /// A null or blank Id creates a new set.
    /// </summary>
    public string? Id { get; set; }
    public string Name { get; set; } = "";
    public string Provider { get; set; } = "SqlServer";
    public string UserName { get; set; } = "";
    /// <summary>
    /// Blank keeps the existing secret of the set being edited.
    /// </summary>
    public string Password { get; set; } = "";
}
