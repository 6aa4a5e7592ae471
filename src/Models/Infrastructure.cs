/*
 * Defines inventory records for applications, business services, software and certificates.
 * Many-to-many links run through dedicated classes: BusinessServiceApplication joins services to
 * applications, and ApplicationAsset joins applications to managed assets, each with an optional
 * Role. Software is tracked on three levels, product to release to installation, where an
 * installation ties one release to one ManagedAsset. Certificates attach to assets through
 * CertificateDeployment, which adds a binding name and port.
 */
using System.ComponentModel.DataAnnotations;

namespace DravoZa.Models;

// ===== Applications & services =====

public sealed class ManagedApplication
{
    public int Id { get; set; }
    [MaxLength(160)]
    public required string Name { get; set; }
    [MaxLength(120)]
    public string? Portfolio { get; set; }
    [MaxLength(120)]
    public string? BusinessOwner { get; set; }
    [MaxLength(120)]
    public string? TechnicalOwner { get; set; }
    [MaxLength(80)]
    public string? Tier { get; set; }
    [MaxLength(120)]
    public string? Vendor { get; set; }
    [MaxLength(80)]
    public string? LifecycleStatus { get; set; }
    /// <summary>
    /// DateOnly? so an application can have no recorded support end; only the date part is kept.
    /// </summary>
    public DateOnly? SupportEndDate { get; set; }
    /// <summary>
    /// VerificationSource and LastVerifiedAtUtc together record where the data was last confirmed
    /// and when. Both are optional and stay null until set.
    /// </summary>
    [MaxLength(80)]
    public string? VerificationSource { get; set; }
    public DateTime? LastVerifiedAtUtc { get; set; }
    [MaxLength(500)]
    public string? Notes { get; set; }

    /// <summary>
    /// Entries are ApplicationAsset join objects, not assets; reach each asset through the entry's
    /// ManagedAsset.
    /// </summary>
    public ICollection<ApplicationAsset> Assets { get; set; } = new List<ApplicationAsset>();
    public ICollection<BusinessServiceApplication> BusinessServices { get; set; } = new List<BusinessServiceApplication>();
}

public sealed class BusinessService
{
    public int Id { get; set; }
    [MaxLength(160)]
    public required string Name { get; set; }
    [MaxLength(120)]
    public string? BusinessOwner { get; set; }
    [MaxLength(120)]
    public string? SupportOwner { get; set; }
    [MaxLength(80)]
    public string? Criticality { get; set; }
    [MaxLength(80)]
    public string? LifecycleStatus { get; set; }
    [MaxLength(80)]
    public string? VerificationSource { get; set; }
    public DateTime? LastVerifiedAtUtc { get; set; }
    [MaxLength(500)]
    public string? Description { get; set; }

    public ICollection<BusinessServiceApplication> Applications { get; set; } = new List<BusinessServiceApplication>();
}

/// <summary>
/// Has no Id property; each link is the pair of BusinessServiceId and ManagedApplicationId plus an
/// optional Role.
/// </summary>
public sealed class BusinessServiceApplication
{
    public int BusinessServiceId { get; set; }
    public BusinessService BusinessService { get; set; } = null!;

    public int ManagedApplicationId { get; set; }
    public ManagedApplication ManagedApplication { get; set; } = null!;

    [MaxLength(80)]
    public string? Role { get; set; }
}

// ===== Software & patch management =====

public sealed class SoftwareProduct
{
    public int Id { get; set; }
    [MaxLength(160)]
    public required string Name { get; set; }
    [MaxLength(120)]
    public string? Vendor { get; set; }
    [MaxLength(80)]
    public string? Category { get; set; }

    public ICollection<SoftwareRelease> Releases { get; set; } = new List<SoftwareRelease>();
}

public sealed class SoftwareRelease
{
    public int Id { get; set; }
    public int SoftwareProductId { get; set; }
    public SoftwareProduct SoftwareProduct { get; set; } = null!;

    [MaxLength(80)]
    public required string Version { get; set; }
    public DateOnly? ReleaseDate { get; set; }
    /// <summary>
    /// Nullable, so a release with no known end of support holds null rather than a placeholder
    /// date.
    /// </summary>
    public DateOnly? EndOfSupportDate { get; set; }
    [MaxLength(500)]
    public string? Notes { get; set; }

    public ICollection<SoftwareInstallation> Installations { get; set; } = new List<SoftwareInstallation>();
}

public sealed class SoftwareInstallation
{
    public int Id { get; set; }
    public int ManagedAssetId { get; set; }
    public ManagedAsset ManagedAsset { get; set; } = null!;

    /// <summary>
    /// An installation points at a release, not at a product; the product is reached through
    /// SoftwareRelease.SoftwareProduct.
    /// </summary>
    public int SoftwareReleaseId { get; set; }
    public SoftwareRelease SoftwareRelease { get; set; } = null!;

    [MaxLength(80)]
    public string? InstallRole { get; set; }
}

// ===== Certificate inventory & lifecycle =====

public sealed class SslCertificate
{
    public int Id { get; set; }
    [MaxLength(180)]
    public required string Subject { get; set; }
    [MaxLength(180)]
    public string? Issuer { get; set; }
    [MaxLength(120)]
    public string? SerialNumber { get; set; }
    /// <summary>
    /// IssuedOn and ExpiresOn are non-nullable DateOnly values, so an unset one reads as
    /// DateOnly.MinValue rather than null.
    /// </summary>
    public DateOnly IssuedOn { get; set; }
    public DateOnly ExpiresOn { get; set; }
    [MaxLength(120)]
    public string? Owner { get; set; }
    /// <summary>
    /// Unlike the other text fields in this class it carries no MaxLength, so its length is not
    /// capped here.
    /// </summary>
    public string? SubjectAlternativeNames { get; set; }
    [MaxLength(128)]
    public string? ThumbprintSha256 { get; set; }
    [MaxLength(180)]
    public string? ValidationStatus { get; set; }
    [MaxLength(120)]
    public string? SignatureAlgorithm { get; set; }
    [MaxLength(120)]
    public string? PublicKeyAlgorithm { get; set; }
    public int? PublicKeySize { get; set; }

    public ICollection<CertificateDeployment> Deployments { get; set; } = new List<CertificateDeployment>();
}

public sealed class CertificateDeployment
{
    public int Id { get; set; }
    public int SslCertificateId { get; set; }
    public SslCertificate SslCertificate { get; set; } = null!;

    public int ManagedAssetId { get; set; }
    public ManagedAsset ManagedAsset { get; set; } = null!;

    [MaxLength(180)]
    public string? BindingName { get; set; }
    /// <summary>
    /// Stored as text up to 80 characters, unlike AssetPort.PortNumber, which is an int.
    /// </summary>
    [MaxLength(80)]
    public string? Port { get; set; }
}
