/*
 * Builds the runnable job object for a stored job definition. CreateJob loads the definition from
 * JobManager and tests its workflow predicates in a fixed order. The matching helper reads the
 * job's typed configuration and constructs the job through ActivatorUtilities, which takes any
 * constructor dependencies not passed explicitly from the service provider. Ixvaro and Relativity
 * transfers are wrapped in LicensedJob, and review uploads may be redirected by the upload type in
 * their configuration.
 */
using System;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Licensing;
using DiscoveryPortal.Jobs.EsiaDesktop;
using DiscoveryPortal.Jobs.EsiaDesktop.Configuration;
using DiscoveryPortal.Jobs.EsiaToReview;
using DiscoveryPortal.Jobs.IxvaroToRelativity;
using DiscoveryPortal.Jobs.IxvaroToRelativityOne;
using DiscoveryPortal.Jobs.Licensing;
using DiscoveryPortal.Jobs.Review;
using DiscoveryPortal.Jobs.Review.Configuration;
using DiscoveryPortal.Jobs.RelativityOneToIxvaro;
using DiscoveryPortal.Jobs.RelativityToIxvaro;
using Microsoft.Extensions.DependencyInjection;

namespace DiscoveryPortal.Jobs
{
    internal sealed class JobFactory : IJobFactory
    {
        /// <summary>
        /// Supplies both the job definitions and each job's typed configuration, looked up by
        /// definition id.
        /// </summary>
        private readonly JobManager jobManager;
        /// <summary>
        /// Container from which ActivatorUtilities resolves every constructor parameter of the
        /// created jobs that is not passed in explicitly.
        /// </summary>
        private readonly IServiceProvider services;

        public JobFactory(IServiceProvider services, JobManager jobManager)
        {
            this.services = services;
            this.jobManager = jobManager;
        }

        /// <summary>
        /// The first predicate that matches decides the job type, so the order of these checks
        /// matters if a definition could satisfy more than one. Four workflows share
        /// CreateReviewFileGroupUploadJob and differ only in the configuration type used to read
        /// their settings. The two simple review workflows go straight to directory-group uploads.
        /// </summary>
        public IJob CreateJob(JobDefinitionId jobDefinitionId)
        {
            var job = jobManager.GetJob(jobDefinitionId);
            if (job.IsEsiaToReviewJob())
                return CreateEsiaToReviewJob(job);
            if (job.IsEsiaDesktopJob())
                return CreateEsiaDesktopJob<EsiaDesktopConfiguration>(job);
            if (job.IsIxvaroToRelativityJob())
                return CreateIxvaroToRelativityJob(job);
            if (job.IsIxvaroToRelativityOneJob())
                return CreateIxvaroToRelativityOneJob(job);
            if (job.IsNativeToReview())
                return CreateReviewFileGroupUploadJob<NativeToReviewUploadConfiguration>(job);
            if (job.IsCloudExploreUpload())
                return CreateReviewFileGroupUploadJob<CloudExploreUploadConfiguration>(job);
            if (job.IsRelativityToIxvaro())
                return CreateRelativityToIxvaroJob(job);
            if (job.IsRelativityOneToIxvaro())
                return CreateRelativityOneToIxvaroJob(job);
            if (job.IsLoadFilesToReview())
                return CreateReviewFileGroupUploadJob<SelfServiceLoadFileToReviewUploadConfiguration>(job);
            if (job.IsCloudConnectorToReview())
                return CreateReviewFileGroupUploadJob<CloudToReviewUploadConfiguration>(job);
            if (job.IsSimpleIxvaroToReview())
                return CreateReviewDirectoryGroupUploadJob<SimpleIxvaroToReviewConfiguration>(job);
            if (job.IsSimpleConcordanceToReview())
                return CreateReviewDirectoryGroupUploadJob<SimpleConcordanceToReviewConfiguration>(job);
            // Reached when no predicate matches; the message names the source and target
            // applications so the unsupported pairing can be identified.
            throw new NotImplementedException($"Support for the specified workflow has not yet been implemented, (Source: {job.SourceApplication}, Target: {job.TargetApplication}");
        }

        private IJob CreateEsiaToReviewJob(JobDefinition job)
        {
            var config = jobManager.GetConfiguration<EsiaToReviewConfiguration>(job.Id);
            return ActivatorUtilities.CreateInstance<EsiaToReviewJob>(services, job.Id, config);
        }

        /// <summary>
        /// The configuration is read as the generic type T and then cast to the non-generic
        /// EsiaDesktopUploadConfiguration that EsiaDesktopJob is constructed with.
        /// </summary>
        private IJob CreateEsiaDesktopJob<T>(JobDefinition job) where T : EsiaDesktopUploadConfiguration<Domain.Native.FileGroup>
        {
            var config = (EsiaDesktopUploadConfiguration)jobManager.GetConfiguration<T>(job.Id);
            return ActivatorUtilities.CreateInstance<EsiaDesktopJob>(services, job.Id, config);
        }

