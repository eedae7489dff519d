/*
 * Message carrying a job definition id and the document errors reported for it.
 */
using System.Collections.Generic;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Messages;

namespace DiscoveryPortal.Jobs;

public sealed record DocumentsErrored(
    JobDefinitionId Id,
    IEnumerable<DocumentError> Errors)
    : FilterableMessageRecord<JobDefinitionId>(Id);
