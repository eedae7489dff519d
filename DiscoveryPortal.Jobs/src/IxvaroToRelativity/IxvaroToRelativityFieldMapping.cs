using DiscoveryPortal.Domain.Fields;
using DiscoveryPortal.Domain.Relativity;
using DiscoveryPortal.Ixvaro.Fields;

namespace DiscoveryPortal.Jobs.IxvaroToRelativity
{
    /// <summary>
    /// Pairs one IxvaroField source with one RelativityField target and adds nothing to the base
    /// mapping.
    /// </summary>
    public sealed record IxvaroToRelativityFieldMapping : FieldMapping<IxvaroField, RelativityField>
    {
    }
}
