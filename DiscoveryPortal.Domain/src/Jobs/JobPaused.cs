/*
 * Message saying that the job with this definition id was paused.
 */
using DiscoveryPortal.Domain.Messages;

namespace DiscoveryPortal.Domain.Jobs;

public sealed record JobPaused(JobDefinitionId Id) : IMessage;
