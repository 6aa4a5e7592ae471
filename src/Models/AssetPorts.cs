/*
 * Describes the ports open on a managed asset, the services found on each port, and standalone
 * documentation links. A NetworkService belongs to one AssetPort, which belongs to one
 * ManagedAsset. DocumentationLink links to neither.
 */
using System.ComponentModel.DataAnnotations;

namespace DravoZa.Models;

public sealed class AssetPort
{
    public int Id { get; set; }
    public int ManagedAssetId { get; set; }
    /// <summary>
    /// Initialised to null! only to satisfy the non-nullable type. It holds null until something
    /// assigns it, so code must not assume it is filled.
    /// </summary>
    public ManagedAsset ManagedAsset { get; set; } = null!;

    public int PortNumber { get; set; }
    [MaxLength(8)]
    public string Transport { get; set; } = "TCP";
    [MaxLength(32)]
    public string State { get; set; } = "Open";
    [MaxLength(500)]
    public string? Notes { get; set; }

    public ICollection<NetworkService> Services { get; set; } = new List<NetworkService>();
}

public sealed class NetworkService
{
    public int Id { get; set; }
    public int AssetPortId { get; set; }
    public AssetPort AssetPort { get; set; } = null!;

    [MaxLength(160)]
    public required string Name { get; set; }
    [MaxLength(160)]
    public string? Product { get; set; }
    [MaxLength(80)]
    public string? Version { get; set; }
    [MaxLength(500)]
    public string? Banner { get; set; }
}

public sealed class DocumentationLink
{
    public int Id { get; set; }
    [MaxLength(160)]
    public required string Title { get; set; }
    [MaxLength(1000)]
    public required string Url { get; set; }
    [MaxLength(500)]
    public string? Description { get; set; }
}
