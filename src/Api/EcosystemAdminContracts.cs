using System.Text.Json.Serialization;
using DravoZa.Models;

namespace DravoZa.Api
{
    /// <summary>Create / update a contact.</summary>
    public sealed record ContactWriteDto(
        string Name,
        string? Email,
        string? Phone,
        string? Title,
        int? TeamId,
        string? Notes)
    {
        /// <summary>
        /// Overwrites every field, so an omitted optional value clears what was stored rather than
        /// keeping it.
        /// </summary>
        public void ApplyTo(Contact contact)
        {
            // Name is trimmed but not cleaned, so whitespace-only input is stored as an empty
            // string, and a null Name throws here.
            contact.Name = Name.Trim();
            contact.Email = Clean(Email);
            contact.Phone = Clean(Phone);
            contact.Title = Clean(Title);
            // TeamId is copied without trimming or checks, and null removes the team link.
            contact.TeamId = TeamId;
            contact.Notes = Clean(Notes);
        }

        /// <summary>
        /// Null, empty or whitespace-only input becomes null, and other input is trimmed, e.g. "
        /// ops  " becomes "ops".
        /// </summary>
        private static string? Clean(string? value) =>
            string.IsNullOrWhiteSpace(value) ? null : value!.Trim();
    }

    /// <summary>A link row between an application and an asset.</summary>
    public sealed record ApplicationAssetDto(int ApplicationId, int AssetId, string? Role);

    /// <summary>A "software release is installed on an asset" row.</summary>
    public sealed record SoftwareInstallationDto(int Id, int AssetId, int SoftwareReleaseId, string? InstallRole);

    /// <summary>Create a software installation.</summary>
    public sealed record SoftwareInstallationWriteDto(int AssetId, int SoftwareReleaseId, string? InstallRole);

    /// <summary>A certificate bound on an asset.</summary>
    public sealed record CertificateDeploymentDto(int Id, int CertificateId, int AssetId, string? BindingName, string? Port);

    /// <summary>Create a certificate deployment.</summary>
    public sealed record CertificateDeploymentWriteDto(int CertificateId, int AssetId, string? BindingName, string? Port);

    /// <summary>A link row between an asset and a team.</summary>
    public sealed record AssetTeamDto(int AssetId, int TeamId, string? Role);
}
