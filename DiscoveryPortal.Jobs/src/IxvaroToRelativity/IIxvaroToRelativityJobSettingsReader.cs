using DiscoveryPortal.Domain.Configuration;

namespace DiscoveryPortal.Jobs.IxvaroToRelativity;

/// <summary>
/// Adds no members of its own; it fixes the settings type to IxvaroToRelativityJobSettings.
/// </summary>
public interface IIxvaroToRelativityJobSettingsReader : ISettingsReader<IxvaroToRelativityJobSettings>
{
}
