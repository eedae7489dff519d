/*
 * Message reporting a job's failure, with its id and the raised exception.
 */
using System;
using DiscoveryPortal.Domain.Messages;

namespace DiscoveryPortal.Domain.Jobs;

public sealed record JobFailed(JobDefinitionId Id, Exception Exception) : IMessage;
