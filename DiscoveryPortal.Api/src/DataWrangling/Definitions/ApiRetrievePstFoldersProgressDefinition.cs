/*
 * Turns a domain PST folder retrieval progress definition into an API record through Create,
 * copying file and folder counts, total size, elapsed time, per-item details and status, and
 * converting the identifier to a string.
 */
using System;
using System.Collections.Generic;

using DiscoveryPortal.Domain.DataWrangling.DataObjects;
using DiscoveryPortal.Domain.DataWrangling.Definitions;
using DiscoveryPortal.Domain.Jobs;

namespace DiscoveryPortal.Api.DataWrangling.Definitions;

public sealed record ApiRetrievePstFoldersProgressDefinition
{
    public int CompletedFiles { get; init; }
    public TimeSpan ElapsedTime { get; init; }
    public string Id { get; init; }
    public int TotalFoldersCount { get; init; }
    public long TotalFoldersSize { get; init; }
    public int TotalFiles { get; init; }
    /// <summary>
    /// Create assigns the domain sequence reference directly, so this record and its source share
    /// one enumerable rather than a copy.
    /// </summary>
    public IEnumerable<RetrievePstProgressDetail> ProgressDetails { get; init; }
    public JobStatusEnum Status { get; init; }

    public static ApiRetrievePstFoldersProgressDefinition Create( RetrievePstFoldersProgressDefinition jobDefinition ) =>
        new()
        {
            CompletedFiles   = jobDefinition.CompletedFiles, ElapsedTime = jobDefinition.ElapsedTime,
            ProgressDetails  = jobDefinition.ProgressDetails, TotalFiles = jobDefinition.TotalFiles,
            TotalFoldersCount   = jobDefinition.TotalFoldersCount, TotalFoldersSize = jobDefinition.TotalFoldersSize,
            Id                  = jobDefinition.Id.ToString(), Status               = jobDefinition.Status
        };
}
