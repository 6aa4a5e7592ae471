/*
 * Immutable records describe each application with its linked assets for display, while a mutable
 * class gathers edited values.
 */
namespace DravoZa.Pages.Applications;

public sealed record ApplicationRow(
    int Id,
    string Name,
    string? Portfolio,
    string? BusinessOwner,
    string? TechnicalOwner,
    string? Tier,
    IReadOnlyList<ApplicationAssetLink> Assets);

public sealed record ApplicationAssetLink(
    int Id,
    string Name,
    string? Role);

/// <summary>
/// Carries no Id, and Notes exists only here, not on the display row.
/// </summary>
public sealed class ApplicationInput
{
    public string Name { get; set; }
    public string? Portfolio { get; set; }
    public string? BusinessOwner { get; set; }
    public string? TechnicalOwner { get; set; }
    public string? Tier { get; set; }
    public string? Notes { get; set; }
}
