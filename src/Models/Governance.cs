/*
 * Holds the records for audit entries, roles, user accounts, role assignments and saved report
 * definitions. Roles reach users through SystemUserRole, which stores the user name as text rather
 * than a SystemUser id. The two therefore meet only by matching UserName values. Audit entries and
 * saved reports likewise name users by string, not by reference.
 */
using System.ComponentModel.DataAnnotations;

namespace DravoZa.Models;

public sealed class AuditLog
{
    public int Id { get; set; }
    [MaxLength(160)]
    public required string ChangedBy { get; set; }
    [MaxLength(120)]
    public required string EntityName { get; set; }
    [MaxLength(120)]
    public string? EntityKey { get; set; }
    [MaxLength(40)]
    public required string Action { get; set; }
    [MaxLength(2000)]
    public required string Description { get; set; }
    /// <summary>
    /// Set by the initialiser when the object is constructed, so it holds the instance's creation
    /// time unless a caller overwrites it.
    /// </summary>
    public DateTime ChangedAtUtc { get; set; } = DateTime.UtcNow;
}

public sealed class SystemRole
{
    public int Id { get; set; }
    [MaxLength(120)]
    public required string Name { get; set; }
    [MaxLength(500)]
    public string? Description { get; set; }
    public bool IsBuiltIn { get; set; }
    [MaxLength(1000)]
    public string Permissions { get; set; } = "";

    public ICollection<SystemUserRole> Users { get; set; } = new List<SystemUserRole>();
}

public sealed class SystemUser
{
    public int Id { get; set; }
    [MaxLength(180)]
    public required string UserName { get; set; }
    [MaxLength(180)]
    public string? DisplayName { get; set; }
    [MaxLength(180)]
    public string? Email { get; set; }
    [MaxLength(40)]
    public string Source { get; set; } = "Local";
    [MaxLength(500)]
    public string? PasswordHash { get; set; }
    public bool IsEnabled { get; set; } = true;
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}

public sealed class SystemUserRole
{
    public int Id { get; set; }
    /// <summary>
    /// Has no reference to SystemUser; it matches SystemUser.UserName by value, and both are capped
    /// at 180 characters.
    /// </summary>
    [MaxLength(180)]
    public required string UserName { get; set; }
    public int SystemRoleId { get; set; }
    public SystemRole SystemRole { get; set; } = null!;
}

public sealed class SavedCustomReport
{
    public int Id { get; set; }
    [MaxLength(160)]
    public required string Name { get; set; }
    [MaxLength(40)]
    public string Entity { get; set; } = "Assets";
    [MaxLength(1000)]
    public string Fields { get; set; } = "Name";
    [MaxLength(180)]
    public required string OwnerUserName { get; set; }
    public bool IsGlobal { get; set; }
    [MaxLength(80)]
    public string? GroupBy { get; set; }
    [MaxLength(32000)]
    public string? LayoutJson { get; set; }
    /// <summary>
    /// Like ChangedAtUtc above, filled with the construction time by default.
    /// </summary>
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}
