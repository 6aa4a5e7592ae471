using DravoZa.Models;

namespace DravoZa.Api;

/// <summary>
/// Stable string form of an entity key used by API relationship-map payloads,
/// written as "Kind:Id".
/// </summary>
public readonly record struct ApiEntityRef(EntityKind Kind, int Id)
{
    /// <summary>
    /// Returns null rather than throwing when the key is malformed; the kind name must match an
    /// EntityKind member and the rest must parse as an int.
    /// </summary>
    public static ApiEntityRef? Parse(string key)
    {
        // Limit of 2 keeps any further colons in the id part, so "Device:1:2" fails the int parse.
        var parts = key.Split(':', 2);
        return parts.Length == 2
            && Enum.TryParse<EntityKind>(parts[0], out var kind)
            && int.TryParse(parts[1], out var id)
                ? new ApiEntityRef(kind, id)
                : null;
    }
}

/// <summary>
/// Element shape consumed by Cytoscape.js: a group plus its data.
/// </summary>
public sealed record RelationshipMapElementDto(
    string Group,
    RelationshipMapDataDto Data);

public sealed record RelationshipMapDataDto(
    string Id,
    string Label,
    string Kind,
    string? Source = null,
    string? Target = null,
    string? Detail = null,
    string? Url = null,
    bool IsSeed = false);
