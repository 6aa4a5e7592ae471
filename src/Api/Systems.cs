/*
 * Defines the input for assigning a role to a user, and a user response record copied field by
 * field from SystemUser.
 */
using System.ComponentModel.DataAnnotations;
using DravoZa.Models;

namespace DravoZa.Api;

/// <summary>
/// SystemRoleId has no annotation, so any int, including zero or negative, passes these attributes.
/// </summary>
public sealed record SystemUserRoleWriteDto(
    [Required][MaxLength(200)] string UserName,
    int SystemRoleId);

public sealed record SystemUserDto(
    int Id,
    string UserName,
    string? DisplayName,
    string? Email,
    string Source,
    bool IsEnabled,
    DateTime CreatedAtUtc)
{
    /// <summary>
    /// Values are copied unchanged.
    /// </summary>
    public static SystemUserDto From(SystemUser user) => new(
        user.Id,
        user.UserName,
        user.DisplayName,
        user.Email,
        user.Source,
        user.IsEnabled,
        user.CreatedAtUtc);
}
