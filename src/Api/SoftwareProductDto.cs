/*
 * Carries software products across the API: SoftwareProductDto mirrors an entity's id, name,
 * vendor and category for reads, and SoftwareProductWriteDto holds incoming values capped by
 * length attributes.
 */
using System.ComponentModel.DataAnnotations;
using DravoZa.Models;

namespace DravoZa.Api;

public sealed record SoftwareProductDto(int Id, [Required, StringLength(120)] string Name, string? Vendor, string? Category)
{
    public static SoftwareProductDto From(SoftwareProduct product) => new SoftwareProductDto(product.Id, product.Name, product.Vendor, product.Category);
}

public sealed record SoftwareProductWriteDto([Required, StringLength(120)] string Name, [StringLength(120)] string? Vendor, [StringLength(80)] string? Category);
