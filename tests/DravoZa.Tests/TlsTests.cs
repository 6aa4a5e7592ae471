/*
 * Drives the TLS settings page through multipart posts and checks what it writes under the content
 * root. One test uploads a PKCS#12 file: bad uploads must leave no files, and a good one is stored
 * with its password and port. The other follows the signing-request path: the page creates a CSR,
 * the test signs it with its own CA, and importing the signed certificate must yield a configured
 * PKCS#12 that holds the private key. Results are read back through
 * TlsConfigurationService.GetSettings.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.DependencyInjection;
using DravoZa.Services;

namespace DravoZa.Tests;

public class TlsTests
{
    [Fact]
    public async Task UploadedPfxIsSavedAndABadOneSavesNothing()
    {
        using var app = new TestApp();
        var client = await app.SignInAsync();
        using var key = RSA.Create(2048);
        using var self = new CertificateRequest("CN=tls.test", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));
        // The PFX is protected with Pfx-Pass-1; the first two uploads pair it with a wrong
        // password or send bytes that are not PKCS#12 at all.
        var pfx = self.Export(X509ContentType.Pfx, "Pfx-Pass-1");

        foreach (var (data, password) in new[] { (pfx, "wrong"), ("not a pfx"u8.ToArray(), "Pfx-Pass-1") })
        {
            var refused = await client.PostFileAsync("/Security/Tls?handler=Save", "/Security/Tls", ("Certificate", "upload.bin", data), ("Input.HttpsPort", "5444"), ("CertificatePassword", password));
            Assert.Contains("TLS settings were not saved", await refused.Content.ReadAsStringAsync());
            // A refused upload writes neither the settings file nor the certificate file.
            Assert.False(File.Exists(Path.Combine(app.ContentRoot, "appsettings.Tls.json")));
            Assert.False(File.Exists(Path.Combine(app.ContentRoot, "tls-certificate.pfx")));
        }

        var saved = await client.PostFileAsync("/Security/Tls?handler=Save", "/Security/Tls", ("Certificate", "upload.bin", pfx), ("Input.HttpsPort", "5444"), ("CertificatePassword", "Pfx-Pass-1"));
        var page = await saved.Content.ReadAsStringAsync();
        Assert.Contains("TLS settings saved", page);
        // The page summarises the stored certificate as subject, NotAfter as yyyy-MM-dd and
        // thumbprint, and must not echo the password.
        Assert.Contains($"CN=tls.test, valid until {self.NotAfter:yyyy-MM-dd}, thumbprint {self.Thumbprint}", page);
        Assert.DoesNotContain("Pfx-Pass-1", page);
        var settings = app.Services.GetRequiredService<TlsConfigurationService>().GetSettings();
        Assert.Equal(5444, settings.HttpsPort);
        // The stored file must open with the password kept in the settings and carry the uploaded
        // certificate's thumbprint.
        using var stored = X509CertificateLoader.LoadPkcs12FromFile(settings.CertificatePath!, settings.CertificatePassword);
        Assert.Equal(self.Thumbprint, stored.Thumbprint);
    }

    [Fact]
    public async Task CsrSignedByACaBecomesTheConfiguredCertificate()
    {
        using var app = new TestApp();
        var client = await app.SignInAsync();
        using var caKey = RSA.Create(2048);
        var caRequest = new CertificateRequest("CN=Test CA", caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // Basic constraints mark this certificate as a CA, with no path length limit, in a
        // critical extension, so it can issue the certificate signed below.
        caRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        using var ca = caRequest.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(60));

        // Importing before any signing request is pending is refused.
        var early = await client.PostFileAsync("/Security/Tls?handler=ImportCsrCertificate", "/Security/Tls", ("SignedCertificate", "upload.bin", ca.RawData));
        Assert.Contains("No certificate signing request is waiting", await early.Content.ReadAsStringAsync());
        // A whitespace-only common name is refused with the shown message.
        var blank = await client.PostFormAsync("/Security/Tls?handler=CreateCsr", ("Csr.CommonName", " "));
        Assert.Contains("CSR was not created: A common name is required.", await blank.Content.ReadAsStringAsync());

        var csr = await client.PostFormAsync("/Security/Tls?handler=CreateCsr",
            ("Csr.CommonName", "cmdb.example.test"), ("Csr.SubjectAlternativeNames", "cmdb.example.test, www.example.test"));
        // The CSR comes back as a download of type application/pkcs10 whose body is PEM.
        Assert.Equal("application/pkcs10", csr.Content.Headers.ContentType?.MediaType);
        // UnsafeLoadCertificateExtensions keeps the requested extensions, including the subject
        // alternative names, so Create copies them into the issued certificate.
        var request = CertificateRequest.LoadSigningRequestPem(await csr.Content.ReadAsStringAsync(), HashAlgorithmName.SHA256,
            CertificateRequestLoadOptions.UnsafeLoadCertificateExtensions, RSASignaturePadding.Pkcs1);
        // The byte array [1, 2, 3] is the serial number of the issued certificate.
        using var signed = request.Create(ca, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30), [1, 2, 3]);

        // The CA certificate is well formed but its public key does not match the pending
        // request's key, so the import is refused.
        var otherKey = await client.PostFileAsync("/Security/Tls?handler=ImportCsrCertificate", "/Security/Tls", ("SignedCertificate", "upload.bin", ca.RawData));
        Assert.Contains("Signed certificate was not imported", await otherKey.Content.ReadAsStringAsync());
        var imported = await client.PostFileAsync("/Security/Tls?handler=ImportCsrCertificate", "/Security/Tls", ("SignedCertificate", "upload.bin", signed.RawData));
        Assert.Contains("Signed certificate imported", await imported.Content.ReadAsStringAsync());

        var settings = app.Services.GetRequiredService<TlsConfigurationService>().GetSettings();
        using var configured = X509CertificateLoader.LoadPkcs12FromFile(settings.CertificatePath!, settings.CertificatePassword);
        // HasPrivateKey shows the program joined the key it kept for the CSR to the signed
        // certificate.
        Assert.True(configured.HasPrivateKey);
        Assert.Equal(signed.Thumbprint, configured.Thumbprint);
        Assert.Equal("CN=cmdb.example.test", configured.Subject);
        var names = configured.Extensions.OfType<X509SubjectAlternativeNameExtension>().Single().EnumerateDnsNames();
        // The DNS names come back in the order they were entered.
        Assert.Equal(["cmdb.example.test", "www.example.test"], names);
    }
}
