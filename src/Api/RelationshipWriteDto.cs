/*
 * Input for a typed link from a source entity to a target entity.
 */
using DravoZa.Models;

namespace DravoZa.Api;

public sealed record RelationshipWriteDto(
    EntityKind SourceKind, int SourceId,
    EntityKind TargetKind, int TargetId,
    RelationshipKind Kind,
    string? Label,
    string? Notes);
