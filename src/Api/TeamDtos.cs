/*
 * TeamDto mirrors a Team model, and TeamWriteDto carries the same fields without Id.
 */
using DravoZa.Models;

namespace DravoZa.Api;

public sealed record TeamDto(
    int Id,
    string Name,
    string? Function,
    string? Email,
    string? Notes)
{
    /// <summary>
    /// Copies all five fields in order, unchanged.
    /// </summary>
    public static TeamDto From(Team team) => new(team.Id, team.Name, team.Function, team.Email, team.Notes);
}

public sealed record TeamWriteDto(
    string Name,
    string? Function,
    string? Email,
    string? Notes);
