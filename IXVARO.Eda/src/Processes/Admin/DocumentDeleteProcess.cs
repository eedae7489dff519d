/*
 * Runs the document delete agent on a background task while keeping the process record updated,
 * then optionally refreshes database statistics and logs the outcome. The processor stores its own
 * errors in LastException instead of throwing them, so the failure comes from there unless
 * starting or waiting on the task throws. A cancellation seen before or after the run ends the
 * method with only a log line.
 */
using IXVARO.EdaData;
using IXVARO.Eda.Models;
using System;
using Task = System.Threading.Tasks.Task;
using IXVARO.EdaCommon;
using IXVARO.EdaCommon.Util;
using VELMELIA.Logging;

namespace IXVARO.Eda.Processes.Admin
{
    public class DocumentDeleteProcess : ProcessBase
    {
        public DocumentDeleteProcess(IEdaCase parentCase, ProcessConfig config)
            : base(parentCase, config)
        {
        }

        protected override Activities Activity => Activities.DocumentDelete;

        protected override void ExecuteProcess()
        {
            Exception processorException = null;
            try
            {
                UpdateProcess(true);

                if (IsCancelled())
                {
                    Log.Info($"{Activity.ToString()} process was canceled");
                    return;
                }

                var processor = this.GetAgentProcessor<DocumentDeleteProcessor>();
                Task t = Task.Run(() =>
                {
                    processor.Execute();
                });

                // Wait gives up after 10000 ms, so UpdateProcess(false) runs about every ten
                // seconds for as long as the deletes continue.
                while (!t.Wait(10000))
                {
                    UpdateProcess(false);
                }

                if (t.IsFaulted)
                {
                    processorException = t.Exception;
                    VELMELIA.Logging.Log.Error($"Deleting documents process failure. {processorException.ToLogMessage(20)}");
                }
                else
                {
                    processorException = processor.LastException;
                }

            }
            catch (Exception ex)
            {
                VELMELIA.Logging.Log.Error($"An error occurred running the document delete agent: {ex.ToLogMessage(20)}");
                processorException = ex;
            }

            // Returning here skips the statistics refresh and the final status line, even when the
            // processor finished.
            if (IsCancelled())
            {
                Log.Info($"{Activity.ToString()} process was canceled");
                return;
            }

            // Finish: complete update database statistics
            if (EdaCase.Properties.UpdateDbStats)
            {
                Log.Info("Updating DB Statistics");
                // A statistics failure is only a warning and does not change the failed or
                // completed status logged below.
                try
                {
                    EdaDbUtil.UpdateDbStats(EdaCase.Connector.GenerateConnectionString(), EdaCase.Properties.LongCommandTimeout);
                }
                catch (Exception e)
                {
                    VELMELIA.Logging.Log.Warning($"Error updating DB statistics: " + e.ToLogMessage(20));
                }
            }

            VELMELIA.Logging.Log.Info($"{Activity.ToString()} process {(IsCancelled() ? "was canceled" : processorException != null ? "failed" : "completed")}");
        }
    }
}
