/*
 * Job settings for reading PST folders, with optional start and end dates; PstFilePaths defaults
 * to an empty list.
 */
using System;
using System.Collections.Generic;
using DiscoveryPortal.Domain.Jobs;

namespace DiscoveryPortal.Domain.DataWrangling.Configs;

public sealed record RetrievePstFoldersConfiguration : JobConfiguration
{
  public DateTime? FilterEndDate { get; init; }

  public DateTime? FilterStartDate { get; init; }

  public IList<string> PstFilePaths { get; init; } = new List<string>();
}
