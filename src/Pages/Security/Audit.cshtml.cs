/*
 * Lists the whole change log for administrators, each entry turned into an AuditLogDto.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using DravoZa.Api;
using DravoZa.Data;

namespace DravoZa.Pages.Security;

/// <summary>Shows the change log, newest entries first.</summary>
[Authorize(Policy = "Administration")]
public class AuditModel(CmdbDbContext db) : PageModel
{
    public IReadOnlyList<AuditLogDto> Logs { get; private set; } = [];

    /// <summary>
    /// Entries with the same ChangedAtUtc are ordered by descending Id. The table is loaded first,
    /// and AuditLogDto.From then runs in memory over the list.
    /// </summary>
    public async Task OnGetAsync() =>
        Logs = (await db.AuditLogs.OrderByDescending(log => log.ChangedAtUtc).ThenByDescending(log => log.Id).ToListAsync())
            .Select(AuditLogDto.From).ToList();
}
