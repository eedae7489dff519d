using DiscoveryPortal.Domain.Configuration;

namespace DiscoveryPortal.Jobs.RelativityToIxvaro
{
    /// <summary>
    /// Adds no members of its own; everything comes from ISettingsReader.
    /// </summary>
    public interface IRelativityToIxvaroJobSettingsReader : ISettingsReader<RelativityToIxvaroJobSettings>
    {
    }
}
