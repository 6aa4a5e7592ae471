/*
 * Backs a report-builder page. Each GET or failed save reloads, per data type the user may read,
 * that type's rows as string dictionaries into ReportData, plus ReportLinks rows that join two
 * loaded types by ID. A saved report can be opened by id when it is global or owned by the current
 * user. Saving takes a client-built JSON layout, checks its name, size, shape and per-type read
 * permission, and stores it. A successful save redirects back, passing its message through
 * TempData.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding.Validation;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using DravoZa.Data;
using DravoZa.Models;
using DravoZa.Services;

namespace DravoZa.Pages.Reports;

public sealed class BuilderModel : PageModel
{
    private CmdbDbContext _db;
    private PermissionAccess _permissions;
    /// <summary>
    /// Upper bound, in characters, on the posted layout JSON; a longer layout is rejected before it
    /// is parsed.
    /// </summary>
    private const int MaxLayoutLength = 32_000;

    public BuilderModel(CmdbDbContext db, PermissionAccess permissions)
    {
        _db = db;
        _permissions = permissions;
        // Case-insensitive keys, so a lookup such as "assets" finds the "Assets" rows.
        ReportData = new(StringComparer.OrdinalIgnoreCase);
        ReportLinks = [];
        Input = new();
    }

    public PermissionAccess Permissions => _permissions;
    public Dictionary<string, List<Dictionary<string, string>>> ReportData { get; }
    /// <summary>
    /// Each link pairs a row ID of one data type with a row ID of another, for example an asset ID
    /// with an application ID.
    /// </summary>
    public List<ReportLink> ReportLinks { get; }
    public string? InitialLayoutJson { get; private set; }
    public SavedCustomReport? OpenReport { get; private set; }
    public string? Notice { get; private set; }

    [BindProperty] public SaveLayoutInput Input { get; set; }

    public async Task OnGetAsync(int? id) => await LoadAsync(id);

    /// <summary>
    /// Checks run in order: create permission, name, layout JSON, then read permission on every
    /// selected type. Each failure reloads the page with a notice instead of redirecting, so the
    /// posted input stays bound.
    /// </summary>
    public async Task<IActionResult> OnPostSaveLayoutAsync()
    {
        if (!_permissions.Can("Reports.Create"))
            return Forbid();

        // The name is trimmed first, so "  Ops  " is stored as "Ops". A null, blank or
        // 161-character name fails the pattern.
        if (Input.Name?.Trim() is not { Length: > 0 and <= 160 } name)
        {
            Notice = "Give the report a name before saving it.";
            // With no id, a reload does not reopen a saved report. Because Notice is already set,
            // the TempData message is not read.
            await LoadAsync();
            return Page();
        }

        if (string.IsNullOrWhiteSpace(Input.LayoutJson)
            || Input.LayoutJson.Length > MaxLayoutLength
            || !TryReadDefinition(Input.LayoutJson, out var definition))
        {
            Notice = "The report definition could not be saved. Review the report and try again.";
            await LoadAsync();
            return Page();
        }

        // A definition with an empty Entities list falls back to its single Entity. For example
        // ["Assets","Software"] is stored as "Assets + Software", while Entity "Assets" alone is
        // stored as "Assets".
        var sources = definition.Entities.Count > 0 ? definition.Entities : [definition.Entity];
        if (sources.Any(e => !CanReadEntity(e)))
        {
            Notice = "You do not have permission to save a report for one or more selected data types.";
            await LoadAsync();
            return Page();
        }

        // A global request from a user without share permission is saved as personal, and the
        // notice then says "personal".
        var isGlobal = Input.IsGlobal && _permissions.Can("Reports.Share");
        _db.SavedCustomReports.Add(new SavedCustomReport
        {
            Name = name,
            OwnerUserName = User.Identity?.Name ?? "",
            IsGlobal = isGlobal,
            Entity = string.Join(" + ", sources),
            Fields = string.Join(',', definition.Fields),
            GroupBy = definition.GroupBy,
            LayoutJson = Input.LayoutJson,
            CreatedAtUtc = DateTime.UtcNow
        });
        await _db.SaveChangesAsync();
        // TempData carries the message across the redirect, where LoadAsync picks it up.
        TempData["ReportLabNotice"] = $"Saved {(isGlobal ? "global" : "personal")} report ‘{name}’.";
        return RedirectToPage("/Reports/Builder");
    }

    /// <summary>
    /// Fills the page state. Each data type is loaded only under its own read permission, and links
    /// are added only when both of their types were loaded.
    /// </summary>
    private async Task LoadAsync(int? id = null)
    {
        // ??= keeps a notice already set by a failed save over any message left in TempData.
        Notice ??= TempData["ReportLabNotice"] as string;
        if (id is { } reportId)
        {
            var saved = await _db.SavedCustomReports.FindAsync(reportId);
            // The owner match ignores case. A missing report, or another user's personal one,
            // leaves OpenReport and InitialLayoutJson null, and the builder opens empty with no
            // error.
            if (saved is not null && (saved.IsGlobal || string.Equals(saved.OwnerUserName, User.Identity?.Name, StringComparison.OrdinalIgnoreCase)))
            {
                OpenReport = saved;
                InitialLayoutJson = saved.LayoutJson;
            }
        }

        if (_permissions.Can("Assets.Read"))
        {
            var assets = await _db.ManagedAssets.AsNoTracking().OrderBy(x => x.Name).ToListAsync();
            // Each row maps a column label to a display string. Type and Environment fall back to
            // the enum name when the stored name is null.
            ReportData["Assets"] = assets.Select(x => Row(("ID", x.Id.ToString()), ("Name", x.Name), ("Type", x.TypeName ?? x.Kind.ToString()), ("Environment", x.EnvironmentName ?? x.Environment.ToString()), ("Criticality", x.Criticality), ("Location", x.Location), ("Hostname", x.Hostname), ("IP Address", x.IpAddress), ("Business Owner", x.Owner), ("Support Owner", x.SupportOwner), ("SME", x.SubjectMatterExpert), ("Hosting", x.HostingKind.ToString()), ("Datacenter", x.Datacenter), ("Serial Number", x.SerialNumber), ("Notes", x.Notes))).ToList();
        }
        if (_permissions.Can("Applications.Read"))
        {
            var apps = await _db.ManagedApplications.AsNoTracking().OrderBy(x => x.Name).ToListAsync();
            ReportData["Applications"] = apps.Select(x => Row(("ID", x.Id.ToString()), ("Name", x.Name), ("Portfolio", x.Portfolio), ("Business Owner", x.BusinessOwner), ("Technical Owner", x.TechnicalOwner), ("Tier", x.Tier), ("Notes", x.Notes))).ToList();
        }
        if (_permissions.Can("BusinessServices.Read"))
        {
            var services = await _db.BusinessServices.AsNoTracking().OrderBy(x => x.Name).ToListAsync();
            ReportData["Business Services"] = services.Select(x => Row(("ID", x.Id.ToString()), ("Name", x.Name), ("Business Owner", x.BusinessOwner), ("Support Owner", x.SupportOwner), ("Criticality", x.Criticality), ("Lifecycle", x.LifecycleStatus), ("Verification Source", x.VerificationSource), ("Last Verified", x.LastVerifiedAtUtc?.ToString("yyyy-MM-dd HH:mm")), ("Description", x.Description))).ToList();
        }
        if (_permissions.Can("Documentation.Read"))
        {
            var links = await _db.DocumentationLinks.AsNoTracking().OrderBy(x => x.Title).ToListAsync();
            ReportData["Documentation"] = links.Select(x => Row(("Title", x.Title), ("URL", x.Url), ("Description", x.Description))).ToList();
        }
        if (_permissions.Can("Certificates.Read"))
        {
            // Certificates are ordered by expiry rather than by name, so the soonest-expiring come
            // first.
            var certificates = await _db.SslCertificates.AsNoTracking().OrderBy(x => x.ExpiresOn).ToListAsync();
            ReportData["Certificates"] = certificates.Select(x =>
            {
                // The stored validation status is summarised into separate identity and trust
                // columns.
                var validation = TlsValidationSummary.From(x.ValidationStatus);
                return Row(
                    ("ID", x.Id.ToString()), ("Subject", x.Subject), ("Issuer", x.Issuer), ("Issued", x.IssuedOn.ToString("yyyy-MM-dd")),
                    ("Expires", x.ExpiresOn.ToString("yyyy-MM-dd")), ("Serial Number", x.SerialNumber), ("SANs", x.SubjectAlternativeNames),
                    ("SHA-256 Thumbprint", x.ThumbprintSha256), ("TLS Identity", validation.Identity), ("TLS Trust", validation.Trust),
                    ("Signature", x.SignatureAlgorithm), ("Public Key", x.PublicKeyAlgorithm), ("Key Size", x.PublicKeySize?.ToString()));
            }).ToList();
        }
        if (_permissions.Can("Software.Read"))
        {
            // Include loads each release's product, so the product, vendor and category columns
            // can be filled.
            var releases = await _db.SoftwareReleases.AsNoTracking().Include(x => x.SoftwareProduct).OrderBy(x => x.SoftwareProduct.Name).ThenBy(x => x.Version).ToListAsync();
            ReportData["Software"] = releases.Select(x => Row(("ID", x.Id.ToString()), ("Product", x.SoftwareProduct?.Name), ("Vendor", x.SoftwareProduct?.Vendor), ("Category", x.SoftwareProduct?.Category), ("Version", x.Version), ("Release Date", x.ReleaseDate?.ToString("yyyy-MM-dd")), ("End of Support", x.EndOfSupportDate?.ToString("yyyy-MM-dd")), ("Notes", x.Notes))).ToList();
        }
        if (_permissions.Can("Teams.Read"))
        {
            var teams = await _db.Teams.AsNoTracking().OrderBy(x => x.Name).ToListAsync();
            ReportData["Teams"] = teams.Select(x => Row(("ID", x.Id.ToString()), ("Name", x.Name), ("Function", x.Function), ("Email", x.Email), ("Notes", x.Notes))).ToList();
        }
        if (_permissions.Can("Contacts.Read"))
        {
            var contacts = await _db.Contacts.AsNoTracking().Include(x => x.Team).OrderBy(x => x.Name).ToListAsync();
            ReportData["Contacts"] = contacts.Select(x => Row(("ID", x.Id.ToString()), ("Name", x.Name), ("Email", x.Email), ("Phone", x.Phone), ("Title", x.Title), ("Team", x.Team?.Name), ("Notes", x.Notes))).ToList();
        }
        if (_permissions.Can("Locations.Read"))
        {
            var locations = await _db.ManagedLocations.AsNoTracking().OrderBy(x => x.Name).ToListAsync();
            // Locations, like Documentation and Relationships, have no ID column, so no
            // ReportLinks entry can point at their rows.
            ReportData["Locations"] = locations.Select(x => Row(("Name", x.Name), ("Region", x.Region), ("Type", x.LocationType), ("Notes", x.Notes))).ToList();
        }
        if (_permissions.Can("Relationships.Read"))
        {
            var relationships = await _db.ConfigurationRelationships.AsNoTracking().OrderBy(x => x.Kind).ToListAsync();
            ReportData["Relationships"] = relationships.Select(x => Row(("Relationship", x.Kind.ToString()), ("Source Type", x.SourceKind.ToString()), ("Source ID", x.SourceId.ToString()), ("Target Type", x.TargetKind.ToString()), ("Target ID", x.TargetId.ToString()), ("Label", x.Label), ("Notes", x.Notes), ("Created", x.CreatedAtUtc.ToString("yyyy-MM-dd")))).ToList();
        }

        // Link IDs match the "ID" column strings of the rows loaded above. Each join table is
        // queried in full, not filtered to the loaded rows.
        if (ReportData.ContainsKey("Assets") && ReportData.ContainsKey("Applications"))
            ReportLinks.AddRange(await _db.ApplicationAssets.AsNoTracking().Select(x => new ReportLink("Assets", x.ManagedAssetId, "Applications", x.ManagedApplicationId)).ToListAsync());
        if (ReportData.ContainsKey("Applications") && ReportData.ContainsKey("Business Services"))
            ReportLinks.AddRange(await _db.BusinessServiceApplications.AsNoTracking().Select(x => new ReportLink("Applications", x.ManagedApplicationId, "Business Services", x.BusinessServiceId)).ToListAsync());
        if (ReportData.ContainsKey("Assets") && ReportData.ContainsKey("Software"))
            ReportLinks.AddRange(await _db.SoftwareInstallations.AsNoTracking().Select(x => new ReportLink("Assets", x.ManagedAssetId, "Software", x.SoftwareReleaseId)).ToListAsync());
        if (ReportData.ContainsKey("Assets") && ReportData.ContainsKey("Certificates"))
            ReportLinks.AddRange(await _db.CertificateDeployments.AsNoTracking().Select(x => new ReportLink("Assets", x.ManagedAssetId, "Certificates", x.SslCertificateId)).ToListAsync());
        if (ReportData.ContainsKey("Assets") && ReportData.ContainsKey("Teams"))
            ReportLinks.AddRange(await _db.AssetTeams.AsNoTracking().Select(x => new ReportLink("Assets", x.ManagedAssetId, "Teams", x.TeamId)).ToListAsync());
        if (ReportData.ContainsKey("Assets") && ReportData.ContainsKey("Contacts"))
            ReportLinks.AddRange(await _db.AssetContacts.AsNoTracking().Select(x => new ReportLink("Assets", x.ManagedAssetId, "Contacts", x.ContactId)).ToListAsync());
    }

    /// <summary>
    /// Maps a report data-type label to its read permission. The labels are the same keys used for
    /// ReportData, so a label that is unknown or misspelled (matching is case-sensitive here) is
    /// treated as unreadable and blocks the save.
    /// </summary>
    private bool CanReadEntity(string entity) => entity switch
    {
        "Assets" => _permissions.Can("Assets.Read"),
        "Applications" => _permissions.Can("Applications.Read"),
        "Business Services" => _permissions.Can("BusinessServices.Read"),
        "Documentation" => _permissions.Can("Documentation.Read"),
        "Certificates" => _permissions.Can("Certificates.Read"),
        "Software" => _permissions.Can("Software.Read"),
        "Teams" => _permissions.Can("Teams.Read"),
        "Contacts" => _permissions.Can("Contacts.Read"),
        "Locations" => _permissions.Can("Locations.Read"),
        "Relationships" => _permissions.Can("Relationships.Read"),
        _ => false
    };

    /// <summary>
    /// Null values become "" so every column holds a string. The keys in one row must be distinct,
    /// because ToDictionary throws on a duplicate key.
    /// </summary>
    private static Dictionary<string, string> Row(params (string Key, string? Value)[] values)
        => values.ToDictionary(value => value.Key, value => value.Value ?? "");

    /// <summary>
    /// Succeeds only when the JSON parses and names an entity and at least one field. On any
    /// failure, definition is left as an empty instance rather than null.
    /// </summary>
    private static bool TryReadDefinition(string json, out ReportDefinitionInput definition)
    {
        definition = new();

        try
        {
            // JSON property names match regardless of case. The literal JSON null deserializes to
            // null, which is replaced by an empty definition that then fails the check below.
            definition = JsonSerializer.Deserialize<ReportDefinitionInput>(json, new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            }) ?? new();
            return !string.IsNullOrWhiteSpace(definition.Entity) && definition.Fields.Count > 0;
        }
        catch (JsonException) { return false; }
    }
}
