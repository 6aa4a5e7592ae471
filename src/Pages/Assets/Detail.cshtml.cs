/*
 * Holds the view records and mutable input models for an asset detail page, covering asset edits,
 * discovery, links, software, certificates, network, failover and ports. Most input properties are
 * nullable strings or ids, and a few carry non-empty defaults. EntityRef and EntityOption share a
 * "Kind:Id" text key: EntityOption.Key writes it and EntityRef.Parse reads it back.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using DravoZa.Data;
using DravoZa.Models;
using DravoZa.Services;

namespace DravoZa.Pages.Assets;

public sealed record AssetDocumentationView(
    string Title,
    string Url,
    string Description,
    int AssetId,
    string AssetName);

public sealed record AssetPartyAssociation(
    int EntityId,
    string Name,
    string Detail,
    string Relationship,
    string Label,
    int? RelationshipId);

public sealed class AssetEditInput
{
    public string Name { get; set; }
    public SystemKind Kind { get; set; }
    public EnvironmentKind Environment { get; set; }
    /// <summary>
    /// TypeName and EnvironmentName hold enum names as text, defaulting to "Server" and
    /// "Production". They are separate from Kind and Environment, which start at their enums' zero
    /// values until set.
    /// </summary>
    public string TypeName { get; set; } = SystemKind.Server.ToString();
    public string EnvironmentName { get; set; } = EnvironmentKind.Production.ToString();
    public string? Owner { get; set; }
    public string? SupportOwner { get; set; }
    public string? SubjectMatterExpert { get; set; }
    public string? Location { get; set; }
    public string? Hostname { get; set; }
    public string? IpAddress { get; set; }
    public AssetHostingKind HostingKind { get; set; }
    public string? VirtualHostName { get; set; }
    public string? VirtualPlatform { get; set; }
    public string? CloudResourceId { get; set; }
    public string? Datacenter { get; set; }
    public string? Rack { get; set; }
    public string? RackPosition { get; set; }
    public string? Criticality { get; set; }
    public string? LifecycleStatus { get; set; }
    public DateOnly? SupportEndDate { get; set; }
    public string? Notes { get; set; }
}

public sealed class SingleAssetDiscoveryInput
{
    /// <summary>
    /// Starts as an empty list rather than null, so an unset value can be iterated without a null
    /// check.
    /// </summary>
    public List<int> CredentialIds { get; set; } = [];
}

public sealed class ApplicationLinkInput
{
    public int? ApplicationId { get; set; }
    public string? NewName { get; set; }
    public string? Portfolio { get; set; }
    public string? Role { get; set; }
}

public sealed class SoftwareInput
{
    public string? ProductName { get; set; }
    public string? Version { get; set; }
    public string? Vendor { get; set; }
    public string? Category { get; set; }
    public string? InstallRole { get; set; }
}

public sealed class CertificateInput
{
    public string? Subject { get; set; }
    public string? Issuer { get; set; }
    public DateOnly? IssuedOn { get; set; }
    public DateOnly? ExpiresOn { get; set; }
    public string? Owner { get; set; }
    public string? BindingName { get; set; }
    public string? Port { get; set; }
}

public sealed class RelationshipInput
{
    public string TargetKey { get; set; }
    public RelationshipKind Kind { get; set; }
    public string? Label { get; set; }
}

public sealed class TeamLinkInput
{
    public int? TeamId { get; set; }
    public string? Role { get; set; }
}

public sealed class ContactLinkInput
{
    public int? ContactId { get; set; }
    public string? Role { get; set; }
}

public sealed class NetworkInput
{
    public string Address { get; set; }
    public string AddressType { get; set; }
    public bool IsPrimary { get; set; }
    public int? IpAddressId { get; set; }
    /// <summary>
    /// Defaults to the DNS record type "A" when no other type is supplied.
    /// </summary>
    public string RecordType { get; set; } = "A";
    public string? DnsName { get; set; }
    public string? Zone { get; set; }
    public string? Notes { get; set; }
}

public sealed class FailoverInput
{
    public string? GroupName { get; set; }
    /// <summary>
    /// A new instance describes an active-passive member in the "Active" role with priority 1 until
    /// these are overwritten.
    /// </summary>
    public FailoverMode Mode { get; set; } = FailoverMode.ActivePassive;
    public string Role { get; set; } = "Active";
    public int Priority { get; set; } = 1;
    public string? Notes { get; set; }
}

public sealed class PortInput
{
    public int PortNumber { get; set; }

    public string? ServiceName { get; set; }

    public string? Product { get; set; }

    public string? Version { get; set; }

    public string? Banner { get; set; }

    /// <summary>
    /// Defaults to "TCP" when the transport is not given.
    /// </summary>
    public string Transport { get; set; } = "TCP";
}

/// <summary>
/// A value-type pair of kind and id, so two refs with the same members compare equal.
/// </summary>
public readonly record struct EntityRef(EntityKind Kind, int Id)
{
    /// <summary>
    /// Splitting at most once keeps any later colons in the id part. "X:12" yields kind X and id
    /// 12, "X:1:2" fails the int parse, and a key without a colon yields one part, so each of these
    /// failures returns null. The key must not be null. Enum.TryParse is case-sensitive here and
    /// also accepts numeric text for the kind.
    /// </summary>
    public static EntityRef? Parse(string key)
    {
        var parts = key.Split(':', 2);
        return parts.Length == 2
               && Enum.TryParse<EntityKind>(parts[0], out var kind)
               && int.TryParse(parts[1], out var id)
            ? new EntityRef(kind, id)
            : null;
    }
}

public sealed record EntityOption(EntityKind Kind, int Id, string Name)
{
    /// <summary>
    /// Writes the same "Kind:Id" form that EntityRef.Parse reads, so a kind X with Id 12 gives
    /// "X:12", which parses back to an equal EntityRef.
    /// </summary>
    public string Key => $"{Kind}:{Id}";
}

public sealed record RelationshipView(
    int Id,
    string Direction,
    string Source,
    string Kind,
    string Target,
    string Label);
