/*
 * Resolves an export, lets a subclass prepare the external target, then queues families for the
 * subclass's population process under the current processing session. The export is marked in
 * progress only after both steps succeed. An exception in either step marks the export failed and
 * stops before that state change. Subclasses supply ExportProcess and may override
 * PerformExternalInitialization.
 */
using IXVARO.Eda.Models;
using IXVARO.Eda.Processes;
using IXVARO.EdaData;
using System;
using VELMELIA.Logging;
using VELMELIA.GenUtils.Extensions;
using IXVARO.Eda.Util;
using IXVARO.EdaData.Exports;

namespace IXVARO.Eda.Processes.Export
{
    public abstract class PrepareExternalPopulateProcessorBase : AgentProcessorBase
    {
        public int ExportId { get; set; }

        protected abstract IXVARO.EdaData.Processes ExportProcess { get; }

        public override void Execute()
        {
            // An ExportId of 0 selects the active export instead of a specific one.
            var export = this.ExportId == 0
                ? EdaCase.ExportModel.GetActiveExport()
                : EdaCase.ExportModel.GetExport(this.ExportId);
            if (export == null)
            {
                Log.Error($"Unable to find export in the database [ID:{ExportId}]");
                // Returns without calling ExportFailed, because there is no export ID to record
                // the failure against.
                return;
            }

            try
            {
                Log.Info("Processing Session Id: {0}", ProcessingSessionId);

                PerformExternalInitialization(export);

                var queued = EdaCase.ProcessQueueModel.QueueForExternalCasePopulation(export.ID,
                    this.ExportProcess, ProcessingSessionId);
                Log.Info($"{queued:N0} families queued for {this.ExportProcess}.");
            }
            catch (Exception ex)
            {
                Log.Error($"Error generating export for {this.ExportProcess}: " + ex.ToLogMessage());
                EdaCase.ExportModel.ExportFailed(export.ID, ex);
                return;
            }

            // Reached only on success, since the catch returns early and so never overwrites a
            // failed export with InProgress.
            EdaCase.ExportModel.UpdateState(export.ID, ExportState.InProgress);
        }

        /// <summary>
        /// Does nothing by default. It runs before queueing, so anything it stores is in place when
        /// families are queued.
        /// </summary>
        protected virtual void PerformExternalInitialization(IXVARO.EdaData.Exports.Export export)
        {
        }
    }
}
