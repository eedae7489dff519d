/*
 * Finalizes one export by looking up its row, completing its IXVARO session or counting its
 * exported items, synchronizing export counters, sending notifications, deleting the
 * extracted-native-files directory and marking the export Complete. An exception during
 * finalization records the export as failed and sets its in-memory state to Error. That Error
 * state suppresses both the notifications and the Complete update. A notification failure is only
 * logged, so cleanup and the state update still run.
 */
using System;
using VELMELIA.Logging;
using IXVARO.Eda.Models;
using IXVARO.EdaData;
using IXVARO.EdaData.Exports;
using IXVARO.Eda.Models.CaseModels;
using IXVARO.Eda.Processes.Export.IxvaroDirect.Interop;

namespace IXVARO.Eda.Processes.Export
{
    using Export = IXVARO.EdaData.Exports.Export;

    public class FinalizeExportProcessor : AgentProcessorBase
    {
        /// <summary>
        /// PrimaryKey to the exports table for the export to finalize.
        /// </summary>
        public int ExportId { get; set; }

        /// <summary>
        /// Filled with doc and error counts by FinalizeIxvaro and read later by SendNotifications,
        /// so finalization has to run first.
        /// </summary>
        private readonly NotificationData Notification = new NotificationData {Activity = Activities.Export};

        #region Public Methods

        public override void Execute()
        {
            // An ExportId of 0 selects the currently active export instead of a specific row.
            Export export = ExportId == 0 ? EdaCase.ExportModel.GetActiveExport() : EdaCase.ExportModel.GetExport(ExportId);
            if (export == null)
            {
                Log.Error($"Unable to find export in the database [ID:{ExportId}]");
                return;
            }

            try
            {
                Log.Info("Processing Session Id: {0}", ProcessingSessionId);
                FinalizeIxvaro(export);
                Log.Info("Synchronizing export counters.");
                EdaCase.SourceModel.SynchronizeExportCounters();
            }
            catch (Exception e)
            {
                Log.Error($"Error finalizing export: {e.ToLogMessage()}");
                EdaCase.ExportModel.ExportFailed(export.ID, e);
                // Setting the in-memory state as well lets the later checks skip notifications and
                // the Complete update.
                export.State = ExportState.Error;
            }

            try
            {
                // Send notifications if the export wasn't cancelled or errored 
                if (!export.Cancelled && export.State != ExportState.Error)
                {
                    SendNotifications(Notification);
                }
            }
            catch (Exception e)
            {
                Log.Warning("Generating the notifications for the export failed: " + e.ToLogMessage());
            }

            // Cleanup the extraction dir
            TryDeleteDirectory(Eda.Models.EdaCaseInfo.GetCaseDirectory(EdaCase.HomeDir, CaseDirectories.ExtractedNativeFiles), true);

            // An export that was already in Error, or was set to Error above, is not marked
            // Complete; a cancelled export still is.
            if (export.State != ExportState.Error)
            {
                EdaCase.ExportModel.UpdateState(export.ID, ExportState.Complete);
            }
        }

        private void FinalizeIxvaro(Export export)
        {
            // Cancelled or errored exports skip finalization, so the notification counts keep
            // their defaults.
            if (export.Cancelled || export.State == ExportState.Error)
            {
                return;
            }

            if (export.Type == ExportType.IXVARODirect)
            {
                Log.Info("Finalizing IXVARO.");
                string sIxvaroCaseIni = export.GetExportConfig().IxvaroCaseIni;
                var ixvaroFileTypeDatabase = EdaCase.EdaEnvironment.SharedProperties.IxvaroFileTypeDatabaseRaw;
                IIxvaroCase ixvaroCase = new IxvaroCaseImpl(new IxvaroInterop.IxvaroIntegration().CaseManager.Open(sIxvaroCaseIni, ixvaroFileTypeDatabase));
                var session = ixvaroCase.GetSession(export.IxvaroSessionId);

                ixvaroCase.UpdateDocOrderForDocumentsInSession(session);

                // Complete the session in the ixvaro case
                session.Status = export.State == ExportState.Error ? IxvaroInterop.EdSessions.EdSessionStatus.Aborted :
                                     IsCancelled() ? IxvaroInterop.EdSessions.EdSessionStatus.Cancelled : IxvaroInterop.EdSessions.EdSessionStatus.Completed;

                // Counts are read from the session before CompleteSession closes it.
                Notification.DocCount = session.RecordsWritten;
                Notification.ErrorCount = session.Errors;

                ixvaroCase.CompleteSession(session);

                // Update the ixvaro dupe ids if we were following EDL compatibility mode and had a messageId matate
                var duplicatesFilter = EdaCase.FiltersModel.Filters.DuplicatesFilter;
                // Dupe ids are rewritten only when EDL compatibility is on and the duplicates
                // filter is enabled but not excluding items.
                if (EdaCase.Properties.EDLCompatibilityEnabled && duplicatesFilter.IsEnabled && !duplicatesFilter.IsExcludingItems)
                {
                    ixvaroCase.UpdateEdaDupeId();
                }
            }
            else
            {
                Notification.DocCount = EdaCase.ExportItemsModel.GetCountOfItemsInExport(export.ID);

                // ErrorCount is queried, with the flag set, only when at least one item was
                // exported; otherwise it keeps its default.
                if (Notification.DocCount > 0)
                {
                    Notification.ErrorCount = EdaCase.ExportItemsModel.GetCountOfItemsInExport(export.ID, true);
                }
            }
        }

        #endregion Public Methods
    }
}
