using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Messages;

namespace DiscoveryPortal.Jobs;

/// <summary>
/// Message for an number of expected documents during a IXVARO export.
/// </summary>
public sealed record IxvaroExportTotalFilesExpected(JobDefinitionId Id, int TotalFiles)
    : FilterableMessageRecord<JobDefinitionId>(Id);
