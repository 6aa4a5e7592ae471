namespace DravoZa.Models;

/// <summary>
/// A stored discovery sign-in that assets link to through AssetDiscoveryCredential; nothing in
/// this program reads more of it than its key.
/// </summary>
public sealed class DiscoveryCredential
{
    public int Id { get; set; }
}
