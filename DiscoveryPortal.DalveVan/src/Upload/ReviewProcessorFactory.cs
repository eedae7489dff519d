/*
 * Builds the per-job processors for review uploads. Compression always uses ZIP, the manifest
 * always comes from ManifestGenerator, and the container writer depends on the ReviewSettings
 * given to the constructor. Each create call returns a new instance and nothing is cached. That
 * matters for LocalRun, whose manifest and directory state then lives only within one writer. The
 * job id and credential repository reach only the FTP writer and the manifest generator.
 */
using DiscoveryPortal.DalveVan.Upload.Compression;
using DiscoveryPortal.Domain;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Review;
using System.Threading;

namespace DiscoveryPortal.DalveVan.Upload
{
    /// <summary>
    /// Chooses the container writer from ReviewSettings.UploadType. Smb and Sftp both use the
    /// share copier, Local runs an engine locally, and any other value, including unknown ones,
    /// falls back to FTP.
    /// </summary>
    internal sealed class ReviewProcessorFactory : IReviewProcessorFactory
    {
        /// <summary>
        /// Handed to every writer and to the manifest generator. UploadType is read on each
        /// CreateContainerWriter call, not fixed at construction.
        /// </summary>
        private readonly ReviewSettings settings;

        public ReviewProcessorFactory(ReviewSettings settings)
        {
            this.settings = settings;
        }

        /// <summary>
        /// The parameter named settings hides the field, so the processor gets the
        /// CompressionSettings passed in, not the ReviewSettings.
        /// </summary>
        public ICompressionProcessor CreateCompressionProcessor(JobDefinitionId jobDefinitionId,
                                                                Compression.CompressionSettings settings,
                                                                CancellationToken cancellationToken)
        {
            return new ZipCompressionProcessor(jobDefinitionId, settings, cancellationToken);
        }

        public IContainerWriter CreateContainerWriter(UploadSettings uploadSettings,
                                                      JobDefinitionId jobDefinitionId,
                                                      ICredentialRepository credentialManager,
                                                      CancellationToken cancellationToken)
        {
            IContainerWriter reviewWriter;
            // With UploadType.Sftp, for example, the job id and credential repository go unused,
            // because SmbUploader receives neither.
            switch (settings.UploadType)
            {
                case UploadType.Smb:
                case UploadType.Sftp:
                    reviewWriter = CreateSmbContainerWriter(uploadSettings, cancellationToken);
                    break;

                case UploadType.Local:
                    reviewWriter = CreateLocalContainerWriter(uploadSettings, cancellationToken);
                    break;

                default:
                    reviewWriter = CreateFtpContainerWriter(uploadSettings, jobDefinitionId, credentialManager, cancellationToken);
                    break;
            }

            return reviewWriter;
        }

        public IManifestProcessor CreateManifestProcessor(UploadSettings uploadSettings,
                                                          JobDefinitionId jobDefinitionId,
                                                          ICredentialRepository credentialManager,
                                                          CancellationToken cancellationToken)
        {
            // The manifest generator gets the job id and credentials whatever UploadType is set.
            return new ManifestGenerator(settings, uploadSettings, jobDefinitionId, credentialManager, cancellationToken);
        }

        private IContainerWriter CreateFtpContainerWriter(UploadSettings uploadSettings,
                                                          JobDefinitionId jobDefinitionId,
                                                          ICredentialRepository credentialManager,
                                                          CancellationToken cancellationToken)
        {
            return new FtpContainerWriter(settings, uploadSettings, jobDefinitionId, credentialManager, cancellationToken);
        }

        private IContainerWriter CreateSmbContainerWriter(UploadSettings uploadSettings,
                                                          CancellationToken cancellationToken)
        {
            // Only the review and upload settings and the token are passed on.
            return new SmbUploader(settings, uploadSettings, cancellationToken);
        }

        private IContainerWriter CreateLocalContainerWriter(UploadSettings uploadSettings,
                                                            CancellationToken cancellationToken)
        {
            // A fresh LocalRun per call means the manifest and input directory seen by one writer
            // never reach another.
            return new LocalRun(settings, uploadSettings, cancellationToken);
        }
    }
}
