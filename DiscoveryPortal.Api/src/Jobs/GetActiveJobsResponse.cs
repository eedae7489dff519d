/*
 * Response body for the active-jobs endpoint, carrying only running jobs.
 */
using System.Collections.Generic;

namespace DiscoveryPortal.Api.Jobs;

internal sealed record GetActiveJobsResponse
{
    public IReadOnlyCollection<ApiJobDefinition> Jobs { get; init; }
}
