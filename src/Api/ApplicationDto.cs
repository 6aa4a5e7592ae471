/*
 * Maps managed applications to and from the API: ApplicationDto copies an entity's stored fields
 * out for reads, and ApplicationWriteDto carries client input, with length limits declared as
 * data-annotation attributes, onto an existing entity through ApplyTo.
 */
using System.ComponentModel.DataAnnotations;
using DravoZa.Models;

namespace DravoZa.Api;

public sealed record ApplicationDto(int Id, [Required, StringLength(160)] string Name, string? Portfolio, string? BusinessOwner, string? TechnicalOwner, string? Tier, string? Notes)
{
    public static ApplicationDto From(ManagedApplication application) => new ApplicationDto(application.Id, application.Name, application.Portfolio, application.BusinessOwner, application.TechnicalOwner, application.Tier, application.Notes);
}

public sealed record ApplicationWriteDto([Required, StringLength(160)] string Name, [StringLength(120)] string? Portfolio, [StringLength(120)] string? BusinessOwner, [StringLength(120)] string? TechnicalOwner, [StringLength(80)] string? Tier, [StringLength(1500)] string? Notes)
{
    public void ApplyTo(ManagedApplication application)
    {
        application.Name = Name.Trim();
        application.Portfolio = Clean(Portfolio);
        application.BusinessOwner = Clean(BusinessOwner);
        application.TechnicalOwner = Clean(TechnicalOwner);
        application.Tier = Clean(Tier);
        application.Notes = Clean(Notes);
    }

    /// <summary>
    /// Null or whitespace-only input becomes null, so a blank optional field clears the stored
    /// value; otherwise the value is trimmed, for example "  Core " is stored as "Core".
    /// </summary>
    private static string? Clean(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
