namespace DravoZa.Services;

/// <summary>
/// One probe result for a device: the step's name, its state and a detail text.
/// </summary>
public sealed record ValidationStep(string Name, string State, string Detail);
