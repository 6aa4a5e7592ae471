/*
 * Page models for the reports area. IndexModel lists the built-in reports the user may read, a
 * summary, and the saved custom reports visible to them; it also serves workbook downloads and
 * deletes custom reports. PrintModel builds one built-in report for display. Both turn a report
 * key into a read permission and require Reports.Read plus that permission before any data is
 * built. A download in any format other than xlsx is redirected to the print page, which repeats
 * the check.
 */
using ClosedXML.Excel;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using DravoZa.Data;
using DravoZa.Models;
using DravoZa.Services;
using System.Text.Json;

namespace DravoZa.Pages.Reports;

public sealed class SaveLayoutInput { public string Name { get; set; } public string LayoutJson { get; set; } public bool IsGlobal { get; set; } }
public sealed class ReportDefinitionInput
{
    public string Entity { get; set; } = "Assets";
    public List<string> Entities { get; set; } = [];
    public List<string> Fields { get; set; } = [];
    public string? GroupBy { get; set; }
}
public sealed record ReportLink(string FromType, int FromId, string ToType, int ToId);
public partial class IndexModel : PageModel
{
    private readonly CmdbReportService _reports;
    private readonly CustomReportService _customReports;
    private readonly CmdbDbContext _db;
    private readonly PermissionAccess _permissions;

    public IndexModel(CmdbReportService reports, CustomReportService customReports, CmdbDbContext db, PermissionAccess permissions)
    {
        _reports = reports;
        _customReports = customReports;
        _db = db;
        _permissions = permissions;
    }

    public PermissionAccess Permissions => _permissions;
    public IReadOnlyList<ReportDefinition> AvailableReports { get; private set; } = [];
    public ReportSummary Summary { get; private set; } = new(0, 0, 0, 0);
    public IReadOnlyList<SavedCustomReport> SavedReports { get; private set; } = [];
    public IReadOnlyList<string> AssetFields => CustomReportService.AssetFields;
    /// <summary>
    /// BindProperty without SupportsGet binds only on non-GET requests, so this stays empty in the
    /// GET handlers here.
    /// </summary>
    [BindProperty] public CustomReportInput Input { get; set; } = new();

    public async Task OnGetAsync() => await LoadAsync();

    public async Task<IActionResult> OnGetDownloadAsync(string report, string format)
    {
        // Later steps use the resolved definition's key rather than the raw query value.
        var definition = CmdbReportService.GetDefinition(report);
        // This redirect comes before the permission check; PrintModel.OnGetAsync enforces the same
        // rights itself.
        if (!string.Equals(format, "xlsx", StringComparison.OrdinalIgnoreCase))
            return RedirectToPage("/Reports/Print", new { report = definition.Key });

        // Any key other than software or certificates falls back to Assets.Read, so "assets" maps
        // to Assets.Read.
        var permission = definition.Key switch { "software" => "Software.Read", "certificates" => "Certificates.Read", _ => "Assets.Read" };
        if (!_permissions.Can("Reports.Read") || !_permissions.Can(permission)) return Forbid();

        var bytes = await _reports.BuildWorkbookAsync(definition.Key);
        return File(bytes, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", CmdbReportService.GetFileName(definition.Key, "xlsx"));
    }

    public async Task<IActionResult> OnPostDeleteCustomAsync(int id)
    {
        var report = await _db.SavedCustomReports.FindAsync(id);
        // The owner may delete, matched case-insensitively by user name, or anyone with
        // Reports.Share may delete a global report; in every other case, including an unknown id,
        // nothing is removed and the user is still redirected.
        if (report is not null && (string.Equals(report.OwnerUserName, User.Identity?.Name, StringComparison.OrdinalIgnoreCase) || (report.IsGlobal && _permissions.Can("Reports.Share"))))
        {
            _db.SavedCustomReports.Remove(report);
            await _db.SaveChangesAsync();
        }
        // With no page name, the redirect goes back to this page, so the lists reload through
        // OnGetAsync.
        return RedirectToPage();
    }

    public async Task<IActionResult> OnGetDownloadCustomAsync(int id)
    {
        // Custom reports list assets, so they need the same rights as the asset report download.
        if (!_permissions.Can("Reports.Read") || !_permissions.Can("Assets.Read")) return Forbid();
        var report = await _db.SavedCustomReports.FindAsync(id);
        // Another user's private report gives the same NotFound as a missing id.
        if (report is null || (!report.IsGlobal && !string.Equals(report.OwnerUserName, User.Identity?.Name, StringComparison.OrdinalIgnoreCase))) return NotFound();
        var bytes = await _customReports.BuildWorkbookAsync(report);
        // Only spaces are replaced, so a report named "Server Inventory" downloads as
        // "sycon-graph-server-inventory.xlsx".
        return File(bytes, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "sycon-graph-" + report.Name.ToLowerInvariant().Replace(' ', '-') + ".xlsx");
    }

    private async Task LoadAsync()
    {
        // Unknown keys map to false, so a report is listed only when the user holds its matching
        // read right.
        AvailableReports = CmdbReportService.Reports.Where(report => report.Key switch { "assets" => Permissions.Can("Assets.Read"), "software" => Permissions.Can("Software.Read"), "certificates" => Permissions.Can("Certificates.Read"), _ => false }).ToList();
        Summary = await _reports.GetSummaryAsync();
        // A missing identity name becomes an empty string, so the query below never compares
        // against null.
        var user = User.Identity?.Name ?? "";
        // Both sides are upper-cased so the comparison is case-insensitive like the owner checks
        // above, in a form EF Core can translate into SQL.
        SavedReports = await _db.SavedCustomReports.Where(report => report.IsGlobal || report.OwnerUserName.ToUpper() == user.ToUpper()).OrderBy(report => report.Name).ToListAsync();
    }
}

public sealed class CustomReportInput
{
    public string Name { get; set; }
    public List<string> Fields { get; set; } = [];
    public string? GroupBy { get; set; }
    public bool IsGlobal { get; set; }
}
public sealed class PrintModel : PageModel
{
    private readonly CmdbReportService _reports;
    private readonly PermissionAccess _permissions;

    public PrintModel(CmdbReportService reports, PermissionAccess permissions)
    {
        _reports = reports;
        _permissions = permissions;
    }

    /// <summary>
    /// Set by OnGetAsync before Page() is returned, so it is only valid after a successful handler
    /// run.
    /// </summary>
    public ReportData Report { get; private set; } = null!;

    public async Task<IActionResult> OnGetAsync(string report)
    {
        var definition = CmdbReportService.GetDefinition(report);
        var permission = definition.Key switch { "software" => "Software.Read", "certificates" => "Certificates.Read", _ => "Assets.Read" };
        if (!_permissions.Can("Reports.Read") || !_permissions.Can(permission)) return Forbid();
        Report = await _reports.BuildReportAsync(definition.Key);
        return Page();
    }
}
