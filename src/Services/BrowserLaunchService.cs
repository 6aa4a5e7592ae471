using System.Diagnostics;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.Hosting;

namespace DravoZa.Services;

/// <summary>
/// Launches the default browser to the app after Kestrel has bound its network
/// endpoint. This happens outside the Development environment and only while
/// Application:LaunchBrowser is not set to false.
/// </summary>
public sealed class BrowserLaunchService : IHostedService
{
    private readonly IHostApplicationLifetime _lifetime;
    private readonly IServer _server;
    private readonly Microsoft.Extensions.Configuration.IConfiguration _configuration;
    private readonly IWebHostEnvironment _environment;
    private readonly ILogger<BrowserLaunchService> _logger;

    public BrowserLaunchService(IHostApplicationLifetime lifetime, IServer server,
        Microsoft.Extensions.Configuration.IConfiguration configuration,
        IWebHostEnvironment environment, ILogger<BrowserLaunchService> logger)
    {
        _lifetime = lifetime;
        _server = server;
        _configuration = configuration;
        _environment = environment;
        _logger = logger;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        // The setting defaults to true, so the browser opens unless it is explicitly set to false.
        if (!_environment.IsDevelopment() && _configuration.GetValue("Application:LaunchBrowser", true))
        {
            // Deferred to ApplicationStarted because server addresses are only bound after hosted
            // services start.
            _lifetime.ApplicationStarted.Register(OpenBrowser);
        }

        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    private void OpenBrowser()
    {
        try
        {
            // The first concrete bound address is authoritative for dynamic ports.
            // Prefer HTTPS, then fall back to whatever HTTP endpoint exists.
            var addresses = _server.Features.Get<IServerAddressesFeature>()?.Addresses ?? [];
            // Sorting by the HTTPS test puts true first; the stable sort keeps the original order
            // among equals.
            var url = addresses
                .OrderByDescending(url => url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                .FirstOrDefault();
            if (string.IsNullOrWhiteSpace(url))
            {
                return;
            }

            // A bind-all address is not navigable by browsers; localhost is.
            url = url.Replace("[::]", "localhost", StringComparison.Ordinal)
                     .Replace("0.0.0.0", "localhost", StringComparison.Ordinal);
            // UseShellExecute is required so the operating system opens the URL with the default
            // browser instead of treating it as an executable.
            Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
        }
        catch (Exception ex)
        {
            // Headless startup must still succeed when no desktop browser is available.
            _logger.LogDebug(ex, "The default browser could not be opened.");
        }
    }
}
