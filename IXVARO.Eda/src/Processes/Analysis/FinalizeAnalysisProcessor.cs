/*
 * Finishes analysis for one processing session in three fixed steps: an optional database
 * statistics refresh, a family filter data update and a source state update. The caller sets
 * ProcessingSessionId before calling Execute, and the later steps read it. Only the statistics
 * step swallows its errors; an exception from the family or source step leaves Execute.
 */
using IXVARO.EdaData;
using IXVARO.EdaCommon.Util;
using IXVARO.Eda.Repositories;
using System.Collections.Generic;
using System.Linq;
using IXVARO.Eda.Models;
using IXVARO.Eda.Models.CaseModels.Metadata;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.Logging;

namespace IXVARO.Eda.Processes.Analysis
{
    /// <summary>
    /// Agent that handles processing during the final stages of analysis.
    /// </summary>
    public class FinalizeAnalysisProcessor : AgentProcessorBase
    {
        public override void Execute()
        {
            Log.Info("Beginning Analysis Finalization");
            Log.Info("Processing Session Id: {0}", ProcessingSessionId);

            UpdateDbStats();
            UpdateFamilyFilterData();
            UpdateSourceStates();

            Log.Info("Analysis Finalization complete");
        }

        private void UpdateDbStats()
        {
            if (EdaCase.Properties.UpdateDbStats)
            {
                Log.Info("Updating DB Statistics");
                // A failure here is only logged as a warning, so the family and source steps still
                // run.
                try
                {
                    EdaDbUtil.UpdateDbStats(EdaCase.Connector.GenerateConnectionString(), EdaCase.Properties.LongCommandTimeout);
                }
                catch (System.Exception e)
                {
                    VELMELIA.Logging.Log.Warning($"Error updating DB statistics: " + e.ToLogMessage(20));
                }
            }
        }

        private void UpdateFamilyFilterData()
        {
            Log.Info("Updating count, size, upper and lower dates for families");
            // The update is scoped by ProcessingSessionId, which must already be set by the
            // caller.
            EdaCase.InventoryItemModel.UpdateFamilyFilterables(ProcessingSessionId);
        }

        private void UpdateSourceStates()
        {
            IEnumerable<int> sourceIds = EdaCase.ProcessingSessionModel.GetProcessingSessionSourceIds(ProcessingSessionId);
            
            //If no source ids were returned, we should finalize all sources left in an unfinalized state
            if (sourceIds.IsNullOrEmpty())
                sourceIds = EdaCase.SourceModel.GetSourcesIdsForAnalysisStates(new[] { AnalysisState.Complete }, ProcessingSessionId);

            // The ids are joined with a comma and a space, so sources 3 and 8 log as Ids[3, 8].
            Log.Info($"Sources being finalized = Ids[{string.Join(", ", sourceIds)}]");

            Log.Info("Updating source statistics");
            EdaCase.SourceModel.SynchronizeAnalysisCounters(sourceIds);
            EdaCase.SourceModel.SynchronizeExceptionCounters(sourceIds);

            Log.Info("Synchronizing source states");
            EdaCase.SourceModel.SyncAnalysisState(sourceIds);

            // Document counts for the same sources are gathered into one notification, which is
            // labeled with the PreviewAndCulling activity before it is sent.
            NotificationData notificationData = EdaCase.SourceModel.GetAnalysisDocumentCountsForSources(sourceIds);
            notificationData.Activity = Activities.PreviewAndCulling;
            SendNotifications(notificationData);
        }
    }
}
