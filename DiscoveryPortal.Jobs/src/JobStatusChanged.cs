/*
 * Message carrying a job definition id and a free-text status message.
 */
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Messages;

namespace DiscoveryPortal.Jobs;

public sealed record JobStatusChanged(JobDefinitionId Id, string Message) : FilterableMessageRecord<JobDefinitionId>(Id);
