/*
 * Defines the shapes the API layer returns: AssetDto mirrors a ManagedAsset one property at a
 * time, and LookupDto bundles ten read-only string lists. AssetDto.From is the only conversion
 * shown, and it builds the record positionally.
 */
using DravoZa.Models;

namespace DravoZa.Api;

/// <summary>
/// Kind, Environment and HostingKind stay enum-typed, while TypeName and EnvironmentName sit beside
/// them as separate nullable strings.
/// </summary>
public sealed record AssetDto(
    int Id,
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
    string? SubjectMatterExpert
)
{
    /// <summary>
    /// Arguments bind by position, so a new parameter needs its argument at the same place here.
    /// Swapping two adjacent string properties would still compile. A null asset throws on the
    /// first property read.
    /// </summary>
    public static AssetDto From(ManagedAsset asset)
        => new(
            asset.Id,
            asset.Name,
            asset.Kind,
            asset.Environment,
            asset.Owner,
            asset.Location,
            asset.Hostname,
            asset.IpAddress,
            asset.HostingKind,
            asset.VirtualHostName,
            asset.VirtualPlatform,
            asset.CloudResourceId,
            asset.Datacenter,
            asset.Rack,
            asset.RackPosition,
            asset.SerialNumber,
            asset.Criticality,
            asset.Notes,
            asset.TypeName,
            asset.EnvironmentName,
            asset.SupportOwner,
            asset.SubjectMatterExpert);
}

/// <summary>
/// Record equality compares these lists by reference, so two instances with equal contents but
/// different list objects are unequal.
/// </summary>
public sealed record LookupDto(
    IReadOnlyList<string> SystemKinds,
    IReadOnlyList<string> Environments,
    IReadOnlyList<string> RelationshipKinds,
    IReadOnlyList<string> Owners,
    IReadOnlyList<string> Locations,
    IReadOnlyList<string> Criticalities,
    IReadOnlyList<string> Vendors,
    IReadOnlyList<string> Portfolios,
    IReadOnlyList<string> AssetTypes,
    IReadOnlyList<string> AssetEnvironments);
