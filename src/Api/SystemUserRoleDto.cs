/*
 * Flattens a user-role link into a response record that also carries the linked role's name.
 */
using DravoZa.Models;

namespace DravoZa.Api;

public sealed record SystemUserRoleDto(
    int Id,
    string UserName,
    int SystemRoleId,
    string? RoleName)
{
    /// <summary>
    /// RoleName is null whenever SystemRole is null.
    /// </summary>
    public static SystemUserRoleDto From(SystemUserRole userRole) => new(
        userRole.Id,
        userRole.UserName,
        userRole.SystemRoleId,
        userRole.SystemRole?.Name);
}
