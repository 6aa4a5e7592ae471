/*
 * Checks a posted name and password against SystemUsers through PasswordService and, on success,
 * signs in with a cookie that carries one name claim. Audit logs and the Administration policy
 * later read that claim as the user's name.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using DravoZa.Data;
using DravoZa.Services;

namespace DravoZa.Pages.Account;

/// <summary>
/// Signs a local account in with its user name and password; unknown, disabled and
/// password-less accounts and wrong passwords are refused with a message.
/// </summary>
public class LoginModel(CmdbDbContext db, PasswordService passwords) : PageModel
{
    [BindProperty] public string? UserName { get; set; }
    [BindProperty] public string? Password { get; set; }
    [BindProperty(SupportsGet = true)] public string? ReturnUrl { get; set; }
    public string? ErrorMessage { get; private set; }

    public void OnGet() { }

    public async Task<IActionResult> OnPostAsync()
    {
        var user = await db.SystemUsers.FirstOrDefaultAsync(item => item.UserName == UserName);
        // The password is checked before the enabled flag. A disabled account is therefore
        // reported as disabled only when the right password is given; otherwise it gets the same
        // message as an unknown name.
        if (user is null || user.PasswordHash is null || !passwords.Verify(user.PasswordHash, Password ?? ""))
            ErrorMessage = "The user name or password is not correct.";
        else if (!user.IsEnabled)
            ErrorMessage = "This account is disabled.";
        // With a message set, the page is shown again and no cookie is issued.
        if (ErrorMessage is not null) return Page();

        // No message means the user was found and passed both checks, so the null-forgiving user!
        // holds here.
        var identity = new ClaimsIdentity([new Claim(ClaimTypes.Name, user!.UserName)], CookieAuthenticationDefaults.AuthenticationScheme);
        await HttpContext.SignInAsync(new ClaimsPrincipal(identity));
        // A missing or non-local return address falls back to the site root.
        return LocalRedirect(Url.IsLocalUrl(ReturnUrl) ? ReturnUrl : "/");
    }
}
