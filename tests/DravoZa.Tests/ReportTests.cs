using System.Net;
using ClosedXML.Excel;
using Microsoft.EntityFrameworkCore;
using DravoZa.Models;
using DravoZa.Services;

namespace DravoZa.Tests;

public class ReportTests
{
    [Fact]
    public async Task EachStandardReportDownloadsAndPrintsTheInventory()
    {
        using var app = new TestApp();
        var client = await app.SignInAsync();
        await SeedAsync(app);

        var page = await client.GetStringAsync("/Reports");
        // Only soon.test expires within 30 days (10 days); later.test is at 90.
        Assert.Contains("<dt>Certificates expiring within 30 days</dt><dd>1</dd>", page);
        // Each row holds the key, sheet title, first header, first-column values in their expected
        // order, and column 2 of the first data row. Assets are sorted by name and certificates by
        // expiry.
        foreach (var (key, title, header, cells, second) in new[]
        {
            ("assets", "Asset inventory", "Name", new[] { "db-01", "web-01" }, "Server"),
            ("software", "Software versions", "Product", ["Nginx"], "F5"),
            ("certificates", "Certificate expiration", "Subject", ["CN=soon.test", "CN=later.test"], "Test CA"),
        })
        {
            Assert.Contains($"?handler=Download&report={key}&format=xlsx", page);
            var response = await client.GetAsync($"/Reports?handler=Download&report={key}&format=xlsx");
            using var sheet = new XLWorkbook(await response.Content.ReadAsStreamAsync());
            var ws = sheet.Worksheet(1);
            Assert.Equal(title, ws.Cell(1, 1).GetString());
            // The title is in A1, the header is bold in row 4, rows 1 to 4 are frozen and the page
            // prints landscape.
            Assert.Equal((header, true, 4, XLPageOrientation.Landscape), (ws.Cell(4, 1).GetString(), ws.Cell(4, 1).Style.Font.Bold, ws.SheetView.SplitRow, ws.PageSetup.PageOrientation));
            Assert.Equal(cells, cells.Select((_, i) => ws.Cell(5 + i, 1).GetString()));
            // These are db-01's type, Nginx's vendor and soon.test's issuer.
            Assert.Equal(second, ws.Cell(5, 2).GetString());
            var print = await client.GetStringAsync($"/Reports/Print?report={key}");
            Assert.All(cells, cell => Assert.Contains($"<td>{cell}</td>", print));
        }
        // An unknown key prints the asset report.
        Assert.Contains("Asset inventory", await client.GetStringAsync("/Reports/Print?report=other"));
    }

    [Fact]
    public async Task LayoutSavedInTheBuilderDownloadsWithItsColumnsAndGroupsAndIsDeleted()
    {
        using var app = new TestApp();
        var client = await app.SignInAsync();
        await SeedAsync(app);
        const string layout = """{"entity":"Assets","fields":["Location","Name"],"groupBy":"Location"}""";

        var saved = await client.PostFormAsync("/Reports/Builder?handler=SaveLayout", ("Input.Name", "By location"), ("Input.LayoutJson", layout));
        Assert.Equal(HttpStatusCode.Redirect, saved.StatusCode);
        Assert.Contains("Saved personal report", await client.GetStringAsync("/Reports/Builder"));
        var id = await app.DbAsync(db => db.SavedCustomReports.Select(report => report.Id).SingleAsync());
        Assert.Contains($"?handler=DownloadCustom&id={id}", await client.GetStringAsync("/Reports"));
        Assert.Contains(WebUtility.HtmlEncode(layout), await client.GetStringAsync($"/Reports/Builder?id={id}"));

        using var sheet = new XLWorkbook(await (await client.GetAsync($"/Reports?handler=DownloadCustom&id={id}")).Content.ReadAsStreamAsync());
        var ws = sheet.Worksheet(1);
        // Row 2 starts with the entity name, before " · ".
        Assert.Equal(["By location", "Assets"], [ws.Cell(1, 1).GetString(), ws.Cell(2, 1).GetString().Split(" · ")[0]]);
        // Rows 4 to 8, two cells each: the headers, then a "Field · value" group row with an empty
        // second cell before each group's rows. Bergen comes before Oslo even though the Oslo
        // asset was added first.
        string[] expected = ["Location", "Name", "Location · Bergen", "", "Bergen", "db-01", "Location · Oslo", "", "Oslo", "web-01"];
        Assert.Equal(expected, Enumerable.Range(4, 5).SelectMany(row => new[] { ws.Cell(row, 1).GetString(), ws.Cell(row, 2).GetString() }));

        var deleted = await client.PostFormAsync($"/Reports?handler=DeleteCustom&id={id}");
        Assert.Equal(HttpStatusCode.Redirect, deleted.StatusCode);
        Assert.Equal(0, await app.DbAsync(db => db.SavedCustomReports.CountAsync()));
    }

    [Fact]
    public async Task ALayoutWithoutANameOrWithBrokenJsonShowsTheNoticeAndSavesNothing()
    {
        using var app = new TestApp();
        var client = await app.SignInAsync();
        // A missing name has its own notice; unparseable JSON and an empty field list both get the
        // general one.
        foreach (var (name, json, notice) in new[]
        {
            ("", """{"entity":"Assets","fields":["Name"]}""", "Give the report a name"),
            ("Broken", """{"entity":"Assets","fields":["Name"]""", "could not be saved"),
            ("No fields", """{"entity":"Assets","fields":[]}""", "could not be saved"),
        })
        {
            var response = await client.PostFormAsync("/Reports/Builder?handler=SaveLayout", ("Input.Name", name), ("Input.LayoutJson", json));
            Assert.Contains(notice, await response.Content.ReadAsStringAsync());
        }
        Assert.Equal(0, await app.DbAsync(db => db.SavedCustomReports.CountAsync()));
    }

    [Fact]
    public void ValidationSummaryReadsIdentityAndTrust()
    {
        // Missing parts become empty strings, and null gives both parts empty.
        Assert.Equal(new TlsValidationSummary("Match", "Trusted"), TlsValidationSummary.From("Identity: Match; Trust: Trusted"));
        Assert.Equal(new TlsValidationSummary("", "Untrusted"), TlsValidationSummary.From("Trust: Untrusted"));
        Assert.Equal(new TlsValidationSummary("", ""), TlsValidationSummary.From(null));
    }

    private static Task<int> SeedAsync(TestApp app) => app.DbAsync(db =>
    {
        // Expiry dates are relative to today, so the 30-day count holds whenever the test runs.
        var today = DateOnly.FromDateTime(DateTime.UtcNow);
        db.ManagedAssets.AddRange(new ManagedAsset { Name = "web-01", Location = "Oslo" }, new ManagedAsset { Name = "db-01", Location = "Bergen", TypeName = "Server" });
        db.SoftwareReleases.Add(new SoftwareRelease { Version = "1.25", SoftwareProduct = new SoftwareProduct { Name = "Nginx", Vendor = "F5" } });
        db.SslCertificates.AddRange(new SslCertificate { Subject = "CN=later.test", ExpiresOn = today.AddDays(90) },
            new SslCertificate { Subject = "CN=soon.test", Issuer = "Test CA", ExpiresOn = today.AddDays(10) });
        return db.SaveChangesAsync();
    });
}
