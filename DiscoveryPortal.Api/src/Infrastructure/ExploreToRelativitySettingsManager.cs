/*
 * Stores and loads a Relativity job configuration for each workspace in the machine settings
 * repository. Both operations build the same key through GetKey, so a value saved for a workspace
 * is the one later returned for it.
 */
using DiscoveryPortal.Domain.Configuration;
using DiscoveryPortal.Domain.Relativity;
using DiscoveryPortal.Jobs.Relativity;

namespace DiscoveryPortal.Api.Infrastructure
{
	public sealed class ExploreToRelativitySettingsManager
    {
        private readonly IMachineSettingsRepository settingsRepository;

        public ExploreToRelativitySettingsManager(IMachineSettingsRepository exploreToRelativitySettingsRepository)
        {
            this.settingsRepository = exploreToRelativitySettingsRepository;
        }

        public RelativityJobConfiguration GetRelativityJobConfiguration(RelativityWorkspaceId relativityWorkspaceId)
        {
            string key = GetKey(relativityWorkspaceId);
            return settingsRepository.Get<RelativityJobConfiguration>(key);
        }

        public void SaveRelativityJobConfiguration(RelativityWorkspaceId relativityWorkspaceId, RelativityJobConfiguration relativityConfiguration)
        {
            string key = GetKey(relativityWorkspaceId);
            settingsRepository.Set(key, relativityConfiguration);
        }

        private string GetKey(RelativityWorkspaceId relativityWorkspaceId)
        {
            // The key is "rjc:" followed by the workspace id's string form. Changing this prefix
            // orphans configurations that were saved under the old key.
            return $"rjc:{relativityWorkspaceId}";
        }        
    }
}
