using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DiscoveryPortal.DalveVan;
using DiscoveryPortal.Domain;
using DiscoveryPortal.Domain.DataWrangling;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Licensing;
using DiscoveryPortal.Domain.Messages;
using DiscoveryPortal.Domain.Native;
using DiscoveryPortal.Domain.Review;
using DiscoveryPortal.Infrastructure;
using DiscoveryPortal.Jobs.Licensing;
using DiscoveryPortal.Jobs.Review;
using DiscoveryPortal.LoadFile;
using Microsoft.Extensions.DependencyInjection;

namespace DiscoveryPortal.Jobs.Tests
{
    /// <summary>
    /// The job engine joined by AddJobInfrastructure, over the program's in-memory bus and in-memory
    /// stores for the 032 repositories.
    /// </summary>
    internal sealed class Engine : IDisposable
    {
        /// <summary>
        /// Built from its own provider, so the engine uses the program's bus type. The same
        /// instance is registered in Services below, so MessageLog and the engine share it.
        /// </summary>
        public readonly IMessageBus Bus = ProgramBus();

        // The program's in-memory bus, as 032's AddPortalInfrastructure registers it.
        private static IMessageBus ProgramBus()
        {
            var services = new ServiceCollection();
            services.AddPortalInfrastructure();
            return services.BuildServiceProvider().GetRequiredService<IMessageBus>();
        }

        public readonly MemoryJobRepository Jobs = new();
        public readonly MemoryCredentialRepository Credentials = new();
        public readonly MemoryJobExecutionRepository Executions = new();
        public readonly MessageLog Messages;
        public readonly ServiceProvider Services;
        private readonly CancellationTokenSource host = new();
        private Task runner;

        public Engine(ReviewSettings settings, ILicensingService licensing = null, int maxJobs = 2)
        {
            ProgramJson.Ensure();
            // Subscribes before any job exists, so no JobCreated is missed.
            Messages = new MessageLog(Bus);
            var services = new ServiceCollection();
            // Registered as instances, so the test's Jobs, Credentials and Executions are the very
            // objects the engine uses.
            services.AddSingleton<IMessageBus>(Bus);
            services.AddSingleton<IJobRepository>(Jobs);
            services.AddSingleton<ICredentialRepository>(Credentials);
            services.AddSingleton<IJobExecutionRepository>(Executions);
            services.AddSingleton<IPstWranglerRepository>(new NoPstWranglerRepository());
            // The load-file reader is only used by self-service load-file uploads (its repository
            // lives in 032).
            services.AddSingleton(new LoadFileManager(null));
            services.AddSingleton<JobManager>();
            services.AddSingleton(settings);
            services.AddSingleton(new DalveVan.DalveVan(settings));
            if (licensing != null) services.AddSingleton(licensing);

            services.AddJobInfrastructure();
            // The runner's settings as the program's settings reader gives them, with a short pass.
            services.AddTransient<JobRunnerSettings>(_ => new JobRunnerSettings { MaxConcurrentJobs = maxJobs, TaskIterationWaitSeconds = 1 });
            Services = services.BuildServiceProvider();

            Manager = Services.GetRequiredService<JobManager>();
            // JobQueuer's IXVARO and review-platform collaborators are only read for those jobs.
            Queuer = new JobQueuer(Manager, null, null, null, null, Credentials, null);
        }

        public JobManager Manager { get; }
        public IJobQueuer Queuer { get; }
        public JobQueue Queue => Services.GetRequiredService<JobQueue>();

        public Task StartRunner()
        {
            var process = Services.GetRequiredService<IJobRunnerProcess>();
            // LongRunning gives the runner's loop its own thread instead of a pool thread.
            runner = Task.Factory.StartNew(() => process.Start(host.Token), TaskCreationOptions.LongRunning);
            return runner;
        }

        public JobDefinition WaitFor(JobDefinitionId id, Func<JobDefinition, bool> condition, int seconds = 60)
        {
            // Checks every 100 ms until the condition holds. On timeout, the message carries the
            // job's last status and status message.
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                var job = Jobs.GetJob(id);
                if (condition(job)) return job;
                if (DateTime.UtcNow > until)
                    throw new TimeoutException($"Job {id} stayed {job.Status}: {job.StatusMessage}");
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            // Cancel first, then wait up to 10 seconds for the runner, then dispose, so a running
            // pass does not meet disposed services. runner is null if StartRunner was never
            // called.
            host.Cancel();
            runner?.Wait(TimeSpan.FromSeconds(10));
            Services.Dispose();
        }
    }

    /// <summary>Records every job message sent on the bus, in order.</summary>
    internal sealed class MessageLog :
        IMessageListener<JobCreated>, IMessageListener<JobStarted>, IMessageListener<JobCompleted>,
        IMessageListener<JobFailed>, IMessageListener<JobCancelled>, IMessageListener<JobPaused>,
        IMessageListener<JobResumed>, IMessageListener<JobProgress>, IMessageListener<LicensingFailure>,
        IMessageListener<JobDeletedMessage>, IMessageListener<EngineShutdownMessage>
    {
        /// <summary>
        /// The bus may call Handle from the runner's threads, and a concurrent queue keeps the
        /// arrival order without a lock.
        /// </summary>
        public readonly ConcurrentQueue<IMessage> All = new();

        /// <summary>
        /// The cast picks the Subscribe overload that takes IMessageListener.
        /// </summary>
        public MessageLog(IMessageBus bus) => bus.Subscribe((IMessageListener)this);

        public IEnumerable<T> Of<T>() => All.OfType<T>();

        public void Handle(JobCreated message) => All.Enqueue(message);
        public void Handle(JobStarted message) => All.Enqueue(message);
        public void Handle(JobCompleted message) => All.Enqueue(message);
        public void Handle(JobFailed message) => All.Enqueue(message);
        public void Handle(JobCancelled message) => All.Enqueue(message);
        public void Handle(JobPaused message) => All.Enqueue(message);
        public void Handle(JobResumed message) => All.Enqueue(message);
        public void Handle(JobProgress message) => All.Enqueue(message);
        public void Handle(LicensingFailure message) => All.Enqueue(message);
        public void Handle(JobDeletedMessage message) => All.Enqueue(message);
        public void Handle(EngineShutdownMessage message) => All.Enqueue(message);
    }
}
