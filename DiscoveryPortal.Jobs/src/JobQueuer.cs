using DiscoveryPortal.Common;
using DiscoveryPortal.Domain;
using DiscoveryPortal.Domain.Esia;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Native;
using DiscoveryPortal.Domain.Relativity;
using DiscoveryPortal.Domain.Review;
using DiscoveryPortal.Jobs.Ixvaro;
using DiscoveryPortal.Jobs.IxvaroToRelativity;
using DiscoveryPortal.Jobs.IxvaroToRelativityOne;
using DiscoveryPortal.Jobs.Relativity;
using DiscoveryPortal.Jobs.RelativityOneToIxvaro;
using DiscoveryPortal.Jobs.RelativityToIxvaro;
using DiscoveryPortal.Jobs.Review;
using DiscoveryPortal.Jobs.Review.Configuration;
using DiscoveryPortal.Ixvaro;
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace DiscoveryPortal.Jobs
{
    using EsiaDesktop;
    using EsiaToReview;

    internal class JobQueuer : IJobQueuer
    {
        private readonly ICredentialRepository credentialManager;
        private readonly JobManager jobManager;
        private readonly IxvaroManager ixvaroManager;

        private readonly IIxvaroToRelativityJobSettingsReader ixvaroJobSettingsReader;
        private readonly IRelativityToIxvaroJobSettingsReader relativityJobSettingsReader;
        private readonly RelativityManager relativityManager;
        private readonly RelativityOneManager relativityOneManager;

        public JobQueuer(
            JobManager jobManager,
            IxvaroManager ixvaroManager,
            RelativityManager relativityManager,
            IIxvaroToRelativityJobSettingsReader ixvaroJobSettingsReader,
            IRelativityToIxvaroJobSettingsReader relativityJobSettingsReader,
            ICredentialRepository credentialManager,
            RelativityOneManager relativityOneManager)
        {
            // All collaborators are stored as given. Queuing a job reads settings and credentials
            // through them on every call, and nothing is cached here.
            this.jobManager = jobManager;
            this.relativityManager = relativityManager;
            this.ixvaroManager = ixvaroManager;
            this.ixvaroJobSettingsReader = ixvaroJobSettingsReader;
            this.relativityJobSettingsReader = relativityJobSettingsReader;
            this.credentialManager = credentialManager;
            this.relativityOneManager = relativityOneManager;
        }

        public JobDefinition Queue<T>(T configuration)
        where T : JobConfiguration
        {
            // Dispatch is by the runtime type of the configuration. Any type not listed throws
            // ArgumentOutOfRangeException before any credentials are read or a job record is
            // created, so a new job kind needs its own arm here.
            return configuration switch
            {
                EsiaToReviewConfiguration c => QueueEsiaToReview(c),
                EsiaDesktopConfiguration c => QueueEsiaDesktop(c),
                IxvaroToRelativityConfiguration c => this.QueueIxvaroToRelativityJob(c),
                RelativityToIxvaroConfiguration c => this.QueueRelativityToIxvaroJob(c),
                IxvaroToRelativityOneConfiguration c => this.QueueIxvaroToRelativityOneJob(c),
                RelativityOneToIxvaroConfiguration c => this.QueueRelativityOneToIxvaroJob(c),
                ReviewUploadConfiguration c => QueueReviewUpload(c),
                _ => throw new ArgumentOutOfRangeException(nameof(configuration),
                    $"Cannot queue job for type {configuration.GetType().Name}, not yet implemented.")
            };
        }

        // checks job settings for a custom batch size and uses that if its there otherwise we use the configuration batch size
        private int GetIxvaroBatchSize(IIxvaroSourceJobConfiguration configuration)
        {
            // A value of zero or less in the job settings means no override, so the
            // configuration's own IxvaroDocumentBatchSize is used. For example, a setting of 0 with a
            // configuration of 500 gives 500, and a setting of 2000 gives 2000 whatever the
            // configuration says.
            var ixvaroBatchSize = ixvaroJobSettingsReader.Read().IxvaroBatchSize;
            if (ixvaroBatchSize <= 0)
            {
                ixvaroBatchSize = configuration.IxvaroDocumentBatchSize;
            }
            return ixvaroBatchSize;
        }

        // checks job settings for a custom batch size and uses that if its there otherwise we use the configuration batch size
        private int GetRelativityBatchSize(IRelativitySourceJobConfiguration configuration)
        {
            // The same override rule as for Ixvaro applies here. A setting of zero or less falls back
            // to the configuration's RelativityDocumentBatchSize.
            var relativityBatchSize = relativityJobSettingsReader.Read().RelativityBatchSize;
            if (relativityBatchSize <= 0)
            {
                relativityBatchSize = configuration.RelativityDocumentBatchSize;
            }
            return relativityBatchSize;
        }

        // checks job settings for a custom batch size and uses that if its there otherwise we use the configuration batch size
        private int GetRelativityOneBatchSize(IRelativityOneSourceJobConfiguration configuration)
        {
            // This reads the same RelativityBatchSize setting as GetRelativityBatchSize, so one
            // setting overrides both the Relativity and the RelativityOne source batch sizes.
            var relativityBatchSize = relativityJobSettingsReader.Read().RelativityBatchSize;
            if (relativityBatchSize <= 0)
            {
                relativityBatchSize = configuration.RelativityDocumentBatchSize;
            }
            return relativityBatchSize;
        }

        private JobDefinition QueueEsiaToReview(EsiaToReviewConfiguration configuration)
        {
            var job = new NewJobDefinition
            {
                DocumentCount = configuration.EsiaRecordCount,
                SourceApplication = SourceApplication.ESIA,
                SourceProjectName = configuration.EsiaProjectName,
                TargetApplication = TargetApplication.Review,
                TargetProjectName = configuration.Project.Name,
                UploadName = configuration.UploadName,
            };

            var reviewCreds = this.credentialManager.Get<ReviewCredentials>();
            var esiaCredentials = this.credentialManager.Get<EsiaCredentials>();

            // The credentials are read from the repository each time a job is queued, so a job
            // carries whatever is stored at that moment.
            return jobManager.Create(job, configuration, reviewCreds, esiaCredentials);
        }

        private JobDefinition QueueEsiaDesktop(EsiaDesktopConfiguration configuration)
        {
            var job = new NewJobDefinition
            {
                DocumentCount = configuration.DocumentCount,
                SourceApplication = SourceApplication.RelativityStructured,
                SourceProjectName = configuration.Project.Name,
                TargetApplication = TargetApplication.File,
                TargetProjectName = configuration.Project.Name,
                UploadName = configuration.UploadName,
            };

            // The credentials are passed to Create in the order ESIA, then Review. This is the
            // reverse of the order in QueueEsiaToReview.
            var esia = this.credentialManager.Get<EsiaCredentials>();
            var review = this.credentialManager.Get<ReviewCredentials>();

            return this.jobManager.Create(job, configuration, esia, review);
        }

        private JobDefinition QueueReviewUpload(ReviewUploadConfiguration reviewConfiguration)
        {
            // Each upload source maps to its own job record. Where the file count is not known at
            // queue time, DocumentCount is 0 or left at its default. Unsupported upload types
            // throw before any credentials are read.
            var job = reviewConfiguration switch
            {
                NativeToReviewUploadConfiguration c
                    => new NewJobDefinition
                    {
                        DocumentCount = c.NativeGroups.Sum(n => n.Files.Count),
                        SourceApplication = SourceApplication.RelativityStructured,
                        SourceProjectName = c.NativeGroups.Sum(n => n.Files.Count) == 1 ? "1 file" : $"{c.NativeGroups.Sum(n => n.Files.Count)} files",
                        TargetApplication = TargetApplication.Review,
                        TargetProjectName = c.Project.Name,
                        UploadName = c.UploadName,
                        CustodianName = c.CustodianName
                    },
                CloudToReviewUploadConfiguration c
                    => new NewJobDefinition
                    {
                        SourceApplication = SourceApplication.CloudSearch,
                        TargetApplication = TargetApplication.Review,
                        TargetProjectName = c.Project.Name,
                        UploadName = c.UploadName,
                        CustodianName = c.CustodianName
                    },
                PurviewToReviewUploadConfiguration c
                    => new NewJobDefinition
                    {
                        SourceApplication = SourceApplication.CloudSearch,
                        TargetApplication = TargetApplication.Review,
                        TargetProjectName = c.Project.Name,
                        UploadName = c.UploadName,
                        CustodianName = c.CustodianName
                    },
                SelfServiceLoadFileToReviewUploadConfiguration c
                    => new NewJobDefinition
                    {
                        DocumentCount = c.FieldMappingConfiguration.TotalFileCount,
                        SourceApplication = SourceApplication.SelfServiceLoadFile,
                        SourceProjectName = "Self-service load files",
                        TargetApplication = TargetApplication.Review,
                        TargetProjectName = c.Project.Name,
                        UploadName = c.UploadName
                    },
                LoadFileToReviewUploadConfiguration c
                    => new NewJobDefinition
                    {
                        DocumentCount = 0,
                        SourceApplication = SourceApplication.RelativityStructured,
                        SourceProjectName = "Load file",
                        TargetApplication = TargetApplication.Review,
                        TargetProjectName = c.Project.Name,
                        UploadName = c.UploadName
                    },
                CloudExploreUploadConfiguration c
                    => new NewJobDefinition
                    {
                        DocumentCount = c.NativeGroups.Sum(n => n.Files.Count),
                        SourceApplication = SourceApplication.RelativityStructured,
                        SourceProjectName = c.NativeGroups.Sum(n => n.Files.Count) == 1 ? "1 file" : $"{c.NativeGroups.Sum(n => n.Files.Count)} files",
                        TargetApplication = TargetApplication.ZipFile,
                        TargetProjectName = c.CaseName,
                        UploadName = c.CaseName
                    },
                SimpleConcordanceToReviewConfiguration c
                    => new NewJobDefinition
                    {
                        DocumentCount = 0,
                        SourceApplication = SourceApplication.SimpleConcordance,
                        SourceProjectName = c.UploadName,
                        TargetApplication = TargetApplication.Review,
                        TargetProjectName = c.Project.Name,
                        UploadName = c.UploadName
                    },
                SimpleIxvaroToReviewConfiguration c
                    => new NewJobDefinition
                    {
                        DocumentCount = 0,
                        SourceApplication = SourceApplication.IXVARO,
                        SourceProjectName = c.UploadName,
                        TargetApplication = TargetApplication.Review,
                        TargetProjectName = c.Project.Name,
                        UploadName = c.UploadName
                    },
                _ => throw new ArgumentOutOfRangeException("The configuration of type " + reviewConfiguration.GetType().Name + " is not supported")
            };

            // Upload jobs only ever target Review or a zip file, so only Review credentials are
            // attached.
            var reviewCreds = this.credentialManager.Get<ReviewCredentials>();
            return this.jobManager.Create(job, reviewConfiguration, reviewCreds);
        }

        private JobDefinition QueueIxvaroToRelativityJob(IxvaroToRelativityConfiguration configuration)
        {
            // The workspace is matched by id against the full list returned by the manager, and
            // only its Name is used, as the target project name.
            var workspace = this.relativityManager.GetWorkspaces().FirstOrDefault(f => f.Id == configuration.RelativityWorkspaceId);
            var lexExport = this.ixvaroManager.GetIxvaroCase(configuration.IxvaroCaseId);

            var ixvaroCredentials = credentialManager.Get<IxvaroConfiguration>();

            var relativityCredential = this.credentialManager.Get<RelativityLoginCredentials>();

            // checks job settings for a custom batch size and uses that if its there otherwise we use the configuration batch size
            configuration = configuration with
            {
                IxvaroExportId = configuration.IxvaroExportId,
                IxvaroExportDefinition = configuration.IxvaroExportDefinition,
                IxvaroDocumentBatchSize = GetIxvaroBatchSize(configuration)
            };

            // From here on, configuration is the copy built by the with-expression just above.
            // That copy carries the resolved batch size, and it is the copy that is stored with
            // the job. GetIxvaroBatchSize was called with the incoming configuration, so its fallback
            // is the batch size the caller sent. A null or empty SelectedTagName means the whole
            // case is exported, and the upload name then reads "<case name> (Export All
            // Documents)".
            var ixvaroTag = string.IsNullOrEmpty(configuration.IxvaroExportDefinition.SelectedTagName) ? "Export All Documents" : configuration.IxvaroExportDefinition.SelectedTagName;
            // name should be <case name> <tag name or export documents>
            var uploadName = $"{lexExport.Name} ({ixvaroTag})";

            // Only the Ixvaro jobs set CanRetryErrors. The Relativity to Ixvaro jobs and the upload jobs
            // leave it at its default.
            var job = new NewJobDefinition
            {
                // actual count will be filled when we run the job
                DocumentCount = 0,
                SourceApplication = SourceApplication.IXVARO,
                SourceProjectName = configuration.IxvaroExportDefinition.Name,
                TargetApplication = TargetApplication.RelativityTenant,
                TargetProjectName = workspace.Name,
                UploadName = uploadName,
                CanRetryErrors = true
            };

            return this.jobManager.Create(job, configuration, ixvaroCredentials, relativityCredential);
        }

        private JobDefinition QueueIxvaroToRelativityOneJob(IxvaroToRelativityOneConfiguration configuration)
        {
            var workspace = this.relativityOneManager.GetWorkspaces().FirstOrDefault(f => f.Id == configuration.RelativityWorkspaceId);
            var lexExport = this.ixvaroManager.GetIxvaroCase(configuration.IxvaroCaseId);

            var ixvaroCredentials = credentialManager.Get<IxvaroConfiguration>();

            var relativityCredential = this.credentialManager.Get<RelativityLoginCredentials>();

            // checks job settings for a custom batch size and uses that if its there otherwise we use the configuration batch size
            configuration = configuration with
            {
                IxvaroExportId = configuration.IxvaroExportId,
                IxvaroExportDefinition = configuration.IxvaroExportDefinition,
                IxvaroDocumentBatchSize = GetIxvaroBatchSize(configuration)
            };

            // The upload name follows the same rule as the Ixvaro to Relativity job. For example,
            // case "Smith" with tag "Hot" gives "Smith (Hot)".
            var ixvaroTag = string.IsNullOrEmpty(configuration.IxvaroExportDefinition.SelectedTagName) ? "Export All Documents" : configuration.IxvaroExportDefinition.SelectedTagName;
            // name should be <case name> <tag name or export documents>
            var uploadName = $"{lexExport.Name} ({ixvaroTag})";

            // The DocumentCount of 0 is a placeholder. The real count is only known once the
            // export runs.
            var job = new NewJobDefinition
            {
                // actual count will be filled when we run the job
                DocumentCount = 0,
                SourceApplication = SourceApplication.IXVARO,
                SourceProjectName = configuration.IxvaroExportDefinition.Name,
                TargetApplication = TargetApplication.RelativityOne,
                TargetProjectName = workspace.Name,
                UploadName = uploadName,
                CanRetryErrors = true
            };

            return this.jobManager.Create(job, configuration, ixvaroCredentials, relativityCredential);
        }

        /// <summary>
        /// The workspace and search ids come from resolving SearchUrl, not from the caller. They
        /// replace whatever ids the incoming configuration held. The batch size is worked out from
        /// the incoming configuration before the copy is made.
        /// </summary>
        private JobDefinition QueueRelativityToIxvaroJob(RelativityToIxvaroConfiguration configuration)
        {
            // lookup workspace and search ids
            var artifacts = this.relativityManager.GetSearchArtifacts(configuration.SearchUrl);
            // set workspace and search ids from lookup
            // checks job settings for a custom batch size and uses that if its there otherwise we use the configuration batch size
            configuration = configuration with
            {
                RelativityWorkspaceId = artifacts.WorkspaceId,
                RelativitySearchId = artifacts.SearchId,
                RelativityDocumentBatchSize = GetRelativityBatchSize(configuration)
            };

            // this is configure here, not in the front end
            var newJob = new NewJobDefinition
            {
                DocumentCount = configuration.DocumentCount,
                SourceApplication = SourceApplication.RelativityTenant,
                SourceProjectName = configuration.WorkspaceName,
                TargetApplication = TargetApplication.IXVARO,
                TargetProjectName = configuration.IxvaroCaseName,
                UploadName = configuration.FolderStructure,
            };

            // do the work with the job repository
            var relativityCredential = this.credentialManager.Get<RelativityLoginCredentials>();
            // Both Relativity to Ixvaro jobs pass the Relativity credential first and the Ixvaro
            // credential second. The Ixvaro to Relativity jobs pass them the other way round, Ixvaro
            // first.
            var ixvaroCredential = this.credentialManager.Get<IxvaroConfiguration>();
            return this.jobManager.Create(newJob, configuration, relativityCredential, ixvaroCredential);
        }

        /// <summary>
        /// This works like the Relativity to Ixvaro job, but uses the RelativityOne manager to resolve
        /// the SearchUrl. It also overwrites SearchName with the name returned by that lookup.
        /// </summary>
        private JobDefinition QueueRelativityOneToIxvaroJob(RelativityOneToIxvaroConfiguration configuration)
        {
            // lookup workspace and search ids
            var artifacts = this.relativityOneManager.GetSearchArtifacts(configuration.SearchUrl);
            // set workspace and search ids from lookup
            // checks job settings for a custom batch size and uses that if its there otherwise we use the configuration batch size
            configuration = configuration with
            {
                RelativityWorkspaceId = artifacts.WorkspaceId,
                RelativitySearchId = artifacts.SearchId,
                RelativityDocumentBatchSize = GetRelativityOneBatchSize(configuration),
                SearchName = artifacts.Name
            };

            // this is configure here, not in the front end
            var newJob = new NewJobDefinition
            {
                DocumentCount = configuration.DocumentCount,
                SourceApplication = SourceApplication.RelativityOne,
                SourceProjectName = configuration.WorkspaceName,
                TargetApplication = TargetApplication.IXVARO,
                TargetProjectName = configuration.IxvaroCaseName,
                UploadName = configuration.FolderStructure,
            };

            // do the work with the job repository
            var relativityCredential = this.credentialManager.Get<RelativityLoginCredentials>();
            var ixvaroCredential = this.credentialManager.Get<IxvaroConfiguration>();
            return this.jobManager.Create(newJob, configuration, relativityCredential, ixvaroCredential);
        }
    }
}
