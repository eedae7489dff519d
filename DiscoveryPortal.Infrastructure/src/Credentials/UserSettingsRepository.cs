/*
 * Settings repository bound to the IUserDataStore given to it, with every operation inherited from
 * SettingsRepository.
 */
using DiscoveryPortal.Domain.Configuration;
using DiscoveryPortal.Infrastructure.Store;

namespace DiscoveryPortal.Infrastructure.Credentials
{
    internal sealed class UserSettingsRepository : SettingsRepository, IUserSettingsRepository
    {
        public UserSettingsRepository(IUserDataStore dataStore) : base(dataStore)
        {
        }
    }
}
