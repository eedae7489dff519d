/*
 * Holds a Relativity read's batch size, document count, search id and workspace id as init-only
 * values.
 */
namespace DiscoveryPortal.Jobs.Relativity.Source
{
	internal record RelativitySourceConfiguration
	{
		public int BatchSize { get; init; }
		public int DocumentCount { get; init; }
		public int RelativitySearchId { get; init; }
		public int RelativityWorkspaceId { get; init; }
	}
}
