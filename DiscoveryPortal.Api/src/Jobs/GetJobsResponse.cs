/*
 * Response body carrying every job the job manager returns, whatever its status.
 */
using System.Collections.Generic;

namespace DiscoveryPortal.Api.Jobs;

public sealed class GetJobsResponse
{
    public IReadOnlyCollection<ApiJobDefinition> Jobs { get; set; }
}
