namespace DravoZa.Models;

/// <summary>
/// Pairs like Superordinate and Subordinate express one link from each side; keep both ends
/// consistent. Explicit values keep stored kinds stable.
/// </summary>
public enum RelationshipKind
{
   DependsOn = 0,
   Hosts = 1,
   Runs = 2,
   Protects = 3,
   Owns = 4,
   // Parent / child rollup — containment chains
   // (Cluster → Host, Service Category → Service → Asset).
   Superordinate = 5,   // Parent (this contains X)
   Subordinate = 6,     // Child (this is contained by X)
   IntegratesWith = 7,
   Documents = 8,
   LocatedAt = 9,
   BusinessOwnedBy = 10,
   SupportedBy = 11,
   SubjectMatterExpert = 12,
   ConnectedTo = 13,
   HasMember = 14,      // Team → Contact member
   Contains = 15,       // generic container (Team contains Contact, Cluster contains Host)
}
