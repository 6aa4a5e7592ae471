/*
 * Records teams and contacts and the links from each to managed assets. A Contact belongs to at
 * most one Team through the single TeamId. Both teams and contacts reach assets through AssetTeam
 * and AssetContact join records carrying a Role.
 */
using System.ComponentModel.DataAnnotations;

namespace DravoZa.Models;

public sealed class Team
{
    public int Id { get; set; }
    [MaxLength(160)]
    public required string Name { get; set; }
    [MaxLength(120)]
    public string? Function { get; set; }
    [MaxLength(180)]
    public string? Email { get; set; }
    [MaxLength(500)]
    public string? Notes { get; set; }

    public ICollection<AssetTeam> Assets { get; set; } = new List<AssetTeam>();
}

public sealed class Contact
{
    public int Id { get; set; }
    [MaxLength(160)]
    public required string Name { get; set; }
    [MaxLength(180)]
    public string? Email { get; set; }
    [MaxLength(80)]
    public string? Phone { get; set; }
    [MaxLength(120)]
    public string? Title { get; set; }
    /// <summary>
    /// Nullable, so a contact can exist without a team.
    /// </summary>
    public int? TeamId { get; set; }
    public Team? Team { get; set; }
    [MaxLength(500)]
    public string? Notes { get; set; }

    public ICollection<AssetContact> Assets { get; set; } = new List<AssetContact>();
}
