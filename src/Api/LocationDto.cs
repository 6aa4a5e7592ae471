/*
 * Carries managed locations between the API and the model: LocationDto copies an entity's id,
 * name, region, type and notes for reads, while LocationWriteDto holds client input with per-field
 * length limits.
 */
using System.ComponentModel.DataAnnotations;
using DravoZa.Models;

namespace DravoZa.Api;

public sealed record LocationDto(int Id, [Required, StringLength(120)] string Name, string? Region, string? LocationType, string? Notes)
{
    public static LocationDto From(ManagedLocation location) => new LocationDto(location.Id, location.Name, location.Region, location.LocationType, location.Notes);
}

public sealed record LocationWriteDto([Required, StringLength(120)] string Name, [StringLength(120)] string? Region, [StringLength(80)] string? LocationType, [StringLength(1000)] string? Notes);
