/*
 * Finalizes one processing session. It syncs the state of the session's sources that are in None
 * or ProcessingPending, sends a LANROZO callback for those sources when IsPriviDorProcessing is
 * set and an activity family was assigned, and marks the session complete even when an earlier
 * step throws.
 */
using VELMELIA.Logging;
using IXVARO.Eda.Models;
using IXVARO.Eda.Models.CaseModels.Operations;
using IXVARO.EdaData;
using IXVARO.EdaData.Sources;

namespace IXVARO.Eda.Processes.SessionProcessing
{
    public class FinalizeProcessingProcessor : AgentProcessorBase
    {
        /// <summary>
        /// Set by the ActivityFamily setter and cleared after a callback is sent, so each family
        /// assignment produces at most one callback.
        /// </summary>
        private bool hasActivityFamily;
        private ActivityFamily _activityFamily;
        public ActivityFamily ActivityFamily
        {
            get
            {
                return _activityFamily;
            }
            set
            {
                _activityFamily = value;
                hasActivityFamily = true;
            }
        }

        public override void Execute()
        {
            try
            {
                Log.Info("Beginning Processing finalization");
                Log.Info("Processing Session Id: {0}", ProcessingSessionId);

                // Sync sources
                Log.Info("Synchronizing sources state.");

                // Source ids are fetched once, and the same list drives both the state sync and
                // the sources handed to the callback.
                var sourceIds = EdaCase.SourceModel.GetSourceIdsForSourceStates(new[] { SourceState.None, SourceState.ProcessingPending }, ProcessingSessionId);
                EdaCase.SourceModel.SyncSourceState(sourceIds);

                var sources = EdaCase.SourceModel.GetSourcesForIds(sourceIds);

                // lanrozo callback
                if (EdaCase.Properties.IsPriviDorProcessing && hasActivityFamily )
                {
                    Log.Info("Sending LANROZO callback.");

                    var callback = new LANROZOCallbacks();
                    // Only Import and Export send a callback; any other family sends nothing but
                    // still clears the flag.
                    switch (ActivityFamily)
                    {
                        case ActivityFamily.Import:
                            callback.ProcessingComplete(EdaCase, sources);
                            break;

                        case ActivityFamily.Export:
                            callback.PopulateComplete(EdaCase, sources);
                            break;
                    }
                    hasActivityFamily = false;
                }
            }
            finally
            {
                // The finally block marks the session complete even when syncing or the callback
                // throws, and that exception still propagates to the caller.
                var psModel = EdaCase.ProcessingSessionModel;
                psModel.MarkComplete(ProcessingSessionId);
            }

            Log.Info("Processing finalization complete");
        }
    }
}
