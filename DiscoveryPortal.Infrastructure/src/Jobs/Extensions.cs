/*
 * Adds predicate methods to JobDefinition through a C# extension block. Three of them compare
 * Status with a single JobStatusEnum value, and two match a source and target application pair.
 */
using DiscoveryPortal.Domain.Jobs;

namespace DiscoveryPortal.Infrastructure.Jobs;

public static class Extensions
{
    extension(JobDefinition job)
    {
        public bool IsCancelled()
        {
            return job.Status == JobStatusEnum.Cancelled;
        }

        public bool IsExploreToRelativityJob()
        {
            // The property pattern returns false for a null job, while the Status checks
            // dereference the job.
            return job is { SourceApplication: SourceApplication.Explore, TargetApplication: TargetApplication.Relativity };
        }

        public bool IsNativeToReview()
        {
            return job is { SourceApplication: SourceApplication.Native, TargetApplication: TargetApplication.Review };
        }

        public bool IsPaused()
        {
            return job.Status == JobStatusEnum.Paused;
        }

        public bool IsResuming()
        {
            return job.Status == JobStatusEnum.Resuming;
        }
    }
}
