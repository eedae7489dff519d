/*
 * Holds the workspace name and total document count that the managers return for a search URL.
 */
namespace DiscoveryPortal.Domain.Relativity;

public class RelativityQueryInformation
{
	public string WorkspaceName { get; set; }

	public int TotalDocumentsCount { get; set; }
}
