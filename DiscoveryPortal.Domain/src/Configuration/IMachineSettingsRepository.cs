namespace DiscoveryPortal.Domain.Configuration;

/// <summary>
/// Settings kept for the whole machine.
/// </summary>
public interface IMachineSettingsRepository : ISettingsRepository
{
}
