/*
 * Job settings for retrieving selected sources, covering custodian assignment, enhanced
 * identification threads and a file ID offset, with an empty path list by default.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using DiscoveryPortal.Domain.Jobs;

namespace DiscoveryPortal.Domain.DataWrangling.Configs;

public sealed record RetrieveSourcesConfiguration : JobConfiguration
{
  /// <summary>
  /// Defaults to true, and is the only property with a public setter, so it can change after
  /// construction.
  /// </summary>
  public bool AssignCustodians { get; set; } = true;

  public bool AssignSingleCustodian { get; init; }

  public uint CustodianMaxNameLength { get; init; } = 49;

  public uint EnhancedFileIdentificationThreads { get; init; }

  public string ExistingCustodian { get; init; } = string.Empty;

  public uint FileIdOffset { get; init; }

  public IList<string> SelectedSourcesPaths { get; init; } = new List<string>();

  public bool UseEnhancedIdentification { get; init; }
}
