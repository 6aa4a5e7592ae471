/*
 * Declares API records for authentication settings and system roles; roles are built from the
 * SystemRole model through a field-copying factory.
 */
using DravoZa.Models;

namespace DravoZa.Api;

public sealed record AuthSettingsDto(
    string Mode,
    bool EntraEnabled,
    string? TenantId,
    string? ClientId,
    bool HasClientSecret,
    string CallbackPath);

public sealed record SystemRoleDto(
    int Id,
    string Name,
    string Description,
    string Permissions,
    bool IsBuiltIn)
{
    /// <summary>
    /// Copies fields positionally, so adding a record parameter means updating this constructor
    /// call.
    /// </summary>
    public static SystemRoleDto From(SystemRole role) => new(
        role.Id, role.Name, role.Description, role.Permissions, role.IsBuiltIn);
}
