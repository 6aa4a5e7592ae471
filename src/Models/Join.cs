/*
 * Holds the link records that tie managed assets to applications, contacts and teams, plus two
 * general records keyed by entity kind and id. ApplicationAsset, AssetContact and AssetTeam each
 * join one asset to one other record with an optional Role. ConfigurationRelationship and
 * FieldVerification refer to any entity through an EntityKind and an integer id instead of an
 * object reference.
 */
using System.ComponentModel.DataAnnotations;

namespace DravoZa.Models;

public sealed class ApplicationAsset
{
    public int ManagedApplicationId { get; set; }
    public ManagedApplication ManagedApplication { get; set; } = null!;

    public int ManagedAssetId { get; set; }
    public ManagedAsset ManagedAsset { get; set; } = null!;

    [MaxLength(80)]
    public string? Role { get; set; }
}

public sealed class ConfigurationRelationship
{
    public int Id { get; set; }
    /// <summary>
    /// There are no navigation properties here. SourceId and TargetId only make sense together with
    /// their kinds, and nothing in this class checks that the referenced row exists.
    /// </summary>
    public EntityKind SourceKind { get; set; }
    public int SourceId { get; set; }
    public EntityKind TargetKind { get; set; }
    public int TargetId { get; set; }
    public RelationshipKind Kind { get; set; }
    [MaxLength(120)]
    public string? Label { get; set; }
    [MaxLength(500)]
    public string? Notes { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}

public sealed class FieldVerification
{
    public int Id { get; set; }
    public EntityKind EntityKind { get; set; }
    public int EntityId { get; set; }
    [MaxLength(80)]
    public required string FieldName { get; set; }
    [MaxLength(100)]
    public required string Source { get; set; }
    [MaxLength(160)]
    public required string ChangedBy { get; set; }
    public DateTime VerifiedAtUtc { get; set; } = DateTime.UtcNow;
}

public sealed class AssetContact
{
    public int ManagedAssetId { get; set; }
    public ManagedAsset ManagedAsset { get; set; } = null!;

    public int ContactId { get; set; }
    public Contact Contact { get; set; } = null!;

    [MaxLength(80)]
    public string? Role { get; set; }
}

public sealed class AssetTeam
{
    public int ManagedAssetId { get; set; }
    public ManagedAsset ManagedAsset { get; set; } = null!;

    public int TeamId { get; set; }
    public Team Team { get; set; } = null!;

    [MaxLength(80)]
    public string? Role { get; set; }
}
