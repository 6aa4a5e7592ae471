/*
 * Carries a role's name, description and permissions text under length limits; only Name is
 * required.
 */
using System.ComponentModel.DataAnnotations;

namespace DravoZa.Api;

public sealed record SystemRoleWriteDto(
    [Required][MaxLength(100)] string Name,
    [MaxLength(500)] string? Description,
    [MaxLength(500)] string? Permissions);
