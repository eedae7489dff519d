using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Messages;

namespace DiscoveryPortal.Jobs;

/// <summary>
/// Message for when IXVARO requests completes.
/// </summary>
public sealed record IxvaroExportComplete(JobDefinitionId Id, int ExportedDocumentCount)
    : FilterableMessageRecord<JobDefinitionId>(Id);
