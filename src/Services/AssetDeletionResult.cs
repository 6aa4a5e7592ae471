/*
 * Immutable record holding seven integer counts, one per category, with a shared all-zero
 * instance.
 */
namespace DravoZa.Services
{
    public sealed record AssetDeletionResult(
        int Assets,
        int Addresses,
        int Ports,
        int Services,
        int CertificateDeployments,
        int Relationships,
        int OrphanCertificates)
    {
        /// <summary>
        /// Shared all-zero instance; records compare by value, so it equals any newly built
        /// all-zero result.
        /// </summary>
        public static AssetDeletionResult Empty { get; } = new(0, 0, 0, 0, 0, 0, 0);
    }
}
