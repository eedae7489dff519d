/*
 * Names the workspace, search, batch size, search URL, workspace name and document count for a
 * source job.
 */
namespace DiscoveryPortal.Jobs.Relativity;

public interface IRelativityOneSourceJobConfiguration
{
	int RelativityWorkspaceId { get; }
	int RelativitySearchId { get; }
	int RelativityDocumentBatchSize { get; }
	string SearchUrl { get; }
	string WorkspaceName { get; }
	int DocumentCount { get; }
}
