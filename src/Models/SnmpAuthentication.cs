namespace DravoZa.Models;

/// <summary>
/// Zero is Sha256, so an unset value gets the default HMAC.
/// </summary>
public enum SnmpAuthentication
{
 // Default is HMAC-SHA-256. SHA-1 stays available for legacy targets;
 // SHA-384 and SHA-512 cover agents that support longer HMACs.
 Sha256 = 0,
 Sha1 = 1,
 Sha384 = 2,
 Sha512 = 3,
}
