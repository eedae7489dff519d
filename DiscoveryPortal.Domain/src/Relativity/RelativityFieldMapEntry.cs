/*
 * Pairs a source field name with the workspace field it maps to.
 */
namespace DiscoveryPortal.Domain.Relativity
{
    public sealed class RelativityFieldMapEntry
    {
        public string SourceField { get; init; }
        public string WorkspaceField { get; init; }
    }
}
