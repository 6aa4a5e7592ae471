/*
 * Rewrites stored audit descriptions so the values of known secret fields read "[redacted]". A
 * broad database filter first picks candidate rows, the regex then does the exact in-memory
 * replacement, and one save writes the result.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System.Text.RegularExpressions;

namespace DravoZa.Data;

/// <summary>Removes historical exposure of secrets from the audit trail.</summary>
public static class AuditRedaction
{
    /// <summary>The field names whose values the audit trail never shows.</summary>
    internal static readonly string[] SecretFields = ["PasswordHash", "ProtectedSecret", "HostKeyPins", "Password",
        "ConnectionString", "ClientSecret", "AccessToken", "RefreshToken"];

    /// <summary>
    /// Matches a SecretFields name in any case, a colon, then a single-quoted value or text up to
    /// the next semicolon, so "password: 'x'; Host: y" becomes "password: [redacted]; Host: y".
    /// </summary>
    private static readonly Regex SensitiveValue = new(
        @"(?i)\b(" + string.Join("|", SecretFields) + @")\s*:\s*(?:'[^']*'|[^;]*)",
        RegexOptions.Compiled);

    /// <summary>Scrubs password, secret, token, host-key-pin and connection-string material from older audit rows.</summary>
    public static async Task ScrubHistoricalSecretsAsync(IServiceProvider services)
    {
        await using var scope = services.CreateAsyncScope();
        var db = scope.ServiceProvider.GetRequiredService<CmdbDbContext>();
        // These patterns cover every SecretFields name; for example, "%Token%" also catches
        // AccessToken and RefreshToken.
        var logs = await db.AuditLogs
            .Where(log => EF.Functions.Like(log.Description, "%Password%") ||
                          EF.Functions.Like(log.Description, "%Secret%") ||
                          EF.Functions.Like(log.Description, "%Token%") ||
                          EF.Functions.Like(log.Description, "%HostKeyPins%") ||
                          EF.Functions.Like(log.Description, "%ConnectionString%"))
            .ToListAsync();
        foreach (var log in logs)
            log.Description = SensitiveValue.Replace(log.Description, "$1: [redacted]");
        // Skips the database round trip when no row was a candidate.
        if (logs.Count > 0)
            await db.SaveChangesAsync();
    }
}
