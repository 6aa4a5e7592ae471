/*
 * API shape of a contact, built from a Contact model via From.
 */
using DravoZa.Models;

namespace DravoZa.Api;

public sealed record ContactDto(
    int Id,
    string Name,
    string? Email,
    string? Phone,
    string? Title,
    int? TeamId,
    string? Notes)
{
    /// <summary>
    /// Copies all seven fields positionally, unchanged.
    /// </summary>
    public static ContactDto From(Contact contact) => new(
        contact.Id, contact.Name, contact.Email, contact.Phone, contact.Title, contact.TeamId, contact.Notes);
}
