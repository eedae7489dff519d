/*
 * Bundles a workspace's field map, both field lists and the configuration; the lists start empty
 * rather than null, while the configuration may stay null.
 */
using DiscoveryPortal.Jobs.IxvaroToRelativity;

namespace DiscoveryPortal.Api.Jobs.IxvaroToRelativity;

internal sealed record GetIxvaroConfigurationSettingsForWorkspaceResponse
{
    public List<FieldIdMapping<Ixvaro.IxvaroField, Api.Relativity.RelativityField>> FieldMap { get; init; } = new();

    public List<Ixvaro.IxvaroField> IxvaroFields { get; init; } = new();

    public List<Api.Relativity.RelativityField> RelativityFields { get; init; } = new();

    public IxvaroRelativityConfiguration IxvaroRelativityConfiguration { get; init; }
}
