namespace DravoZa.Models;

/// <summary>
/// Zero is KerberosOnly, so NTLM is used only when set explicitly.
/// </summary>
public enum WindowsAuthenticationPolicy
{
 // Default is KerberosOnly. AllowNtlmFallback can be chosen per asset
 // when a legacy host needs NTLM.
 KerberosOnly = 0,
 AllowNtlmFallback = 1,
}
