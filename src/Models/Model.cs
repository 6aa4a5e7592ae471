/*
 * Entity classes for an asset inventory: ManagedAsset is the root record, and its collections hold
 * child rows that point back to it through a ManagedAssetId and a ManagedAsset navigation.
 * AssetDiscoveryCredential pairs an asset with a DiscoveryCredential and records when that pairing
 * last succeeded, while the network interface and hardware component rows keep observed details
 * with their own observation times. MaxLength attributes cap each string's length for validation
 * and schema mapping.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DravoZa.Models;

public sealed class ManagedAsset
{
    public int Id { get; set; }
    /// <summary>
    /// Because Name is required, every object initializer that creates an asset must set it, or the
    /// code does not compile.
    /// </summary>
    [MaxLength(160)] public required string Name { get; set; }
    public SystemKind Kind { get; set; }
    public EnvironmentKind Environment { get; set; }
    [MaxLength(80)] public string TypeName { get; set; }
    [MaxLength(80)] public string EnvironmentName { get; set; }
    [MaxLength(120)] public string Owner { get; set; }
    [MaxLength(120)] public string SupportOwner { get; set; }
    [MaxLength(120)] public string SubjectMatterExpert { get; set; }
    [MaxLength(120)] public string Location { get; set; }
    [MaxLength(80)] public string Hostname { get; set; }
    [MaxLength(180)] public string OperatingSystem { get; set; }
    [MaxLength(80)] public string IpAddress { get; set; }
    public AssetHostingKind HostingKind { get; set; }
    [MaxLength(120)] public string VirtualHostName { get; set; }
    [MaxLength(120)] public string VirtualPlatform { get; set; }
    [MaxLength(220)] public string CloudResourceId { get; set; }
    [MaxLength(120)] public string Datacenter { get; set; }
    [MaxLength(80)] public string Rack { get; set; }
    [MaxLength(80)] public string RackPosition { get; set; }
    [MaxLength(120)] public string SerialNumber { get; set; }
    [MaxLength(80)] public string Criticality { get; set; }
    [MaxLength(120)] public string Vendor { get; set; }
    [MaxLength(120)] public string Model { get; set; }
    [MaxLength(120)] public string FirmwareVersion { get; set; }
    [MaxLength(120)] public string FirmwareBaseline { get; set; }
    [MaxLength(80)] public string LifecycleStatus { get; set; }
    public DateOnly? SupportEndDate { get; set; }
    [MaxLength(500)] public string Notes { get; set; }
    /// <summary>
    /// Each collection starts empty rather than null, so code can add to or enumerate a freshly
    /// built asset's children without a null check.
    /// </summary>
    public ICollection<ApplicationAsset> Applications { get; set; } = [];
    public ICollection<SoftwareInstallation> SoftwareInstallations { get; set; } = [];
    public ICollection<CertificateDeployment> CertificateDeployments { get; set; } = [];
    public ICollection<AssetTeam> Teams { get; set; } = [];
    public ICollection<AssetContact> Contacts { get; set; } = [];
    public ICollection<AssetIpAddress> IpAddresses { get; set; } = [];
    public ICollection<FailoverMember> FailoverMemberships { get; set; } = [];
    public ICollection<AssetPort> Ports { get; set; } = [];
    public ICollection<AssetNetworkInterface> NetworkInterfaces { get; set; } = [];
    public ICollection<AssetHardwareComponent> HardwareComponents { get; set; } = [];
    public ICollection<AssetDiscoveryCredential> DiscoveryCredentials { get; set; } = [];
}

/// <summary>
/// This class has no Id of its own; each row is identified only by the asset and credential ids it
/// pairs.
/// </summary>
public sealed class AssetDiscoveryCredential
{
    public int ManagedAssetId { get; set; }
    /// <summary>
    /// The null! initializer only silences nullable warnings, so this property still reads as null
    /// until the related entity is assigned or loaded.
    /// </summary>
    public ManagedAsset ManagedAsset { get; set; } = null!;
    public int DiscoveryCredentialId { get; set; }
    public DiscoveryCredential DiscoveryCredential { get; set; } = null!;
    /// <summary>
    /// This property defaults to the moment the object is constructed, in UTC, so a later success
    /// has to overwrite it explicitly.
    /// </summary>
    public DateTime LastSucceededAtUtc { get; set; } = DateTime.UtcNow;
}

public sealed class AssetNetworkInterface
{
    public int Id { get; set; }
    public int ManagedAssetId { get; set; }
    public ManagedAsset ManagedAsset { get; set; } = null!;
    /// <summary>
    /// This value is nullable, so an interface whose index was not reported can still be stored.
    /// </summary>
    public int? InterfaceIndex { get; set; }
    [MaxLength(160)] public string Name { get; set; } = "";
    [MaxLength(32)] public string MacAddress { get; set; } = "";
    [MaxLength(80)] public string? Status { get; set; }
    [MaxLength(80)] public string? LinkSpeed { get; set; }
    /// <summary>
    /// All of this interface's addresses sit in one string of up to 500 characters, separate from
    /// the asset's AssetIpAddress rows.
    /// </summary>
    [MaxLength(500)] public string? IpAddresses { get; set; }
    [MaxLength(240)] public string? Description { get; set; }
    [MaxLength(500)] public string? Notes { get; set; }
    public DateTime LastObservedAtUtc { get; set; } = DateTime.UtcNow;
}

public sealed class AssetHardwareComponent
{
    public int Id { get; set; }
    public int ManagedAssetId { get; set; }
    public ManagedAsset ManagedAsset { get; set; } = null!;
    /// <summary>
    /// Kind here is free text of up to 40 characters, not the SystemKind enum that ManagedAsset
    /// uses.
    /// </summary>
    [MaxLength(40)] public string Kind { get; set; } = "";
    [MaxLength(180)] public string Name { get; set; } = "";
    [MaxLength(180)] public string? Manufacturer { get; set; }
    [MaxLength(180)] public string? Model { get; set; }
    [MaxLength(120)] public string? SerialNumber { get; set; }
    [MaxLength(120)] public string? FirmwareVersion { get; set; }
    /// <summary>
    /// A long is used because sizes above 2,147,483,647 bytes, such as a 4,000,000,000,000-byte
    /// disk, would overflow an int.
    /// </summary>
    public long? CapacityBytes { get; set; }
    [MaxLength(500)] public string? Details { get; set; }
    public DateTime LastObservedAtUtc { get; set; } = DateTime.UtcNow;
}
