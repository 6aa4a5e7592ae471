namespace DravoZa.Models;

/// <summary>
/// Zero is Aes128, so an unset value gets the 128-bit key.
/// </summary>
public enum SnmpPrivacy
{
 // AES privacy protocols for SNMPv3 with 128, 192 and 256-bit keys.
 Aes128 = 0,
 Aes192 = 1,
 Aes256 = 2,
}
