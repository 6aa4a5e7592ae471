namespace DravoZa.Api;

/// <summary>
/// Represents a software release record, including its version details and release dates.
/// </summary>
/// <param name="Id">The unique identifier for the software release record.</param>
/// <param name="SoftwareProductId">The unique identifier of the software product associated with this release.</param>
/// <param name="ProductName">The name of the associated software product, or <see langword="null"/> if unspecified.</param>
/// <param name="Version">The version string for this software release.</param>
/// <param name="ReleaseDate">The official release date of this software version, or <see langword="null"/> if unspecified.</param>
/// <param name="EndOfSupportDate">The date when support for this software version will end, or <see langword="null"/> if unspecified.</param>
public sealed record SoftwareReleaseDto(
    int Id,
    int SoftwareProductId,
    string? ProductName,
    string Version,
    DateOnly? ReleaseDate,
    DateOnly? EndOfSupportDate)
{
    /// <summary>
    /// Maps an entity to the read shape. ProductName stays null when SoftwareProduct was not loaded
    /// with the release, so queries that need the name must include the navigation;
    /// SoftwareProductId is copied from the foreign key and is set either way. Notes is never
    /// copied, so the read shape carries no notes even though the write shape accepts them. The
    /// dates pass through unchanged, and no order between them is checked here.
    /// </summary>
    public static SoftwareReleaseDto From(DravoZa.Models.SoftwareRelease release) =>
        new(release.Id, release.SoftwareProductId,
            release.SoftwareProduct?.Name,
            release.Version, release.ReleaseDate, release.EndOfSupportDate);
}

/// <summary>
/// Represents the data required to create or update a software release record.
/// </summary>
/// <param name="SoftwareProductId">The unique identifier of the software product associated with this release.</param>
/// <param name="Version">The version of the software release.</param>
/// <param name="ReleaseDate">The date when the software release was published. May be null if not specified.</param>
/// <param name="EndOfSupportDate">The date when support for the software release ends. May be null if not specified.</param>
/// <param name="Notes">Additional notes or comments about the software release. May be null.</param>
public sealed record SoftwareReleaseWriteDto(
    int SoftwareProductId,
    string Version,
    DateOnly? ReleaseDate,
    DateOnly? EndOfSupportDate,
    string? Notes);
