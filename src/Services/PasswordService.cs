using Microsoft.AspNetCore.Identity;
using DravoZa.Models;

namespace DravoZa.Services;

/// <summary>Hashes and checks local account passwords, and holds the password policy.</summary>
public sealed class PasswordService
{
    private readonly PasswordHasher<SystemUser> _hasher = new();

    public string Hash(string password) => _hasher.HashPassword(null!, password);

    /// <summary>True when the password matches the stored hash.</summary>
    public bool Verify(string passwordHash, string password) =>
        _hasher.VerifyHashedPassword(null!, passwordHash, password) != PasswordVerificationResult.Failed;

    /// <summary>Returns the reason a password breaks the policy, or null when it passes.</summary>
    public static string? ValidatePolicy(string password) =>
        password.Length < 12 ? "Passwords must be at least 12 characters long." : null;
}
