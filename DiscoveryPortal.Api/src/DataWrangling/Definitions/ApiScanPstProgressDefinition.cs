/*
 * Snapshot of a PST scan job's progress for the API, built by Create from the domain
 * ScanPstProgressDefinition. Fields are copied as they are except Id, which becomes a string.
 * ProgressDetails is assigned by reference, so the snapshot shares the domain sequence instead of
 * copying it.
 */
using System;
using System.Collections.Generic;

using DiscoveryPortal.Domain.DataWrangling.DataObjects;

namespace DiscoveryPortal.Api.DataWrangling.Definitions;

public sealed record ApiScanPstProgressDefinition
{
  public TimeSpan ElapsedTime { get; init; }
  public int FilesCompleted { get; init; }
  public int FilesRepaired { get; init; }
  public string Id { get; init; }
  public IEnumerable<ScanProgressDetail> ProgressDetails { get; init; }
  public DiscoveryPortal.Domain.Jobs.JobStatusEnum Status { get; init; }

  public static ApiScanPstProgressDefinition Create(DiscoveryPortal.Domain.DataWrangling.Definitions.ScanPstProgressDefinition jobDefinition)
  {
    return new ApiScanPstProgressDefinition
           {
             ElapsedTime = jobDefinition.ElapsedTime,
             FilesCompleted = jobDefinition.FilesCompleted,
             FilesRepaired = jobDefinition.FilesRepaired,
             ProgressDetails = jobDefinition.ProgressDetails,
             Id = jobDefinition.Id.ToString(),
             Status = jobDefinition.Status
           };

  }
}
