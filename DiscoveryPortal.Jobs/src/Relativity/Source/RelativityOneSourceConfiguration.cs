/*
 * Paging and target settings for a reader: page size, expected document total, search and
 * workspace.
 */
namespace DiscoveryPortal.Jobs.Relativity.Source;

internal record RelativityOneSourceConfiguration
{
  public int BatchSize { get; init; }
  public int DocumentCount { get; init; }
  public int RelativitySearchId { get; init; }
  public int RelativityWorkspaceId { get; init; }
}
