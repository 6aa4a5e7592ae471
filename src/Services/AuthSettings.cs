namespace DravoZa.Services;

public sealed class AuthSettings
{
    /// <summary>
    /// Defaults apply when the configuration section omits a value; the empty strings leave Entra
    /// settings blank.
    /// </summary>
    public string Mode { get; set; } = "LocalAdmin";
    public bool EntraEnabled { get; set; }
    public string TenantId { get; set; } = "";
    public string ClientId { get; set; } = "";
    public string ClientSecret { get; set; } = "";
    public string CallbackPath { get; set; } = "/signin-oidc";
}
