/*
 * Records that move asset IP addresses across the API. AssetIpDto flattens an AssetIpAddress
 * entity and adds its owning asset's name, while AssetIpWriteDto carries the fields a client
 * sends.
 */
using DravoZa.Models;

namespace DravoZa.Api;

public sealed record AssetIpDto(
    int Id,
    int AssetId,
    string? AssetName,
    string Address,
    string AddressType,
    bool IsPrimary,
    string? Notes)
{
    public static AssetIpDto From(AssetIpAddress ip) => new(
        ip.Id,
        ip.ManagedAssetId,
        ip.ManagedAsset?.Name,
        ip.Address,
        ip.AddressType,
        ip.IsPrimary,
        ip.Notes);
}

public sealed record AssetIpWriteDto(
    int AssetId,
    string Address,
    string AddressType,
    bool IsPrimary,
    string? Notes);
