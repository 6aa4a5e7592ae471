using System.Text.RegularExpressions;
using ClosedXML.Excel;
using Microsoft.EntityFrameworkCore;
using DravoZa.Data;
using DravoZa.Models;

namespace DravoZa.Services;

/// <summary>
/// Loads the live inventory data a custom report is built from — applying its
/// columns and grouping — and renders the result as a styled, print-friendly .xlsx.
/// </summary>
public sealed class CustomReportService
{
    private readonly CmdbDbContext _db;
    public CustomReportService(CmdbDbContext db) => _db = db;

    /// <summary>Renders the saved report to an .xlsx byte array.</summary>
    public async Task<byte[]> BuildWorkbookAsync(SavedCustomReport report)
    {
        var assets = await _db.ManagedAssets.AsNoTracking().OrderBy(a => a.Name).ToListAsync();

        // Columns to emit — whitelisted, in the report's chosen order.
        var cols = report.Fields.Split(',').Where(AssetFields.Contains).ToList();
        // This fallback applies when none of the chosen columns are whitelisted.
        if (cols.Count == 0) cols = report.Entity == "Software"
            ? new List<string> { "Name", "Type", "Environment", "Location", "Criticality" }
            : new List<string> { "Name", "Type", "Environment", "Business Owner", "Location", "Criticality" };

        using var wb = new XLWorkbook();
        var ws = AddSheet(wb, report.Name, report.Entity, cols);

        int row = HeaderRow + 1;
        if (string.IsNullOrWhiteSpace(report.GroupBy))
        {
            foreach (var a in assets)
            {
                for (int j = 0; j < cols.Count; j++)
                    ws.Cell(row, j + 1).Value = FieldValue(a, cols[j]);
                row++;
            }
        }
        else
        {
            // A GroupBy outside the whitelist makes FieldValue return "" for every asset, which
            // puts all rows in one group with an empty key. Groups are ordered by their display
            // text, while rows inside each group keep Name order.
            foreach (var group in assets.GroupBy(asset => FieldValue(asset, report.GroupBy)).OrderBy(group => group.Key))
            {
                var gc = ws.Cell(row, 1);
                gc.Value = $"{report.GroupBy} · {group.Key}";
                gc.Style.Font.Bold = true;
                gc.Style.Fill.BackgroundColor = XLColor.FromHtml("#f1f3f5");
                row++;
                foreach (var a in group)
                {
                    for (int j = 0; j < cols.Count; j++)
                        ws.Cell(row, j + 1).Value = FieldValue(a, cols[j]);
                    row++;
                }
            }
        }

        return Save(ws);
    }

    /// <summary>The row of the column headers; a report's rows start below it.</summary>
    internal const int HeaderRow = 4;

    /// <summary>Adds a report's sheet with its title, the subtitle and the bold header row.</summary>
    internal static IXLWorksheet AddSheet(XLWorkbook wb, string name, string subtitle, IReadOnlyList<string> cols)
    {
        // Excel rejects sheet names containing [ ] : * ? / \ or longer than 31 characters, so
        // these are stripped and the name is cut to length. For example, "Prod: Web/App" becomes
        // "Prod WebApp".
        var title = Regex.Replace(name ?? "", @"[\[\]:*?/\\]", "").Trim();
        if (title.Length > 31) title = title[..31];
        // A name made only of forbidden characters or whitespace would leave an empty title, and a
        // sheet needs a non-empty name.
        if (title.Length == 0) title = "Report";
        var ws = wb.Worksheets.Add(title);

        ws.Cell(1, 1).Value = name;
        ws.Cell(1, 1).Style.Font.Bold = true;
        ws.Cell(1, 1).Style.Font.FontSize = 14;
        ws.Cell(2, 1).Value = $"{subtitle} · generated {DateTime.UtcNow:yyyy-MM-dd HH:mm} UTC";
        ws.Cell(2, 1).Style.Font.Italic = true;
        ws.Cell(2, 1).Style.Font.FontColor = XLColor.FromHtml("#6b7480");

        for (int j = 0; j < cols.Count; j++)
        {
            ws.Cell(HeaderRow, j + 1).Value = cols[j];
            ws.Cell(HeaderRow, j + 1).Style.Font.Bold = true;
            ws.Cell(HeaderRow, j + 1).Style.Fill.BackgroundColor = XLColor.FromHtml("#dde6ee");
        }
        return ws;
    }

    /// <summary>Fits the columns, freezes the heading rows, sets up the print page and saves the workbook.</summary>
    internal static byte[] Save(IXLWorksheet ws)
    {
        ws.Columns().AdjustToContents();
        // This freezes rows 1–4, so the title, subtitle and header stay visible while scrolling.
        ws.SheetView.FreezeRows(HeaderRow);
        ws.PageSetup.PageOrientation = XLPageOrientation.Landscape;
        ws.PageSetup.PaperSize = XLPaperSize.A4Paper;
        // The sheet prints one page wide, with as many pages tall as needed.
        ws.PageSetup.FitToPages(1, 0);

        using var mem = new MemoryStream();
        ws.Workbook.SaveAs(mem);
        return mem.ToArray();
    }

    // ---------- shared field whitelist ----------

    /// <summary>Every field a custom report can show or group by.</summary>
    public static readonly IReadOnlyList<string> AssetFields =
    [
        "Name", "Type", "Environment", "Business Owner", "Support Owner", "SME", "Location",
        "Hostname", "IP Address", "Criticality", "Serial Number",
    ];

    /// <summary>The display value of one asset for a whitelisted report field.</summary>
    internal static string FieldValue(ManagedAsset asset, string field) => field switch
    {
        "Name" => asset.Name,
        "Type" => asset.TypeName ?? asset.Kind.ToString(),
        "Environment" => asset.EnvironmentName ?? asset.Environment.ToString(),
        "Business Owner" => asset.Owner ?? "",
        "Support Owner" => asset.SupportOwner ?? "",
        "SME" => asset.SubjectMatterExpert ?? "",
        "Location" => asset.Location ?? "",
        "Hostname" => asset.Hostname ?? "",
        "IP Address" => asset.IpAddress ?? "",
        "Criticality" => asset.Criticality ?? "",
        "Serial Number" => asset.SerialNumber ?? "",
        _ => "",
    };
}
