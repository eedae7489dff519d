/*
 * Contract for announcing job changes, deletions and bulk loads, each as an asynchronous Task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using DiscoveryPortal.Domain.Jobs;

namespace DiscoveryPortal.Api.Infrastructure;

internal interface IJobBroadcaster
{
  Task JobChanged(JobDefinition jobDefinition);
  Task JobDeleted(JobDefinition jobDefinition);
  Task JobsLoaded(IEnumerable<JobDefinition> jobDefinitions);
}
