/*
 * Razor page model where administrators upload an update package, see staged updates and backups,
 * and apply one. Upload hands the posted file to ApplicationUpdateService, puts the outcome in
 * TempData and redirects to the GET. Apply passes the current process id and executable path to
 * the service. It then returns a standalone page that polls until the app answers again, and stops
 * the host only after that response has been sent.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Hosting;
using DravoZa.Services;

namespace DravoZa.Pages.Security;

[Authorize(Policy = "Administration")]
public sealed class UpdatesModel : PageModel
{
    private readonly ApplicationUpdateService _updates;
    private readonly IHostApplicationLifetime _lifetime;

    public UpdatesModel(ApplicationUpdateService updates, IHostApplicationLifetime lifetime)
    {
        _updates = updates;
        _lifetime = lifetime;
        // Empty lists keep both properties non-null until OnGet fills them from the service.
        Staged = [];
        Backups = [];
    }

    [BindProperty] public IFormFile? Package { get; set; }
    /// <summary>
    /// TempData keeps the message across the redirect, so the following GET can still show it.
    /// </summary>
    [TempData] public string? StatusMessage { get; set; }
    public IReadOnlyList<StagedUpdate> Staged { get; private set; }
    public IReadOnlyList<UpdateBackup> Backups { get; private set; }

    public void OnGet()
    {
        Staged = _updates.Staged();
        Backups = _updates.Backups();
    }

    public async Task<IActionResult> OnPostUploadAsync(CancellationToken ct)
    {
        try
        {
            // A missing file goes through the same ArgumentException path as validation errors
            // raised by StageAsync; any other exception type is not caught here.
            if (Package is null) throw new ArgumentException("Choose an update package.");
            var update = await _updates.StageAsync(Package, ct);
            StatusMessage = $"Version {update.Version} is staged and ready to apply.";
        }
        catch (ArgumentException ex)
        {
            StatusMessage = ex.Message;
        }
        return RedirectToPage();
    }

    public IActionResult OnPostApply(string version)
    {
        try
        {
            // If Apply throws, the host keeps running and the exception message is shown after the
            // redirect.
            _updates.Apply(version, Environment.ProcessId, Environment.ProcessPath ?? "");
        }
        catch (Exception ex)
        {
            StatusMessage = ex.Message;
            return RedirectToPage();
        }
        // OnCompleted defers StopApplication until the response is finished, so the browser
        // receives the waiting page before the process stops.
        Response.OnCompleted(() => { _lifetime.StopApplication(); return Task.CompletedTask; });
        // The script waits 2.5 s, then fetches this page every 1.5 s, on errors and non-OK
        // statuses alike, until a request succeeds; it then replaces the location.
        return Content("<!doctype html><title>Applying update</title><body style='font-family:Arial;display:grid;place-items:center;min-height:90vh'><main><h1>Applying SyCon Graph update</h1><p>Creating a rollback snapshot, applying the verified package, and checking the new application startup.</p><p>This page reconnects automatically.</p></main><script>const retry=()=>fetch('/Security/Updates',{cache:'no-store'}).then(r=>{if(r.ok)location.replace('/Security/Updates');else setTimeout(retry,1500)}).catch(()=>setTimeout(retry,1500));setTimeout(retry,2500)</script></body>", "text/html");
    }
}
