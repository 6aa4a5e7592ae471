using ClosedXML.Excel;
using Microsoft.EntityFrameworkCore;
using DravoZa.Data;

namespace DravoZa.Services;

/// <summary>A standard report: the key the pages use, its title and what it lists.</summary>
public sealed record ReportDefinition(string Key, string Title, string Description);

/// <summary>The inventory counts the reports page shows.</summary>
public sealed record ReportSummary(int Assets, int SoftwareReleases, int Certificates, int ExpiringCertificates);

/// <summary>A report as text: its title, column names and rows.</summary>
public sealed record ReportData(string Title, IReadOnlyList<string> Columns, IReadOnlyList<string[]> Rows);

/// <summary>
/// The standard reports over the live inventory, as rows to print and as a styled .xlsx.
/// </summary>
public sealed class CmdbReportService(CmdbDbContext db)
{
    public static IReadOnlyList<ReportDefinition> Reports { get; } =
    [
        new("assets", "Asset inventory", "Every asset with its type, environment, owners, location and address."),
        new("software", "Software versions", "Every software release with its product, vendor and support dates."),
        new("certificates", "Certificate expiration", "Every certificate with its issuer and expiry date, soonest first."),
    ];

    /// <summary>The report with the key, or the asset report for an unknown key.</summary>
    public static ReportDefinition GetDefinition(string? key) =>
        Reports.FirstOrDefault(report => string.Equals(report.Key, key, StringComparison.OrdinalIgnoreCase)) ?? Reports[0];

    public static string GetFileName(string key, string extension) => $"{key}-report-{DateTime.UtcNow:yyyy-MM-dd}.{extension}";

    /// <summary>Counts assets, software releases, certificates and certificates expiring within 30 days.</summary>
    public async Task<ReportSummary> GetSummaryAsync()
    {
        var today = DateOnly.FromDateTime(DateTime.UtcNow);
        return new(await db.ManagedAssets.CountAsync(), await db.SoftwareReleases.CountAsync(), await db.SslCertificates.CountAsync(),
            await db.SslCertificates.CountAsync(certificate => certificate.ExpiresOn >= today && certificate.ExpiresOn <= today.AddDays(30)));
    }

    /// <summary>The report's rows from the live inventory.</summary>
    public async Task<ReportData> BuildReportAsync(string key)
    {
        var definition = GetDefinition(key);
        var today = DateOnly.FromDateTime(DateTime.UtcNow);
        return definition.Key switch
        {
            "software" => new(definition.Title, ["Product", "Vendor", "Category", "Version", "Release Date", "End of Support"],
                (await db.SoftwareReleases.AsNoTracking().Include(release => release.SoftwareProduct)
                    .OrderBy(release => release.SoftwareProduct.Name).ThenBy(release => release.Version).ToListAsync())
                .Select(release => new[] { release.SoftwareProduct.Name, release.SoftwareProduct.Vendor ?? "", release.SoftwareProduct.Category ?? "",
                    release.Version, $"{release.ReleaseDate:yyyy-MM-dd}", $"{release.EndOfSupportDate:yyyy-MM-dd}" }).ToList()),
            "certificates" => new(definition.Title, ["Subject", "Issuer", "Owner", "Issued", "Expires", "Days Left"],
                (await db.SslCertificates.AsNoTracking().OrderBy(certificate => certificate.ExpiresOn).ToListAsync())
                .Select(certificate => new[] { certificate.Subject, certificate.Issuer ?? "", certificate.Owner ?? "", $"{certificate.IssuedOn:yyyy-MM-dd}",
                    $"{certificate.ExpiresOn:yyyy-MM-dd}", (certificate.ExpiresOn.DayNumber - today.DayNumber).ToString() }).ToList()),
            _ => new(definition.Title, CustomReportService.AssetFields,
                (await db.ManagedAssets.AsNoTracking().OrderBy(asset => asset.Name).ToListAsync())
                .Select(asset => CustomReportService.AssetFields.Select(field => CustomReportService.FieldValue(asset, field)).ToArray()).ToList()),
        };
    }

    /// <summary>The report as an .xlsx, styled like a custom report's sheet.</summary>
    public async Task<byte[]> BuildWorkbookAsync(string key)
    {
        var report = await BuildReportAsync(key);
        using var wb = new XLWorkbook();
        var ws = CustomReportService.AddSheet(wb, report.Title, GetDefinition(key).Description, report.Columns);
        ws.Cell(CustomReportService.HeaderRow + 1, 1).InsertData(report.Rows);
        return CustomReportService.Save(ws);
    }
}
