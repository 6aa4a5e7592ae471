/*
 * Stores the IP addresses of a managed asset and the DNS records tied to each address. An
 * AssetIpAddress points to its asset by ManagedAssetId, and each DnsRecord points to one address.
 * Names therefore hang off individual addresses rather than off the asset itself. Address and Name
 * are required members, so they must be set when the object is created.
 */
using System.ComponentModel.DataAnnotations;

namespace DravoZa.Models;

public sealed class AssetIpAddress
{
    public int Id { get; set; }
    public int ManagedAssetId { get; set; }
    public ManagedAsset ManagedAsset { get; set; } = null!;

    [MaxLength(80)]
    public required string Address { get; set; }
    [MaxLength(40)]
    public string? AddressType { get; set; }
    public bool IsPrimary { get; set; }
    [MaxLength(500)]
    public string? Notes { get; set; }

    public ICollection<DnsRecord> DnsRecords { get; set; } = new List<DnsRecord>();
}

public sealed class DnsRecord
{
    public int Id { get; set; }
    public int AssetIpAddressId { get; set; }
    public AssetIpAddress AssetIpAddress { get; set; } = null!;

    [MaxLength(180)]
    public required string Name { get; set; }
    [MaxLength(40)]
    public string RecordType { get; set; } = "A";
    [MaxLength(120)]
    public string? Zone { get; set; }
    [MaxLength(500)]
    public string? Notes { get; set; }
}
