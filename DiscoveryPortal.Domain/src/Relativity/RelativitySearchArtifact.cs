/*
 * Holds the workspace id, search id and name that the managers return for a search URL.
 */
namespace DiscoveryPortal.Domain.Relativity;

public class RelativitySearchArtifact
{
	public int WorkspaceId { get; set; }

	public int SearchId { get; set; }

	public string Name { get; set; }
}
