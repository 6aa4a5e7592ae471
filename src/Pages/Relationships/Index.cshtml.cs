/*
 * Serves the relationship graph page: it loads all configuration relationships, narrows them by
 * kind, by distance from an optional seed entity and by node kind, then caps the number of nodes.
 * The surviving relationships become edges, and their endpoints become nodes named through
 * EntityLookup. The result is a single list of elements with the group names "nodes" and "edges".
 * Filters run in a fixed order: the depth search sees every relationship of the allowed kinds,
 * before node kinds are applied.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using DravoZa.Data;
using DravoZa.Models;

namespace DravoZa.Pages.Relationships;

public class RelationshipGraphModel(CmdbDbContext db) : PageModel
{
    public IReadOnlyList<GraphElement> Elements { get; private set; } = [];
    public IReadOnlyList<EntityChoice> EntityChoices { get; private set; } = [];
    /// <summary>
    /// Names of the bound relationship kinds, kept as strings for the page to mark selected
    /// options.
    /// </summary>
    public IReadOnlyList<string> SelectedRelationshipKinds { get; private set; } = [];
    [BindProperty(SupportsGet = true)] public string? Seed { get; set; }
    [BindProperty(SupportsGet = true)] public int Depth { get; set; } = 2;
    [BindProperty(SupportsGet = true)] public int MaxNodes { get; set; } = 35;
    [BindProperty(SupportsGet = true)] public List<RelationshipKind> Kinds { get; set; } = [];
    [BindProperty(SupportsGet = true)] public List<EntityKind> NodeKinds { get; set; } = [];
    /// <summary>
    /// The two flags decide whether a filter applies at all. With a flag false, its list is
    /// ignored. With RelationshipFilterActive true and Kinds empty, every relationship is dropped.
    /// </summary>
    [BindProperty(SupportsGet = true)] public bool NodeFilterActive { get; set; }
    [BindProperty(SupportsGet = true)] public bool RelationshipFilterActive { get; set; }

    public async Task OnGetAsync()
    {
        // Out-of-range query values are pulled into bounds instead of rejected, for example Depth
        // 0 becomes 1 and MaxNodes 1000 becomes 500.
        Depth = Math.Clamp(Depth, 1, 6);
        MaxNodes = Math.Clamp(MaxNodes, 10, 500);
        EntityChoices = await EntityChoice.BuildAsync(db);
        SelectedRelationshipKinds = Kinds.Select(item => item.ToString()).ToList();
        // An inactive node filter means every entity kind is allowed, so the checks below never
        // drop anything.
        if (!NodeFilterActive) NodeKinds = [.. Enum.GetValues<EntityKind>()];

        var lookup = await EntityLookup.BuildAsync(db, EntityChoices);
        var relationships = await db.ConfigurationRelationships.OrderBy(item => item.Kind).ToListAsync();
        if (RelationshipFilterActive) relationships = relationships.Where(item => Kinds.Contains(item.Kind)).ToList();
        // A missing or malformed Seed parses to null and the whole graph is shown, not a
        // neighbourhood.
        var seedReference = EntityRef.Parse(Seed ?? string.Empty);
        if (seedReference is not null) relationships = FilterByDepth(relationships, seedReference.Value, Depth);
        // Both endpoints must be of an allowed kind, so an edge into a hidden kind is removed
        // rather than left dangling.
        relationships = relationships.Where(item => NodeKinds.Contains(item.SourceKind) && NodeKinds.Contains(item.TargetKind)).ToList();
        relationships = LimitRelationships(relationships, MaxNodes, seedReference);

        // DistinctBy keeps the first node per id, so an entity touched by several edges appears
        // once.
        var nodes = relationships.SelectMany(item => new[]
        {
            CreateNode(item.SourceKind, item.SourceId, lookup, seedReference),
            CreateNode(item.TargetKind, item.TargetId, lookup, seedReference)
        }).DistinctBy(item => item.Data.Id).ToList();

        // A seed with no remaining edges is still shown as a lone node, as long as its kind is
        // allowed.
        if (seedReference is not null && NodeKinds.Contains(seedReference.Value.Kind) && relationships.Count == 0)
            nodes.Add(CreateNode(seedReference.Value.Kind, seedReference.Value.Id, lookup, seedReference));
        // Without a seed, free slots are filled with unconnected entities in EntityChoices order
        // until MaxNodes is reached.
        if (seedReference is null && nodes.Count < MaxNodes)
        {
            foreach (var choice in EntityChoices.Where(choice => NodeKinds.Contains(choice.Kind) && nodes.All(existing => existing.Data.Id != NodeId(choice.Kind, choice.Id))).Take(MaxNodes - nodes.Count))
                nodes.Add(CreateNode(choice.Kind, choice.Id, lookup, seedReference));
        }

        // Both Label and Kind of an edge carry the catalog label of the relationship kind. The
        // relationship's own free-text label goes into Detail.
        var edges = relationships.Select(item => new GraphElement("edges", new GraphData(
            $"relationship-{item.Id}", RelationshipCatalog.Label(item.Kind), RelationshipCatalog.Label(item.Kind),
            NodeId(item.SourceKind, item.SourceId), NodeId(item.TargetKind, item.TargetId), item.Label)));
        Elements = nodes.Concat(edges).ToList();
    }

    /// <summary>
    /// Greedily accepts relationships in the given order while the set of distinct endpoints, seed
    /// included, stays within maxNodes. For example, with maxNodes 10 and 9 nodes held, an edge
    /// bringing two new nodes (11) is skipped, but a later one bringing one new node (10) is kept.
    /// An edge between nodes already held is always kept.
    /// </summary>
    private static List<ConfigurationRelationship> LimitRelationships(IEnumerable<ConfigurationRelationship> relationships, int maxNodes, EntityRef? seed)
    {
        var result = new List<ConfigurationRelationship>();
        var nodes = new HashSet<EntityRef>();
        if (seed is not null) nodes.Add(seed.Value);
        foreach (var relationship in relationships)
        {
            var source = new EntityRef(relationship.SourceKind, relationship.SourceId);
            var target = new EntityRef(relationship.TargetKind, relationship.TargetId);
            var additionalNodes = (nodes.Contains(source) ? 0 : 1) + (nodes.Contains(target) ? 0 : 1);
            if (nodes.Count + additionalNodes > maxNodes) continue;
            result.Add(relationship); nodes.Add(source); nodes.Add(target);
        }
        return result;
    }

    /// <summary>
    /// Breadth-first search from the seed, treating edges as undirected. Each relationship of a
    /// node expanded at a level below maxDepth is kept, so Depth 1 keeps the edges touching the
    /// seed and Depth 2 adds the edges of its direct neighbours. A seed with no edges yields an
    /// empty list.
    /// </summary>
    private static List<ConfigurationRelationship> FilterByDepth(IReadOnlyList<ConfigurationRelationship> relationships, EntityRef seed, int maxDepth)
    {
        var adjacency = relationships
            .SelectMany(item => new[] { (Node: new EntityRef(item.SourceKind, item.SourceId), Relationship: item), (Node: new EntityRef(item.TargetKind, item.TargetId), Relationship: item) })
            .GroupBy(item => item.Node).ToDictionary(group => group.Key, group => group.Select(item => item.Relationship).ToList());
        var visited = new HashSet<EntityRef> { seed };
        // Keyed by relationship id, because the same edge is reached from both of its endpoints.
        var result = new Dictionary<int, ConfigurationRelationship>();
        var queue = new Queue<(EntityRef Node, int Level)>();
        queue.Enqueue((seed, 0));
        while (queue.Count > 0)
        {
            var current = queue.Dequeue();
            if (current.Level >= maxDepth || !adjacency.TryGetValue(current.Node, out var items)) continue;
            foreach (var item in items)
            {
                result.TryAdd(item.Id, item);
                var source = new EntityRef(item.SourceKind, item.SourceId);
                // Picks the endpoint opposite the current node. For a self-loop, that is the
                // current node itself, which is already visited.
                var target = source == current.Node ? new EntityRef(item.TargetKind, item.TargetId) : source;
                if (visited.Add(target)) queue.Enqueue((target, current.Level + 1));
            }
        }
        return [.. result.Values];
    }

    private static GraphElement CreateNode(EntityKind kind, int id, EntityLookup lookup, EntityRef? seed) => new("nodes", new GraphData(
        NodeId(kind, id), lookup.NameFor(kind, id), kind.ToString(), Detail: lookup.DetailFor(kind, id), Url: lookup.UrlFor(kind, id),
        IsSeed: seed == new EntityRef(kind, id)));
    /// <summary>
    /// Graph ids use a hyphen, for example "Asset-12", unlike the colon form of EntityChoice.Key.
    /// The two formats are not interchangeable.
    /// </summary>
    private static string NodeId(EntityKind kind, int id) => $"{kind}-{id}";
}

public sealed record GraphElement(string Group, GraphData Data);
/// <summary>
/// One shape serves both groups. Nodes fill Detail, Url and IsSeed. Edges fill Source and Target
/// with node ids and put the relationship label in Detail.
/// </summary>
public sealed record GraphData(string Id, string Label, string Kind, string? Source = null, string? Target = null, string? Detail = null, string? Url = null, bool IsSeed = false);
