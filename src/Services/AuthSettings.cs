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
    /// <summary>The directory's token service; runs and tests point it at this machine.</summary>
    public string Authority { get; set; } = "https://login.microsoftonline.com";
    /// <summary>The directory's users service (Microsoft Graph); runs and tests point it at this machine.</summary>
    public string GraphUrl { get; set; } = "https://graph.microsoft.com";
}
