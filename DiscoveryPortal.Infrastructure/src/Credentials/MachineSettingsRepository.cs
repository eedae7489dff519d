/*
 * Settings repository bound to the IMachineDataStore passed in, with all behaviour inherited from
 * SettingsRepository.
 */
using DiscoveryPortal.Domain.Configuration;
using DiscoveryPortal.Infrastructure.Store;

namespace DiscoveryPortal.Infrastructure.Credentials
{
    internal sealed class MachineSettingsRepository : SettingsRepository, IMachineSettingsRepository
    {
        public MachineSettingsRepository(IMachineDataStore dataStore) : base(dataStore)
        {
        }
    }
}
