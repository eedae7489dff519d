/*
 * Snapshot of a source-retrieval job's progress for the API, built by Create from the domain
 * RetrieveSourcesProgressDefinition. Every property is copied one to one except Id, which is
 * turned into a string with ToString. All properties are init-only apart from RetrievalCancelled.
 */
using System;

namespace DiscoveryPortal.Api.DataWrangling.Definitions;

public sealed record ApiRetrieveSourcesProgressDefinition
{
  public string CurrentDirectory { get; init; }
  public string CurrentFile { get; init; }
  public long CurrentFileSize { get; init; }
  public string CurrentFiletype { get; init; }
  public int DirectoriesVisited { get; init; }
  public bool EnhancedFileIdentification { get; init; }
  public int FilesRetrieved { get; init; }
  public double FilesRetrievedThroughput { get; init; }
  public long FilesSize { get; init; }
  public string Id { get; init; }
  /// <summary>
  /// Unlike the other properties it has a public setter, so it can be changed after Create returns.
  /// </summary>
  public bool RetrievalCancelled { get; set; }
  public bool RetrievalComplete { get; init; }
  public TimeSpan RetrievalElapsedTime { get; init; }
  public DiscoveryPortal.Domain.Jobs.JobStatusEnum Status { get; init; }

  /// <summary>
  /// Does not check jobDefinition for null, so a null argument throws NullReferenceException on the
  /// first member read.
  /// </summary>
  public static ApiRetrieveSourcesProgressDefinition Create(DiscoveryPortal.Domain.DataWrangling.Definitions.RetrieveSourcesProgressDefinition jobDefinition)
  {
    return new ApiRetrieveSourcesProgressDefinition
           {
             CurrentDirectory = jobDefinition.CurrentDirectory,
             CurrentFile = jobDefinition.CurrentFile,
             CurrentFileSize = jobDefinition.CurrentFileSize,
             CurrentFiletype = jobDefinition.CurrentFiletype,
             DirectoriesVisited = jobDefinition.DirectoriesVisited,
             FilesRetrieved = jobDefinition.FilesRetrieved,
             FilesRetrievedThroughput = jobDefinition.FilesRetrievedThroughput,
             FilesSize = jobDefinition.FilesSize,
             RetrievalCancelled = jobDefinition.RetrievalCancelled,
             RetrievalComplete = jobDefinition.RetrievalComplete,
             RetrievalElapsedTime = jobDefinition.RetrievalElapsedTime,
             EnhancedFileIdentification = jobDefinition.EnhancedFileIdentification,
             Id = jobDefinition.Id.ToString(),
             Status = jobDefinition.Status
           };

  }
}
