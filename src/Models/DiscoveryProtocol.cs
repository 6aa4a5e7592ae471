namespace DravoZa.Models;

/// <summary>
/// Values are explicit integers; keep them fixed so stored values stay meaningful when members are
/// added.
/// </summary>
public enum DiscoveryProtocol
{
 Ssh = 0,
 Wmi = 1,
 WinRm = 2,
 /// <summary>SNMPv2c — community string in clear text. Equivalent visibility to v3 noAuthNoPriv.</summary>
 SnmpV2c = 3,
 /// <summary>SNMPv3 — USM with user, authentication and privacy options.</summary>
 SnmpV3 = 4,
}
