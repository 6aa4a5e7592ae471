using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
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
        var pfx = self.Export(X509ContentType.Pfx, "Pfx-Pass-1");

        foreach (var (data, password) in new[] { (pfx, "wrong"), ("not a pfx"u8.ToArray(), "Pfx-Pass-1") })
        {
            var refused = await PostFileAsync(client, "Save", ("Certificate", data), ("Input.HttpsPort", "5444"), ("CertificatePassword", password));
            Assert.Contains("TLS settings were not saved", await refused.Content.ReadAsStringAsync());
            Assert.False(File.Exists(Path.Combine(app.ContentRoot, "appsettings.Tls.json")));
            Assert.False(File.Exists(Path.Combine(app.ContentRoot, "tls-certificate.pfx")));
        }

        var saved = await PostFileAsync(client, "Save", ("Certificate", pfx), ("Input.HttpsPort", "5444"), ("CertificatePassword", "Pfx-Pass-1"));
        var page = await saved.Content.ReadAsStringAsync();
        Assert.Contains("TLS settings saved", page);
        Assert.Contains($"CN=tls.test, valid until {self.NotAfter:yyyy-MM-dd}, thumbprint {self.Thumbprint}", page);
        Assert.DoesNotContain("Pfx-Pass-1", page);
        var settings = app.Services.GetRequiredService<TlsConfigurationService>().GetSettings();
        Assert.Equal(5444, settings.HttpsPort);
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
        caRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        using var ca = caRequest.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(60));

        var early = await PostFileAsync(client, "ImportCsrCertificate", ("SignedCertificate", ca.RawData));
        Assert.Contains("No certificate signing request is waiting", await early.Content.ReadAsStringAsync());
        var blank = await client.PostFormAsync("/Security/Tls?handler=CreateCsr", ("Csr.CommonName", " "));
        Assert.Contains("CSR was not created: A common name is required.", await blank.Content.ReadAsStringAsync());

        var csr = await client.PostFormAsync("/Security/Tls?handler=CreateCsr",
            ("Csr.CommonName", "cmdb.example.test"), ("Csr.SubjectAlternativeNames", "cmdb.example.test, www.example.test"));
        Assert.Equal("application/pkcs10", csr.Content.Headers.ContentType?.MediaType);
        var request = CertificateRequest.LoadSigningRequestPem(await csr.Content.ReadAsStringAsync(), HashAlgorithmName.SHA256,
            CertificateRequestLoadOptions.UnsafeLoadCertificateExtensions, RSASignaturePadding.Pkcs1);
        using var signed = request.Create(ca, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30), [1, 2, 3]);

        var otherKey = await PostFileAsync(client, "ImportCsrCertificate", ("SignedCertificate", ca.RawData));
        Assert.Contains("Signed certificate was not imported", await otherKey.Content.ReadAsStringAsync());
        var imported = await PostFileAsync(client, "ImportCsrCertificate", ("SignedCertificate", signed.RawData));
        Assert.Contains("Signed certificate imported", await imported.Content.ReadAsStringAsync());

        var settings = app.Services.GetRequiredService<TlsConfigurationService>().GetSettings();
        using var configured = X509CertificateLoader.LoadPkcs12FromFile(settings.CertificatePath!, settings.CertificatePassword);
        Assert.True(configured.HasPrivateKey);
        Assert.Equal(signed.Thumbprint, configured.Thumbprint);
        Assert.Equal("CN=cmdb.example.test", configured.Subject);
        var names = configured.Extensions.OfType<X509SubjectAlternativeNameExtension>().Single().EnumerateDnsNames();
        Assert.Equal(["cmdb.example.test", "www.example.test"], names);
    }

    /// <summary>Posts a multipart form with one file and the page's antiforgery token to a TLS page handler.</summary>
    private static async Task<HttpResponseMessage> PostFileAsync(HttpClient client, string handler, (string Name, byte[] Data) file, params (string Name, string Value)[] fields)
    {
        var html = await client.GetStringAsync("/Security/Tls");
        var token = Regex.Match(html, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        var content = new MultipartFormDataContent { { new StringContent(token), "__RequestVerificationToken" }, { new ByteArrayContent(file.Data), file.Name, "upload.bin" } };
        foreach (var (name, value) in fields) content.Add(new StringContent(value), name);
        return await client.PostAsync($"/Security/Tls?handler={handler}", content);
    }
}
