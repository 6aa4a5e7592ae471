/*
 * Rewrites stored relationships from older kinds to the current ones in one in-memory pass, then
 * saves once. Each link goes through three independent rewrites: Team-to-Contact membership,
 * network adjacency and containment direction. Afterwards any links that share endpoints and kind
 * are reduced to the one with the lowest Id.
 */
using Microsoft.EntityFrameworkCore;
using DravoZa.Data;
using DravoZa.Models;

namespace DravoZa.Services;

public static class RelationshipTaxonomyMigrationService
{
    /// <summary>
    /// Normalizes legacy semantic links to the canonical inverse-backed vocabulary.
    /// </summary>
    public static async Task NormalizeAsync(IServiceProvider services)
    {
        await using var scope = services.CreateAsyncScope();
        var db = scope.ServiceProvider.GetRequiredService<CmdbDbContext>();
        // All links are loaded and tracked, so the in-place edits below are persisted by the
        // single SaveChangesAsync call at the end.
        var links = await db.ConfigurationRelationships.ToListAsync();
        var changed = false;

        foreach (var link in links)
        {
            // The rewrite needs all four conditions to match. The label check is case-insensitive,
            // so other support links from a team to a contact keep their kind.
            if (link.Kind == RelationshipKind.SupportedBy
                && link.SourceKind == EntityKind.Team
                && link.TargetKind == EntityKind.Contact
                && string.Equals(link.Label, "Team member", StringComparison.OrdinalIgnoreCase))
            {
                link.Kind = RelationshipKind.HasMember;
                changed = true;
            }

            // Either a label that starts with the neighbor prefix or discovery-scan evidence in
            // the notes is enough. A null label or null notes makes that comparison false instead
            // of throwing.
            if (link.Kind == RelationshipKind.IntegratesWith
                    && ((link.Label?.StartsWith("Observed network neighbor", StringComparison.OrdinalIgnoreCase) == true)
                        || (link.Notes?.Contains("Evidence: discovery scan", StringComparison.OrdinalIgnoreCase) == true)))
            {
                link.Kind = RelationshipKind.ConnectedTo;
                changed = true;
            }

            // Superordinate and Subordinate edges both become Contains edges.
            // Subordinate edges are flipped so both share one direction; the
            // resulting duplicates are removed below.
            if (link.Kind == RelationshipKind.Superordinate)
            {
                link.Kind = RelationshipKind.Contains;
                changed = true;
            }
            else if (link.Kind == RelationshipKind.Subordinate)
            {
                (link.SourceKind, link.TargetKind) = (link.TargetKind, link.SourceKind);
                (link.SourceId, link.TargetId) = (link.TargetId, link.SourceId);
                link.Kind = RelationshipKind.Contains;
                changed = true;
            }
        }

        // The grouping covers every loaded link, so duplicates that existed before this pass are
        // removed too. Label and Notes are not part of the key. For example, if link 4 is
        // Subordinate B→A and link 9 is Superordinate A→B, both become Contains A→B, and link 9 is
        // deleted.
        var duplicates = links
            .GroupBy(link => new { link.SourceKind, link.SourceId, link.TargetKind, link.TargetId, link.Kind })
            .SelectMany(group => group.OrderBy(link => link.Id).Skip(1))
            .ToList();
        if (duplicates.Count > 0)
        {
            db.ConfigurationRelationships.RemoveRange(duplicates);
            changed = true;
        }

        // The context saves only when a rewrite or a deletion actually happened.
        if (changed)
        {
            await db.SaveChangesAsync();
        }
    }
}
