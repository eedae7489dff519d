/*
 * Saves near-duplicate settings to the case and decides what follow-up work the change needs.
 * UpdateProperties compares the edited properties with the case before copying them over. A new
 * comparison threshold is pushed into an installed near-duplicate project, which then has its
 * indexing reset. A changed on/off switch either queues work or cancels running near-duplicate
 * indexing agents. Queued work is added as a job, and then the case is marked as having work
 * pending.
 */
using System.Linq;
using IXVARO.Eda;
using IXVARO.Eda.Analytics;
using IXVARO.Eda.Models;
using IXVARO.EdaData;
using IXVARO.EdaData.Management;
using Ixvaro.EdaIntegration.Case;
using EdaIntegrationContract.NearDuplicate;

namespace Ixvaro.EdaIntegration.NearDuplicate
{
    public class NearDuplicateManager : INearDuplicateManager
    {
        internal NearDuplicateManager(ApiEnvironment env, IEdaCase edaCase)
        {
            EdaCase = edaCase;
            _environment = env;
            Properties = new NearDuplicateProperties(EdaCase.Properties) {ExcludedContent = new ExcludedContentManager(EdaCase)}; //EDA-9394 add ExcludedContentManager object to NDProperties
        }
        public INearDuplicateProperties Properties { get; private set; }
        public void UpdateProperties()
        {
            // Both comparisons must run before CopyTo, because it overwrites the case values and
            // would make them equal.
            var weHaveAnNdEngine = Properties.NearDupeComparisonThreshold != EdaCase.Properties.NearDupeComparisonThreshold;
            var weHaveAToggleChange = Properties.NearDupeEnabled != EdaCase.Properties.NearDupeEnabled;
            ((NearDuplicateProperties)Properties).CopyTo(EdaCase.Properties);

            // With no inventory items, the settings are still saved and the threshold is still
            // applied to the project, but no job is queued.
            var hasItems = EdaCase.InventoryItemModel.GetCountOfInventoryItems() > 0;
            var alterTheCase = false;
            if (weHaveAnNdEngine)
            {
                var neardupean = NearDuplicateProjectFactory.Create(EdaCase);
                // The threshold and the reset are applied only when the project's schema is
                // installed; otherwise only the saved case property carries the new value.
                if (neardupean.IsSchemaInstalled())
                {
                    neardupean.SetComparisonThreshold(Properties.NearDupeComparisonThreshold);
                    neardupean.ResetIndexing();
                }

                if (hasItems)
                {
                    alterTheCase = true;
                }
            }
            // The delay read here was just written by CopyTo, so StartAutomatically means enabled
            // and WaitForUser means disabled.
            if (weHaveAToggleChange && hasItems)
            {
                switch (EdaCase.Properties.NearDupeDelay)
                {
                    case ProcessDelayActions.StartAutomatically:
                        alterTheCase = true;
                        break;
                    case ProcessDelayActions.WaitForUser:
                        // Only this case's agents that are running near-duplicate indexing are
                        // cancelled; agents on other activities keep running.
                        var ndAlls = EdaCase.EdaEnvironment.EdaAgents
                            .GetAllNonCancelledAgentsForCase(EdaCase.Properties.Uuid)
                            .Where(x => x.IsProcessRunning() && x.Activity == Activities.NearDuplicateIndexing);

                        foreach (var ndAgent in ndAlls)
                        {
                            EdaCase.EdaEnvironment.EdaAgents.CancelAgent(ndAgent.Uid);
                        }
                        break;
                }
            }
            if (alterTheCase)
            {
                EdaCase.JobsModel.AddJob(Activities.NearDuplicateIndexing);
                _environment.EdaEnvironment.CaseListings.SetWorkPendingState(EdaCase, true);
            }
        }

        private readonly IEdaCase EdaCase;
        private readonly ApiEnvironment _environment;
    }
}
