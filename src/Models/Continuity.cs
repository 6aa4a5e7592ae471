/*
 * Groups managed assets into failover sets and lists managed locations. A FailoverGroup owns
 * FailoverMember rows. Each row joins the group to one ManagedAsset and carries a Priority and a
 * Role, which is Active unless set. ManagedLocation is independent of both.
 */
using System.ComponentModel.DataAnnotations;

namespace DravoZa.Models;

public sealed class FailoverGroup
{
    public int Id { get; set; }
    [MaxLength(160)]
    public required string Name { get; set; }
    public FailoverMode Mode { get; set; } = FailoverMode.Unknown;
    [MaxLength(500)]
    public string? Notes { get; set; }

    public ICollection<FailoverMember> Members { get; set; } = new List<FailoverMember>();
}

/// <summary>
/// Has no Id property of its own; a member is identified only by the group and asset ids it joins.
/// </summary>
public sealed class FailoverMember
{
    public int FailoverGroupId { get; set; }
    public FailoverGroup FailoverGroup { get; set; } = null!;

    public int ManagedAssetId { get; set; }
    public ManagedAsset ManagedAsset { get; set; } = null!;

    public int Priority { get; set; }
    [MaxLength(40)]
    public string Role { get; set; } = "Active";
}

public sealed class ManagedLocation
{
    public int Id { get; set; }
    [MaxLength(120)]
    public required string Name { get; set; }
    [MaxLength(120)]
    public string? Region { get; set; }
    [MaxLength(80)]
    public string? LocationType { get; set; }
    [MaxLength(500)]
    public string? Notes { get; set; }
}
