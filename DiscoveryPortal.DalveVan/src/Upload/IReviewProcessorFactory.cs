/*
 * Creates three processors: compression, container writing and manifest handling. The writer and
 * the manifest processor take the same upload settings and credential repository. Every factory
 * method takes a job definition id and a cancellation token.
 */
using System.Threading;
using DiscoveryPortal.DalveVan.Upload.Compression;
using DiscoveryPortal.Domain;
using DiscoveryPortal.Domain.Jobs;

namespace DiscoveryPortal.DalveVan.Upload;

public interface IReviewProcessorFactory
{
    ICompressionProcessor CreateCompressionProcessor(JobDefinitionId jobDefinitionId, CompressionSettings settings, CancellationToken cancellationToken);

    IContainerWriter CreateContainerWriter(
        UploadSettings uploadSettings,
        JobDefinitionId jobDefinitionId,
        ICredentialRepository credentialManager,
        CancellationToken cancellationToken);

    IManifestProcessor CreateManifestProcessor(
        UploadSettings uploadSettings,
        JobDefinitionId jobDefinitionId,
        ICredentialRepository credentialManager,
        CancellationToken cancellationToken);
}
