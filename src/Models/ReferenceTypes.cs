/*
 * Holds the SNMP security, authentication and privacy choices plus Windows and WinRM settings for
 * discovery. The two SNMP secret strings are kept apart in SnmpSecrets.
 */
namespace DravoZa.Models;

public sealed class DiscoveryCredentialOptions
{
    public SnmpSecurityLevel SecurityLevel { get; set; }
    public SnmpAuthentication Authentication { get; set; }
    public SnmpPrivacy Privacy { get; set; }
    public string Domain { get; set; } = "";
    public string ContextName { get; set; } = "";
    public WindowsAuthenticationPolicy WindowsAuthentication { get; set; }
    public bool WinRmUseSsl { get; set; }
}

public sealed class SnmpSecrets
{
    public string Authentication { get; set; } = "";
    public string Privacy { get; set; } = "";
}
