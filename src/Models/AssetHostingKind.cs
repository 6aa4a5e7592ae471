namespace DravoZa.Models;

/// <summary>
/// Zero is Unknown, so an unset or default value means no host context.
/// </summary>
public enum AssetHostingKind
{
 /// <summary>No host context — could not be determined, or the asset is a card in the registry only.</summary>
 Unknown = 0,
 Physical = 1,
 HyperV = 2,
 VMwareEsxi = 3,
 AzureCloud = 4,
 /// <summary>Other virtualisation product (VirtualBox, KVM, Xen without Windows, etc.).</summary>
 OtherVirtual = 5,
}
