/*
 * Turns failover groups into an output shape with each member flattened to ids, role and priority;
 * the input shape covers only name, mode and notes.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.EntityFrameworkCore;
using DravoZa.Data;
using DravoZa.Models;

namespace DravoZa.Api;

public sealed record FailoverGroupDto(
    int Id,
    string Name,
    FailoverMode Mode,
    string? Notes,
    IReadOnlyList<FailoverMemberDto> Members)
{
    /// <summary>
    /// Members is enumerated without a null check, and ToList turns the projection into a finished
    /// list the record keeps.
    /// </summary>
    public static FailoverGroupDto From(FailoverGroup group) => new(
        group.Id,
        group.Name,
        group.Mode,
        group.Notes,
        group.Members.Select(member => new FailoverMemberDto(
            member.FailoverGroupId,
            member.ManagedAssetId,
            member.Role,
            member.Priority)).ToList());
}

/// <summary>
/// EnumDataType validation rejects Mode values that are not defined FailoverMode members.
/// </summary>
public sealed record FailoverGroupWriteDto(
    [property: Required, StringLength(255, MinimumLength = 1)] string Name,
    [property: EnumDataType(typeof(FailoverMode))] FailoverMode Mode,
    [property: StringLength(2048)] string? Notes);

public sealed record FailoverMemberDto(
    int FailoverGroupId,
    int AssetId,
    string Role,
    int Priority);
