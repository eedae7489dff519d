/*
 * Builds a JobQueue from the stored jobs whose status is Created, Running or Resuming, sorted by
 * ascending Priority and then by creation time, and caps the queue with the configured
 * concurrent-job limit.
 */
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Messages;
using System.Linq;

namespace DiscoveryPortal.Jobs
{
    internal sealed class JobQueueFactory
    {
        private readonly IJobRepository jobRepository;
        private readonly IMessageBus messageBus;
        private readonly JobRunnerSettings settings;

        public JobQueueFactory(IMessageBus messageBus, IJobRepository jobRepository, JobRunnerSettings settings)
        {
            this.messageBus = messageBus;
            this.jobRepository = jobRepository;
            this.settings = settings;
        }

        public JobQueue CreateQueue()
        {
            // Running jobs are loaded into the waiting list, not the active list, so they take a
            // slot only after a JobStarted message for them.
            var queuedJobs = jobRepository.GetAllJobs()
                .Where(j => j.Status == JobStatusEnum.Created || j.Status == JobStatusEnum.Running || j.Status == JobStatusEnum.Resuming)
                .OrderBy(j => j.Priority)
                .ThenBy(j => j.Created)
                .ToList();

            return new JobQueue(messageBus, queuedJobs, settings.MaxConcurrentJobs);
        }
    }
}
