/*
 * Holds nullable input values describing a software product and an optional asset link, plus an
 * immutable record pairing an asset with a role.
 */
namespace DravoZa.Pages.Software;

public sealed class SoftwareInput
{
    public string? Product { get; set; }
    public string? Version { get; set; }
    public string? Vendor { get; set; }
    public string? Category { get; set; }
    public DateOnly? ReleaseDate { get; set; }
    public DateOnly? EndOfSupportDate { get; set; }
    public int? AssetId { get; set; }
    public string? InstallRole { get; set; }
}

/// <summary>
/// As a positional record, two links with the same id, name and role compare equal.
/// </summary>
public sealed record AssetInstallLink(int Id, string Name, string Role);
