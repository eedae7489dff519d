/*
 * Message for a resumed job, carrying its whole definition rather than only an id.
 */
using DiscoveryPortal.Domain.Messages;

namespace DiscoveryPortal.Domain.Jobs;

public sealed record JobResumed(JobDefinition Job) : IMessage;
