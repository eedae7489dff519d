/*
 * Message carrying only a job definition id, with no other payload.
 */
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Messages;

namespace DiscoveryPortal.Jobs;

public sealed record LicensingFailure(JobDefinitionId Id) : FilterableMessageRecord<JobDefinitionId>(Id);
