/*
 * Message that carries a job definition id and its upload progress, passing the id to its
 * filterable message base.
 */
using System;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Messages;

namespace DiscoveryPortal.Jobs;

public sealed record JobProgress(JobDefinitionId Id, JobUploadProgress Progress)
    : FilterableMessageRecord<JobDefinitionId>(Id);
