/*
 * Runs the file delete agent on a background task and reports how it ended, following the document
 * delete process pattern but without a database statistics step. The process record is marked as
 * started, and the FileDeleteProcessor runs on a pool thread while the process is updated every
 * ten seconds until it finishes. The recorded failure is either the exception thrown while
 * starting or waiting, or the processor's own LastException.
 */
using IXVARO.EdaData;
using IXVARO.Eda.Models;
using Task = System.Threading.Tasks.Task;
using System;
using IXVARO.EdaCommon;
using VELMELIA.Logging;

namespace IXVARO.Eda.Processes.Admin
{
    public class FileDeleteProcess : ProcessBase
    {
        public FileDeleteProcess(IEdaCase parentCase, ProcessConfig config)
            : base(parentCase, config)
        {
        }

        protected override Activities Activity => Activities.FileDelete;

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

                var processor = this.GetAgentProcessor<FileDeleteProcessor>();
                Task t = Task.Run(() =>
                {
                    processor.Execute();
                });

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
                VELMELIA.Logging.Log.Error($"An error occurred running the file delete agent: {ex.ToLogMessage(20)}");
                processorException = ex;
            }

            // Returning here on cancellation skips the final status line, so only the cancel
            // message is logged.
            if (IsCancelled())
            {
                Log.Info($"{Activity.ToString()} process was canceled");
                return;
            }

            VELMELIA.Logging.Log.Info($"{Activity.ToString()} process {(IsCancelled() ? "was canceled" : processorException != null ? "failed" : "completed")}");
        }
    }
}
