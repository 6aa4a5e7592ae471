/*
 * Records a MAC address seen on a switch interface, with an optional VLAN and interface index. The
 * switch is a required ManagedAsset link. ObservedAssetId is nullable, so a sighting need not be
 * tied to any asset.
 */
using System.ComponentModel.DataAnnotations;

namespace DravoZa.Models;

public sealed class SwitchPortLearning
{
    public int Id { get; set; }
    public int SwitchAssetId { get; set; }
    public ManagedAsset SwitchAsset { get; set; } = null!;

    public int? InterfaceIndex { get; set; }
    [MaxLength(160)]
    public string InterfaceName { get; set; } = "";

    [MaxLength(32)]
    public string MacAddress { get; set; } = "";

    [MaxLength(32)]
    public string? Vlan { get; set; }

    public int? ObservedAssetId { get; set; }
    public ManagedAsset? ObservedAsset { get; set; }

    [MaxLength(80)]
    public string? ObservedAddress { get; set; }

    /// <summary>
    /// Defaults to the time the object is created.
    /// </summary>
    public DateTime LastObservedAtUtc { get; set; } = DateTime.UtcNow;

    [MaxLength(500)]
    public string? Notes { get; set; }
}
