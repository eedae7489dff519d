namespace DiscoveryPortal.Domain.Configuration;

/// <summary>
/// Settings kept for the current user.
/// </summary>
public interface IUserSettingsRepository : ISettingsRepository
{
}
