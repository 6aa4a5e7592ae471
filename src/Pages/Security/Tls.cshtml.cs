/*
 * Backs the administration page for TLS settings: it loads the stored settings, saves edited
 * settings with an optional certificate upload, produces a certificate signing request as a
 * download, imports the signed certificate that answers it, and restarts the process. Each post
 * handler except restart catches any exception, reloads the stored settings through Load and shows
 * the exception message in StatusMessage, so a failed post renders persisted state rather than the
 * rejected input. Restart launches a hidden PowerShell helper that waits for this process to exit
 * and relaunches it, then stops the host once the response has been sent.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using DravoZa.Services;
using System.Diagnostics.CodeAnalysis;

namespace DravoZa.Pages.Security;

/// <summary>
/// Provides administration access to the TLS settings and HTTPS certificate upload workflow.
/// </summary>
[Authorize(Policy = "Administration")]
[SuppressMessage(
    "Design",
    "CA1001",
    Justification = "Disposal is not required because this Razor Pages model does not own unmanaged or disposable resources.")]
public sealed class TlsModel(TlsConfigurationService tls, IHostApplicationLifetime lifetime) : PageModel
{
    private readonly TlsConfigurationService service = tls;
    private readonly IHostApplicationLifetime lifecycle = lifetime;

    [BindProperty] public TlsSettings Input { get; set; } = new();
    [BindProperty] public IFormFile? Certificate { get; set; }
    /// <summary>
    /// Never rendered back: the save handler blanks it after every attempt and Load blanks the
    /// password on reloaded settings.
    /// </summary>
    [BindProperty] public string? CertificatePassword { get; set; }
    [BindProperty] public CsrInput Csr { get; set; } = new();
    [BindProperty] public IFormFile? SignedCertificate { get; set; }
    public string CertificateSummary { get; private set; } = "Not configured";
    public string? StatusMessage { get; private set; }

    public void OnGet() => Load();

    /// <summary>
    /// The service returns both the saved settings and the summary text, so the page reflects what
    /// was actually stored.
    /// </summary>
    public async Task OnPostSaveAsync()
    {
        try
        {
            var result = await service.SaveAsync(Input, Certificate, CertificatePassword);
            Input = result.Settings;
            CertificateSummary = result.Summary;
            StatusMessage = "TLS settings saved. Restart the application to apply the listener and certificate.";
        }
        catch (Exception ex)
        {
            Load();
            StatusMessage = $"TLS settings were not saved: {ex.Message}";
        }

        // Cleared after both success and failure so the submitted password does not round-trip
        // into the rendered form.
        CertificatePassword = "";
    }

    public async Task<IActionResult> OnPostCreateCsrAsync()
    {
        try
        {
            // A null common name is passed on as an empty string.
            byte[] csr = await service.CreateCsrAsync(
                Csr.CommonName ?? string.Empty,
                Csr.SubjectAlternativeNames);
            // The wildcard is swapped so the name is usable as a file name, e.g. "*.example.com"
            // becomes "x.example.com" inside the download name.
            string safeName = Csr.CommonName.Trim().Replace('*', 'x');

            return File(csr, "application/pkcs10", $"sycon-graph-{safeName}.csr");
        }
        catch (Exception ex)
        {
            // On failure the page is rendered instead of a file, so the user sees the message.
            Load();
            StatusMessage = $"CSR was not created: {ex.Message}";
            return Page();
        }
    }

    public async Task<IActionResult> OnPostImportCsrCertificateAsync()
    {
        try
        {
            // Input problems are thrown here so they reach the same catch and status message as
            // service failures.
            if (SignedCertificate is null || SignedCertificate.Length == 0)
            {
                throw new InvalidOperationException("Choose the signed .cer or .crt file returned by your certificate authority.");
            }
            // The limit is decimal: 10,000,000 bytes.
            if (SignedCertificate.Length > 10_000_000)
            {
                throw new InvalidOperationException("Signed certificate files must be 10 MB or smaller.");
            }

            CertificateSummary = await service.CompleteCsrAsync(SignedCertificate);
            Load();
            StatusMessage = "Signed certificate imported. Restart the application to apply it.";
        }
        catch (Exception ex)
        {
            Load();
            StatusMessage = $"Signed certificate was not imported: {ex.Message}";
        }

        return Page();
    }

    public IActionResult OnPostRestart()
    {
        // ProcessPath can be null when the running executable cannot be determined.
        string? executable = Environment.ProcessPath;
        if (string.IsNullOrWhiteSpace(executable))
        {
            return StatusCode(StatusCodes.Status500InternalServerError, "The application process could not be identified.");
        }
        int processId = Environment.ProcessId;
        // The first command-line element is the program itself, which the helper passes separately
        // as the file path; under the shared dotnet host it is the app, which the host needs back.
        string[] arguments = ApplicationUpdateService.RelaunchArguments(executable);
        _ = System.Diagnostics.Process.Start(
            WindowsRestartHelper(processId, executable, arguments, Environment.CurrentDirectory));
        // Stopping is deferred until the response completes so the browser receives the reconnect
        // page before the host shuts down.
        Response.OnCompleted(() =>
        {
            lifecycle.StopApplication();
            return Task.CompletedTask;
        });
        // The returned page polls /Security/Tls, first after 1.5 seconds and then every second,
        // and navigates there once a request succeeds.
        return Content("""
            <!doctype html><html><head><meta charset="utf-8"><title>Restarting SyCon Graph</title>
            <style>body{font-family:Arial,sans-serif;background:#f4f7fb;color:#17324d;display:grid;place-items:center;min-height:100vh;margin:0}.card{background:white;padding:2rem 2.5rem;border-radius:14px;box-shadow:0 12px 35px #19354f22;text-align:center}.spinner{width:32px;height:32px;border:4px solid #d7e3ef;border-top-color:#1769aa;border-radius:50%;animation:s 1s linear infinite;margin:0 auto 1rem}@keyframes s{to{transform:rotate(360deg)}}</style></head>
            <body><div class="card"><div class="spinner"></div><h1>Restarting SyCon Graph</h1><p>This page will reconnect automatically.</p></div>
            <script>const retry=()=>fetch('/Security/Tls',{cache:'no-store'}).then(r=>{if(r.ok)location.replace('/Security/Tls');else setTimeout(retry,1000)}).catch(()=>setTimeout(retry,1000));setTimeout(retry,1500);</script></body></html>
            """, "text/html");
    }

    private static System.Diagnostics.ProcessStartInfo WindowsRestartHelper(
        int processId,
        string path,
        string[] arguments,
        string workingDirectory)
    {
        // Wraps a value in single quotes and doubles embedded quotes, e.g. O'Brien becomes
        // 'O''Brien', so paths and arguments stay literal PowerShell strings.
        static string Ps(string value) => "'" + value.Replace("'", "''") + "'";
        string argumentArray = "@( " + string.Join(",", arguments.Select(Ps)) + " )";
        // Waiting on the old process id, then pausing 500 ms, keeps the relaunch from overlapping
        // the exiting instance.
        string script =
            $"Wait-Process -Id {processId} -ErrorAction SilentlyContinue; " +
            $"Start-Sleep -Milliseconds 500; " +
            $"Start-Process -FilePath {Ps(path)} -ArgumentList {argumentArray} -WorkingDirectory {Ps(workingDirectory)} -WindowStyle Hidden";
        // PowerShell's -EncodedCommand takes Base64 of UTF-16LE text, which is what
        // Encoding.Unicode produces; this sidesteps quoting the script on the command line.
        string encoded = Convert.ToBase64String(System.Text.Encoding.Unicode.GetBytes(script));
        // Built from the system folder so the Windows PowerShell executable is found regardless of
        // PATH.
        string powershell = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "WindowsPowerShell", "v1.0", "powershell.exe");

        return new System.Diagnostics.ProcessStartInfo(powershell)
        {
            UseShellExecute = false, CreateNoWindow = true,
            ArgumentList = { "-NoProfile", "-NonInteractive", "-WindowStyle", "Hidden", "-EncodedCommand", encoded }
        };
    }

    /// <summary>
    /// Summary is derived only from whether a certificate path is set, not from inspecting the
    /// certificate.
    /// </summary>
    private void Load()
    {
        Input = service.GetSettings();
        CertificateSummary = string.IsNullOrWhiteSpace(Input.CertificatePath) ? "Not configured" : "PFX configured";
        Input.CertificatePassword = "";
    }
}

public sealed class CsrInput
{
    public string? CommonName { get; set; }

    public string? SubjectAlternativeNames { get; set; }
}
