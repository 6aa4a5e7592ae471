namespace DravoZa.Api;

/// <summary>One report the user may run: its key, title and description.</summary>
public sealed record ReportDefinitionDto(string Key, string Title, string Description);

/// <summary>Everything the Data Import tool needs to render one entity form
/// generically: the expected CSV header plus a ready-to-edit example CSV.</summary>
public sealed record ImportTargetDto(string Key, string Title, string SampleHeaders, string ExampleCsv);

/// <summary>
/// Parsed CSV rows: each row maps a header to its raw cell text.
/// </summary>
public sealed record ImportRowsDto(IReadOnlyList<Dictionary<string, string>> Rows);

/// <summary>The fields of an audit log entry the audit page displays.</summary>
public sealed record AuditLogDto(int Id, DateTime ChangedAtUtc, string ChangedBy, string EntityName,
    string EntityKey, string Action, string Description)
{
    /// <summary>
    /// Copies each audit field one-to-one with no reshaping, so a field added to AuditLog appears
    /// on the audit page only when it is added both to this record and to this call.
    /// </summary>
    public static AuditLogDto From(DravoZa.Models.AuditLog log) =>
        new(log.Id, log.ChangedAtUtc, log.ChangedBy, log.EntityName, log.EntityKey, log.Action, log.Description);
}
