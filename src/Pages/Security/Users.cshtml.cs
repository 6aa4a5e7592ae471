/*
 * Razor page model for administering system users: creating local password accounts, enabling or
 * disabling and deleting users, and importing users from Entra. Successful changes save and
 * redirect. Validation failures and Entra actions reload the lists through LoadAsync and render
 * the page directly, because StatusMessage is a plain property that a redirect would lose. The
 * built-in admin account is shielded from toggling and deletion. Entra import fetches the
 * directory list again and keeps only the users whose principal names were posted as selected.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using DravoZa.Data;
using DravoZa.Models;
using DravoZa.Services;

namespace DravoZa.Pages.Security;

[Authorize(Policy = "Administration")]
public class UsersModel : PageModel
{
    private readonly CmdbDbContext _db;
    private readonly PasswordService _passwords;
    private readonly EntraUserDirectoryService _entra;

    public UsersModel(CmdbDbContext db, PasswordService passwords, EntraUserDirectoryService entra)
    {
        _db = db; _passwords = passwords; _entra = entra;
        Users = []; Roles = []; EntraUsers = []; NewUser = new(); SelectedEntraUsers = [];
    }

    public IReadOnlyList<SystemUser> Users { get; private set; }
    public IReadOnlyList<SystemRole> Roles { get; private set; }
    public IReadOnlyList<EntraUser> EntraUsers { get; private set; }
    public string? StatusMessage { get; private set; }
    [BindProperty] public UserInput NewUser { get; set; }
    [BindProperty] public List<string> SelectedEntraUsers { get; set; }

    public async Task OnGetAsync() => await LoadAsync();

    public async Task<IActionResult> OnPostAddLocalAsync()
    {
        // Clean maps whitespace-only input to null, so a name like "  " fails the required check.
        var userName = Clean(NewUser.UserName);
        if (userName is null || string.IsNullOrWhiteSpace(NewUser.Password))
        {
            StatusMessage = "User name and password are required.";
            await LoadAsync();
            return Page();
        }

        // ValidatePolicy returns null for an acceptable password, otherwise the message to
        // display.
        var passwordPolicyError = PasswordService.ValidatePolicy(NewUser.Password);
        if (passwordPolicyError is not null)
        {
            StatusMessage = passwordPolicyError;
            await LoadAsync();
            return Page();
        }

        var normalizedUserName = userName.ToUpperInvariant();
        // Both sides are compared upper-cased, so "alice" is rejected when "Alice" already exists.
        if (await _db.SystemUsers.AnyAsync(user => user.UserName.ToUpper() == normalizedUserName))
        {
            StatusMessage = $"User '{userName}' already exists.";
            await LoadAsync();
            return Page();
        }

        _db.SystemUsers.Add(new SystemUser
        {
            UserName = userName,
            DisplayName = Clean(NewUser.DisplayName) ?? userName,
            Email = Clean(NewUser.Email),
            Source = "Local",
            IsEnabled = true,
            PasswordHash = _passwords.Hash(NewUser.Password)
        });
        await _db.SaveChangesAsync();
        return RedirectToPage();
    }

    public async Task<IActionResult> OnPostToggleAsync(int id)
    {
        var user = await _db.SystemUsers.FindAsync(id);
        if (user is null) return NotFound();
        // Protection needs both the name "admin" (any case) and Source "BuiltIn"; a Local account
        // named admin can still be toggled.
        if (user.UserName.Equals("admin", StringComparison.OrdinalIgnoreCase) && user.Source == "BuiltIn")
        {
            StatusMessage = "The built-in admin account cannot be disabled.";
            await LoadAsync();
            return Page();
        }
        user.IsEnabled = !user.IsEnabled;
        await _db.SaveChangesAsync();
        return RedirectToPage();
    }

    public async Task<IActionResult> OnPostDeleteAsync(int id)
    {
        var user = await _db.SystemUsers.FindAsync(id);
        if (user is null) return NotFound();
        if (user.UserName.Equals("admin", StringComparison.OrdinalIgnoreCase) && user.Source == "BuiltIn")
        {
            StatusMessage = "The built-in admin account cannot be deleted.";
            await LoadAsync();
            return Page();
        }

        _db.SystemUsers.Remove(user);
        // Role assignments are keyed by user name, not id, and are removed in the same
        // SaveChangesAsync as the user.
        var roleAssignments = await _db.SystemUserRoles.Where(role => role.UserName == user.UserName).ToListAsync();
        _db.SystemUserRoles.RemoveRange(roleAssignments);
        await _db.SaveChangesAsync();
        return RedirectToPage();
    }

    public async Task<IActionResult> OnPostLoadEntraAsync()
    {
        await LoadAsync(loadEntra: true);
        return Page();
    }

    public async Task<IActionResult> OnPostImportEntraAsync()
    {
        var result = await _entra.GetUsersAsync();
        if (!string.IsNullOrWhiteSpace(result.ErrorMessage))
        {
            StatusMessage = result.ErrorMessage;
            await LoadAsync();
            return Page();
        }

        var imported = 0;
        // Posted names are checked against the freshly fetched directory list, so a selection that
        // Entra no longer returns is skipped.
        foreach (var selectedUser in result.Users.Where(user => SelectedEntraUsers.Contains(user.UserPrincipalName)))
        {
            // An existing row with the same name is updated in place: it becomes an Entra user and
            // its local password hash is cleared. Only newly added rows raise the imported count,
            // so "0 Entra users imported" can still mean rows were updated.
            var user = await _db.SystemUsers.FirstOrDefaultAsync(item => item.UserName == selectedUser.UserPrincipalName);
            if (user is null)
            {
                user = new SystemUser { UserName = selectedUser.UserPrincipalName };
                _db.SystemUsers.Add(user);
                imported++;
            }
            user.DisplayName = selectedUser.DisplayName;
            user.Email = selectedUser.Email;
            user.Source = "Entra";
            user.IsEnabled = selectedUser.IsEnabled;
            user.PasswordHash = null;
        }
        await _db.SaveChangesAsync();
        StatusMessage = $"{imported} Entra users imported.";
        await LoadAsync();
        return Page();
    }

    private async Task LoadAsync(bool loadEntra = false)
    {
        // Users are grouped by Source, then sorted by display name, falling back to user name.
        Users = await _db.SystemUsers.OrderBy(user => user.Source).ThenBy(user => user.DisplayName ?? user.UserName).ToListAsync();
        Roles = await _db.SystemRoles.OrderBy(role => role.Name).ToListAsync();
        if (loadEntra)
        {
            var result = await _entra.GetUsersAsync();
            EntraUsers = result.Users;
            // A null ErrorMessage yields the count instead, e.g. "12 Entra users loaded."
            StatusMessage = result.ErrorMessage ?? $"{result.Users.Count} Entra users loaded.";
        }
    }

    private static string? Clean(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}

/// <summary>
/// Form model bound to NewUser; every field is nullable, so an absent form value binds as null and
/// is checked in OnPostAddLocalAsync.
/// </summary>
public sealed class UserInput
{
    public string? UserName { get; set; }
    public string? DisplayName { get; set; }
    public string? Email { get; set; }
    public string? Password { get; set; }
}
