using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace DravoZa.Services;

/// <summary>
/// Keeps the HTTPS listener settings in appsettings.Tls.json beside the content root, with the
/// certificate they name, and creates and completes certificate signing requests.
/// </summary>
public sealed class TlsConfigurationService(IConfiguration configuration, IWebHostEnvironment environment)
{
    private const string TlsConfigFile = "appsettings.Tls.json";
    private string PfxPath => Path.Combine(environment.ContentRootPath, "tls-certificate.pfx");
    private string CsrKeyPath => Path.Combine(environment.ContentRootPath, "tls-request.key");

    /// <summary>The saved settings, or the defaults when none are saved.</summary>
    public TlsSettings GetSettings() => configuration.GetSection("Tls").Get<TlsSettings>() ?? new();

    /// <summary>
    /// Saves the port, and an uploaded PFX with its password; the PFX is opened first, so a wrong
    /// password or a file that is no PFX throws and nothing is saved.
    /// </summary>
    public async Task<TlsSaveResult> SaveAsync(TlsSettings settings, IFormFile? pfx, string? password)
    {
        var current = GetSettings();
        current.HttpsPort = settings.HttpsPort;
        var summary = string.IsNullOrWhiteSpace(current.CertificatePath) ? "Not configured" : "PFX configured";
        if (pfx is not null)
        {
            using var stream = new MemoryStream();
            await pfx.CopyToAsync(stream);
            var data = stream.ToArray();
            using var certificate = X509CertificateLoader.LoadPkcs12(data, password);
            await File.WriteAllBytesAsync(PfxPath, data);
            current.CertificatePath = PfxPath;
            current.CertificatePassword = password ?? "";
            summary = Describe(certificate);
        }

        await WriteAsync(current);
        return new(current, summary);
    }

    /// <summary>
    /// Gives a PEM certificate signing request for a new RSA key with the common name and the
    /// comma-separated DNS names, and keeps the key until the signed certificate comes back.
    /// </summary>
    public async Task<byte[]> CreateCsrAsync(string commonName, string? subjectAlternativeNames)
    {
        if (string.IsNullOrWhiteSpace(commonName))
        {
            throw new ArgumentException("A common name is required.");
        }

        using var key = RSA.Create(2048);
        var subject = new X500DistinguishedNameBuilder();
        subject.AddCommonName(commonName.Trim());
        var request = new CertificateRequest(subject.Build(), key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = (subjectAlternativeNames ?? "").Split([',', ' '], StringSplitOptions.RemoveEmptyEntries);
        if (names.Length > 0)
        {
            var alternativeNames = new SubjectAlternativeNameBuilder();
            foreach (var name in names) alternativeNames.AddDnsName(name);
            request.CertificateExtensions.Add(alternativeNames.Build());
        }

        await File.WriteAllTextAsync(CsrKeyPath, key.ExportPkcs8PrivateKeyPem());
        return Encoding.ASCII.GetBytes(request.CreateSigningRequestPem());
    }

    /// <summary>
    /// Joins the signed certificate with the kept key into the PFX the settings then point at;
    /// throws when no key is kept or the certificate is for another key.
    /// </summary>
    public async Task<string> CompleteCsrAsync(IFormFile signedCertificate)
    {
        if (!File.Exists(CsrKeyPath))
        {
            throw new InvalidOperationException("No certificate signing request is waiting for its certificate.");
        }

        using var stream = new MemoryStream();
        await signedCertificate.CopyToAsync(stream);
        using var certificate = X509CertificateLoader.LoadCertificate(stream.ToArray());
        using var key = RSA.Create();
        key.ImportFromPem(await File.ReadAllTextAsync(CsrKeyPath));
        // CopyWithPrivateKey throws when the certificate's public key is not this key's.
        using var joined = certificate.CopyWithPrivateKey(key);
        var settings = GetSettings();
        settings.CertificatePath = PfxPath;
        settings.CertificatePassword = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
        await File.WriteAllBytesAsync(PfxPath, joined.Export(X509ContentType.Pfx, settings.CertificatePassword));
        await WriteAsync(settings);
        File.Delete(CsrKeyPath);
        return Describe(joined);
    }

    private static string Describe(X509Certificate2 certificate) =>
        $"{certificate.Subject}, valid until {certificate.NotAfter:yyyy-MM-dd}, thumbprint {certificate.Thumbprint}";

    private async Task WriteAsync(TlsSettings settings)
    {
        var configPath = Path.Combine(environment.ContentRootPath, TlsConfigFile);
        // Merge into the existing configuration object, as the database settings file does.
        var document = File.Exists(configPath)
            ? JsonNode.Parse(await File.ReadAllTextAsync(configPath)) as JsonObject ?? []
            : [];
        document["Tls"] = JsonSerializer.SerializeToNode(settings);
        await File.WriteAllTextAsync(configPath, document.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        // Reloading lets GetSettings show the saved values at once; the listener takes them at the
        // next start.
        (configuration as IConfigurationRoot)?.Reload();
    }
}

/// <summary>The HTTPS listener's port and the PFX certificate it uses.</summary>
public sealed class TlsSettings
{
    public string? CertificatePath { get; set; }
    public string? CertificatePassword { get; set; }
    public int HttpsPort { get; set; } = 5443;
}

/// <summary>The settings as saved and a description of their certificate.</summary>
public sealed record TlsSaveResult(TlsSettings Settings, string Summary);
