/*
 * Identifies which case and workspace a field map is requested for.
 */
namespace DiscoveryPortal.Api.Jobs.IxvaroToRelativity;

public sealed record GetFieldMapForWorkspaceRequest
{
    public Guid IxvaroCaseId { get; init; }

    public int RelativityWorkspaceId { get; init; }
}
