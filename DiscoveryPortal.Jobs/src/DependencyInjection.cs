/*
 * Registers the job-running services in the container. Most services are transient, so each
 * resolution builds a new instance. JobRunnerProcess, JobUpdateWriter, JobQueueFactory and the
 * JobQueue are singletons, so one instance is shared by every consumer. Several registrations use
 * factory lambdas, so the settings, the queue and the Relativity API factories are built from
 * other registered services only when they are first requested.
 */
using DiscoveryPortal.DalveVan;
using DiscoveryPortal.Domain.Relativity;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Jobs.IxvaroToRelativity;
using DiscoveryPortal.Jobs.Licensing;
using DiscoveryPortal.Jobs.Ixvaro.DataDestination;
using DiscoveryPortal.Jobs.Ixvaro.DataSource;
using DiscoveryPortal.Jobs.Relativity;
using DiscoveryPortal.Jobs.Relativity.Destination;
using DiscoveryPortal.Jobs.Relativity.Source;
using DiscoveryPortal.Jobs.Review;
using DiscoveryPortal.Jobs.RelativityOneToIxvaro;
using DiscoveryPortal.Jobs.RelativityToIxvaro;
using DiscoveryPortal.Jobs.Ixvaro;
using Microsoft.Extensions.DependencyInjection;

namespace DiscoveryPortal.Jobs;

public static class DependencyInjection
{
    public static void AddJobInfrastructure(this IServiceCollection services)
    {
        // These two singletons hold one runner and one update writer for the container's lifetime,
        // so any state they keep is shared by every job.
        services.AddSingleton<IJobRunnerProcess, JobRunnerProcess>();
        services.AddSingleton<IJobUpdateWriter, JobUpdateWriter>();
        services.AddTransient<IIxvaroJobRepository, IxvaroJobRepository>();
        services.AddTransient<IJobFactory, JobFactory>();
        services.AddTransient<IJobQueuer, JobQueuer>();
        services.AddTransient<IIxvaroDataReaderFactory, IxvaroDataReaderFactory>();
        services.AddTransient<IRelativityReaderFactory, RelativityReaderFactory>();
        services.AddTransient<IRelativityOneReaderFactory, RelativityOneReaderFactory>();
        services.AddTransient<IRelativityReader, RelativityReader>();
        services.AddTransient<IRelativityOneReader, RelativityOneReader>();
        services.AddTransient<IRelativityWriterFactory, RelativityWriterFactory>();
        services.AddTransient<IRelativityOneWriterFactory, RelativityOneWriterFactory>();
        services.AddTransient<IRelativityWriter, RelativityWriter>();
        services.AddTransient<IRelativityOneWriter, RelativityOneWriter>();
        services.AddTransient<IIxvaroReadyToRun, IxvaroReadyToRunChecker>();
        services.AddTransient<IIxvaroWriterFactory, IxvaroWriterFactory>();
        services.AddTransient<IIxvaroWriter, IxvaroWriter>();
        services.AddTransient<IIxvaroDataReader, IxvaroDataReader>();
        services.AddTransient<JobProgressManager>();
        services.AddTransient<IxvaroDocumentTracker>();
        services.AddTransient<IxvaroExportJobConfiguration>();

        // The review, transfer and licensed jobs are registered by concrete class, so callers
        // resolve them by type rather than through an interface.
        services.AddTransient<ReviewUploadJob<Domain.Native.DirectoryGroup>>();
        services.AddTransient<ReviewUploadJob<Domain.Native.FileGroup>>();
        services.AddTransient<IxvaroToRelativityJob>();
        services.AddTransient<RelativityToIxvaroJob>();
        services.AddTransient<IxvaroToRelativityOneJob>();
        services.AddTransient<RelativityOneToIxvaroJob>();
        services.AddTransient<LicensedJob>();

        services.AddReview();

        // Because this is transient, each resolution calls Read() again rather than reusing one
        // settings object. The ! only silences nullability, so an unregistered reader surfaces as
        // a NullReferenceException at resolution time.
        services.AddTransient<JobRunnerSettings>(s =>
            s.GetService<IJobRunnerSettingsReader>()!.Read());

        services.AddSingleton<JobQueueFactory>();
        // The queue is created by the factory on first request and then reused, because the
        // registration is a singleton.
        services.AddSingleton<JobQueue>(s => s.GetService<JobQueueFactory>()!.CreateQueue());

        // The factory receives a delegate rather than a configuration. RelativityManager is
        // resolved and GetConfiguration runs each time the delegate is invoked, not when this
        // registration runs.
        services.AddTransient<RelativityApiFactory>(s =>
            new RelativityApiFactory(() =>
                s.GetService<RelativityManager>()!.GetConfiguration()));
        services.AddTransient<RelativityOneApiFactory>(s =>
            new RelativityOneApiFactory(() =>
                s.GetService<RelativityOneManager>()!.GetConfiguration()));
    }
}
