namespace DravoZa.Models;

/// <summary>
/// Zero is AuthPriv, so an unset value asks for the strongest level; NoAuthNoPriv must be chosen
/// explicitly.
/// </summary>
public enum SnmpSecurityLevel
{
 /// <summary>Maximum protection — message integrity + confidentiality (encryption).</summary>
 AuthPriv = 0,
 /// <summary>Message integrity only — clear-text payload but the source can't be spoofed.</summary>
 AuthNoPriv = 1,
 /// <summary>No authentication and no privacy — collapses to SNMPv2c community semantics on the wire.</summary>
 NoAuthNoPriv = 2,
}
