/*
 * Converts DNS record entities into an output shape that includes the owning asset's id and name,
 * and defines the input shape with length limits on the text fields.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.EntityFrameworkCore;
using DravoZa.Data;
using DravoZa.Models;

namespace DravoZa.Api;

public sealed record DnsRecordDto(
    int Id,
    int AssetIpAddressId,
    int? AssetId,
    string? AssetName,
    string Name,
    string RecordType,
    string? Zone,
    string? Notes)
{
    /// <summary>
    /// AssetId and AssetName are read through null-conditional navigation, so they come back null
    /// when the IP address or its asset is not loaded, rather than throwing.
    /// </summary>
    public static DnsRecordDto From(DnsRecord record) =>
        new(record.Id,
            record.AssetIpAddressId,
            record.AssetIpAddress?.ManagedAssetId,
            record.AssetIpAddress?.ManagedAsset?.Name,
            record.Name,
            record.RecordType,
            record.Zone,
            record.Notes);
}

public sealed record DnsRecordWriteDto(
    int AssetIpAddressId,
    [property: Required, StringLength(255, MinimumLength = 1)] string Name,
    [property: Required, StringLength(32, MinimumLength = 1)] string RecordType,
    [property: StringLength(255)] string? Zone,
    [property: StringLength(2048)] string? Notes);