        /// <summary>
        /// Unlike the Esia and review jobs, which receive only the id, the transfer jobs receive
        /// the full JobDefinition. The inner job is then passed to LicensedJob along with the
        /// license type it must check out.
        /// </summary>
        private IJob CreateIxvaroToRelativityJob(JobDefinition jobDefinition)
        {
            var config = jobManager.GetConfiguration<IxvaroToRelativityConfiguration>(jobDefinition.Id);
            var inner = ActivatorUtilities.CreateInstance<IxvaroToRelativityJob>(services, jobDefinition, config);
            return ActivatorUtilities.CreateInstance<LicensedJob>(services, LicenseType.IxvaroToRelativity, inner);
        }

        private IJob CreateIxvaroToRelativityOneJob(JobDefinition jobDefinition)
        {
            var config = jobManager.GetConfiguration<IxvaroToRelativityOneConfiguration>(jobDefinition.Id);
            var inner = ActivatorUtilities.CreateInstance<IxvaroToRelativityOneJob>(services, jobDefinition, config);
            return ActivatorUtilities.CreateInstance<LicensedJob>(services, LicenseType.IxvaroToRelativityOne, inner);
        }

        private IJob CreateRelativityToIxvaroJob(JobDefinition jobDefinition)
        {
            var config = jobManager.GetConfiguration<RelativityToIxvaroConfiguration>(jobDefinition.Id);
            var inner = ActivatorUtilities.CreateInstance<RelativityToIxvaroJob>(services, jobDefinition, config);
            return ActivatorUtilities.CreateInstance<LicensedJob>(services, LicenseType.RelativityToIxvaro, inner);
        }

        private IJob CreateRelativityOneToIxvaroJob(JobDefinition jobDefinition)
        {
            var config = jobManager.GetConfiguration<RelativityOneToIxvaroConfiguration>(jobDefinition.Id);
            var inner = ActivatorUtilities.CreateInstance<RelativityOneToIxvaroJob>(services, jobDefinition, config);
            // Both export directions use LicenseType.RelativityToIxvaro; only the import side distinguishes
            // the online target.
            return ActivatorUtilities.CreateInstance<LicensedJob>(services, LicenseType.RelativityToIxvaro, inner);
        }

        /// <summary>
        /// Shared by the simple review workflows and the load-ready redirect; builds a
        /// ReviewUploadJob over directory groups rather than file groups.
        /// </summary>
        private IJob CreateReviewDirectoryGroupUploadJob<T>(JobDefinition job) where T : ReviewUploadConfiguration<Domain.Native.DirectoryGroup>
        {
            var config = jobManager.GetConfiguration<T>(job.Id);
            return ActivatorUtilities.CreateInstance<ReviewUploadJob<Domain.Native.DirectoryGroup>>(services, job.Id, config);
        }

        /// <summary>
        /// Reached only from the two cloud connector branches of CreateReviewFileGroupUploadJob.
        /// </summary>
        private IJob CreateReviewCloudConnectorUploadJob<T>(JobDefinition job) where T : ReviewUploadConfiguration<Domain.Native.FileGroup>
        {
            var config = jobManager.GetConfiguration<T>(job.Id);
            return ActivatorUtilities.CreateInstance<ReviewUploadJob<Domain.Native.FileGroup>>(services, job.Id, config);
        }

        /// <summary>
        /// Reads the configuration once to decide which upload job to build. For the LoadReady,
        /// M365 and Purview upload types, another helper reads the configuration again under a
        /// different type and builds the job, so the first read only serves the choice. Any other
        /// upload type builds a file-group job with the configuration already read. For example, a
        /// NativeToReview definition whose UploadType is CloudConnector_Purview becomes a
        /// file-group job configured from PurviewToReviewUploadConfiguration.
        /// </summary>
        private IJob CreateReviewFileGroupUploadJob<T>(JobDefinition job) where T : ReviewUploadConfiguration<Domain.Native.FileGroup>
        {
            var config = (ReviewUploadConfiguration<Domain.Native.FileGroup>)jobManager.GetConfiguration<T>(job.Id); // Faux conversion to get at state.
            if (config.UploadType == ReviewUploadType.LoadReady)
                return CreateReviewDirectoryGroupUploadJob<LoadFileToReviewUploadConfiguration>(job);
            if (config.UploadType == ReviewUploadType.CloudConnector_M365)
                return CreateReviewCloudConnectorUploadJob<CloudToReviewUploadConfiguration>(job);
            if (config.UploadType == ReviewUploadType.CloudConnector_Purview)
                return CreateReviewCloudConnectorUploadJob<PurviewToReviewUploadConfiguration>(job);
            return ActivatorUtilities.CreateInstance<ReviewUploadJob<Domain.Native.FileGroup>>(services, job.Id, config);
        }
    }
}
