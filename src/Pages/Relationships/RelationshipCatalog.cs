/*
 * Turns each relationship kind into the readable label shown for it. Superordinate and Subordinate
 * read as "Parent of" and "Child of", and a kind without its own arm falls back to its enum name.
 */
using DravoZa.Models;

namespace DravoZa.Pages.Relationships;

/// <summary>
/// Holds no state, so Label can be called from any page without setup; a kind added to
/// RelationshipKind shows its raw name until an arm is added here.
/// </summary>
public static class RelationshipCatalog
{
    /// <summary>The readable label of a relationship kind, e.g. DependsOn gives "Depends on".</summary>
    public static string Label(RelationshipKind kind) => kind switch
    {
        RelationshipKind.DependsOn => "Depends on",
        RelationshipKind.Hosts => "Hosts",
        RelationshipKind.Runs => "Runs",
        RelationshipKind.Protects => "Protects",
        RelationshipKind.Owns => "Owns",
        RelationshipKind.Superordinate => "Parent of",
        RelationshipKind.Subordinate => "Child of",
        RelationshipKind.IntegratesWith => "Integrates with",
        RelationshipKind.Documents => "Documents",
        RelationshipKind.LocatedAt => "Located at",
        RelationshipKind.BusinessOwnedBy => "Business owned by",
        RelationshipKind.SupportedBy => "Supported by",
        RelationshipKind.SubjectMatterExpert => "Subject matter expert",
        RelationshipKind.ConnectedTo => "Connected to",
        RelationshipKind.HasMember => "Has member",
        RelationshipKind.Contains => "Contains",
        _ => kind.ToString()
    };
}
