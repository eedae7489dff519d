/*
 * A workspace's typed id and display name, both set only at initialization.
 */
namespace DiscoveryPortal.Domain.Relativity;

public sealed class RelativityWorkspace
{
	public RelativityWorkspaceId Id { get; init; }

	public string Name { get; init; }
}
