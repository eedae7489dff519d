/*
 * Message pairing a job definition id with a JobWaitingExternalStatus value.
 */
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Messages;

namespace DiscoveryPortal.Jobs;

public sealed record JobWaitingForExternal(JobDefinitionId Id, JobWaitingExternalStatus Status) : FilterableMessageRecord<JobDefinitionId>(Id);
