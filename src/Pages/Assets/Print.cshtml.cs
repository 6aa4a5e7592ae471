/*
 * Loads one managed asset with its related records for a printable page and decides which sections
 * that page shows. The GET handler checks read permission, loads the asset and its related
 * collections in one query, then builds a case-insensitive set of requested tab names that Include
 * pairs with a per-section permission check.
 */
#nullable disable
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using DravoZa.Data;
using DravoZa.Models;
using DravoZa.Services;

namespace DravoZa.Pages.Assets;

public sealed class PrintModel : PageModel
{
    private readonly CmdbDbContext _db;
    private readonly PermissionAccess _permissions;

    public PrintModel(CmdbDbContext db, PermissionAccess permissions)
    {
        _db = db;
        _permissions = permissions;
        Tabs = new HashSet<string>();
    }

    public ManagedAsset Asset { get; private set; }
    public PermissionAccess Permissions => _permissions;
    public HashSet<string> Tabs { get; private set; }

    public async Task<IActionResult> OnGetAsync(int id, string[] tabs)
    {
        // Permission is checked before the query, so a refused request never reaches the database.
        if (!_permissions.Can("Assets.Read")) return Forbid();
        Asset = await _db.ManagedAssets
            .Include(x => x.IpAddresses).ThenInclude(x => x.DnsRecords)
            .Include(x => x.Ports).ThenInclude(x => x.Services)
            .Include(x => x.Applications).ThenInclude(x => x.ManagedApplication)
            .Include(x => x.SoftwareInstallations).ThenInclude(x => x.SoftwareRelease).ThenInclude(x => x.SoftwareProduct)
            .Include(x => x.CertificateDeployments).ThenInclude(x => x.SslCertificate)
            .Include(x => x.Teams).ThenInclude(x => x.Team)
            .Include(x => x.Contacts).ThenInclude(x => x.Contact)
            .Include(x => x.HardwareComponents)
            .FirstOrDefaultAsync(x => x.Id == id);
        if (Asset == null) return NotFound();
        // Each tabs value may itself be comma-separated: ["Network, ,teams"] becomes
        // {"Network","teams"}, matched ignoring case, while no tabs yields all nine sections.
        Tabs = (tabs is { Length: > 0 } ? tabs : ["summary,hardware,network,services,applications,software,certificates,teams,contacts"])
            .SelectMany(value => value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        return Page();
    }

    /// <summary>
    /// A section prints only when it was requested and the user also holds its own permission.
    /// </summary>
    public bool Include(string tab, string permission) => Tabs.Contains(tab) && Permissions.Can(permission);
}
