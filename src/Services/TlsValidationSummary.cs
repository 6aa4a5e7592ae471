namespace DravoZa.Services;

/// <summary>
/// The two parts of a certificate's ValidationStatus, which reads like "Identity: Match; Trust: Trusted".
/// </summary>
public sealed record TlsValidationSummary(string Identity, string Trust)
{
    /// <summary>Each part's value, empty where the part is absent or the status is null.</summary>
    public static TlsValidationSummary From(string? status)
    {
        string Part(string name) => (status ?? "").Split(';').Select(part => part.Split(':', 2))
            .FirstOrDefault(pair => pair.Length == 2 && pair[0].Trim() == name)?[1].Trim() ?? "";
        return new(Part("Identity"), Part("Trust"));
    }
}
