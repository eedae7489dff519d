/*
 * Base for repositories whose jobs can be cancelled. Subclasses register one cancel token per job
 * id in CancelTokens. CancelRequest only sets that token's RequestCancel flag, so the running job
 * must check the flag itself to stop. Listing and deleting jobs are left to subclasses.
 */
using Data.Wrangler.API.Interfaces.Common;
using DiscoveryPortal.Domain.DataWrangling;
using DiscoveryPortal.Domain.DataWrangling.Definitions;
using DiscoveryPortal.Domain.Jobs;
using VELMELIA.Logging;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace DiscoveryPortal.Infrastructure.DataWrangling
{
    public abstract class JobEnabledRepositoryBase : IJobEnabledRepositoryBase
    {
        /// <summary>
        /// Subclasses add and remove entries from request and worker threads, so the dictionary is concurrent.
        /// </summary>
        protected readonly IDictionary<JobDefinitionId, ICancelToken> CancelTokens;
        public abstract IList<WranglerBaseJobDefinition> GetJobs();
        protected JobEnabledRepositoryBase()
        {
            CancelTokens = new ConcurrentDictionary<JobDefinitionId, ICancelToken>();
        }

        public bool CancelRequest(JobDefinitionId jobId)
        {
            // Returns false without logging when no token is registered for the id, such as an
            // unknown job or one whose token a subclass has already removed.
            if (!CancelTokens.TryGetValue(jobId, out ICancelToken cancelToken)) return false;
            Log.Info("CancelToken found for job ID: {0}. Job will be cancelled.", jobId);
            // Cancellation is cooperative: the entry stays in the dictionary and nothing here
            // interrupts the job.
            cancelToken.RequestCancel = true;
            return true;
        }

        public abstract bool DeleteRequest(JobDefinitionId jobId);
    }
}
