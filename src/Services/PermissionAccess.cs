using Microsoft.EntityFrameworkCore;
using DravoZa.Data;

namespace DravoZa.Services;

/// <summary>
/// The signed-in user's permissions, read once a request from the roles assigned to their user
/// name. A role's Permissions text is a comma-separated list where "*" grants every permission;
/// a name that is or contains "Denied" is never granted, and an anonymous user holds nothing.
/// </summary>
public sealed class PermissionAccess(IHttpContextAccessor httpContextAccessor, CmdbDbContext db)
{
    private HashSet<string>? _granted;

    public bool Can(string permission)
    {
        if (permission.Contains("Denied", StringComparison.OrdinalIgnoreCase)) return false;
        _granted ??= Load();
        return _granted.Contains("*") || _granted.Contains(permission);
    }

    public bool CanAll(IEnumerable<string> permissions) => permissions.All(Can);

    private HashSet<string> Load()
    {
        var user = httpContextAccessor.HttpContext?.User.Identity;
        if (user?.IsAuthenticated != true || user.Name is null) return [];
        return db.SystemUserRoles.AsNoTracking()
            .Where(link => link.UserName == user.Name)
            .Select(link => link.SystemRole.Permissions)
            .AsEnumerable()
            .SelectMany(permissions => permissions.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
    }
}
