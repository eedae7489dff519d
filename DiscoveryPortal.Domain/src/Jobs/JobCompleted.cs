/*
 * Message saying that the job with this definition id finished.
 */
using DiscoveryPortal.Domain.Messages;

namespace DiscoveryPortal.Domain.Jobs;

public sealed record JobCompleted(JobDefinitionId Id) : IMessage;
