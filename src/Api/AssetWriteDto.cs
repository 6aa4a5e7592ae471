/*
 * Copies a client's asset write request onto a ManagedAsset entity. ApplyTo assigns every field of
 * the record, so a field sent as null or blank clears the stored value rather than keeping it.
 * Enum fields are copied as they are, Name is only trimmed, and all other strings go through
 * Clean.
 */
using DravoZa.Models;

namespace DravoZa.Api;

public sealed record AssetWriteDto(
    string Name,
    SystemKind Kind,
    EnvironmentKind Environment,
    string? Owner,
    string? Location,
    string? Hostname,
    string? IpAddress,
    AssetHostingKind HostingKind,
    string? VirtualHostName,
    string? VirtualPlatform,
    string? CloudResourceId,
    string? Datacenter,
    string? Rack,
    string? RackPosition,
    string? SerialNumber,
    string? Criticality,
    string? Notes,
    string? TypeName,
    string? EnvironmentName,
    string? SupportOwner,
    string? SubjectMatterExpert)
{
    public void ApplyTo(ManagedAsset asset)
    {
        // Name must be non-null here; unlike the other strings, a whitespace-only Name becomes an
        // empty string, not null.
        asset.Name = Name.Trim();
        asset.Kind = Kind;
        asset.Environment = Environment;
        asset.TypeName = Clean(TypeName);
        asset.EnvironmentName = Clean(EnvironmentName);
        asset.Owner = Clean(Owner);
        asset.SupportOwner = Clean(SupportOwner);
        asset.SubjectMatterExpert = Clean(SubjectMatterExpert);
        asset.Location = Clean(Location);
        asset.Hostname = Clean(Hostname);
        asset.IpAddress = Clean(IpAddress);
        asset.HostingKind = HostingKind;
        asset.VirtualHostName = Clean(VirtualHostName);
        asset.VirtualPlatform = Clean(VirtualPlatform);
        asset.CloudResourceId = Clean(CloudResourceId);
        asset.Datacenter = Clean(Datacenter);
        asset.Rack = Clean(Rack);
        asset.RackPosition = Clean(RackPosition);
        asset.SerialNumber = Clean(SerialNumber);
        asset.Criticality = Clean(Criticality);
        asset.Notes = Clean(Notes);
    }

    /// <summary>
    /// Example: "  R12 " becomes "R12", while null, "" and "   " all become null, so blank input is
    /// stored as null and never as an empty string.
    /// </summary>
    private static string? Clean(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
