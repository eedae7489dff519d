/*
 * Processes one resizing session by giving a ResizingProcessor the case's batch size and attempt
 * limit, running it, and then rethrowing any error it recorded.
 */
using IXVARO.EdaData;
using IXVARO.Eda.Models;

namespace IXVARO.Eda.Processes.Resizing
{
    /// <inheritdoc />
    /// <summary>
    /// <para>Process for running Resizing</para>
    /// </summary>
    public class ResizingProcess : ProcessBase
    {
        /// <inheritdoc />
        /// <summary>
        /// <para>Constructor</para>
        /// </summary>
        public ResizingProcess(IEdaCase edaCase, ProcessConfig config) : base(edaCase, config)
        {
        }

        /// <inheritdoc />
        protected override Activities Activity => Activities.NearNativeResizingProcess;

        /// <inheritdoc />
        protected override void ExecuteProcess()
        {
            var processor = GetAgentProcessor<ResizingProcessor>();

            // Both values are copied into the processing config that ProcessSession builds, so
            // they must be set before that call.
            processor.BatchSize = EdaCase.Properties.NearNativeImagingBatchSize;
            processor.MaxAttempts = EdaCase.Properties.MaxAgentAttempts;
            processor.ProcessSession();

            // ProcessSession reports failures through HandleError, which sets LastException,
            // rather than by throwing.
            if (processor.LastException != null)
            {
                throw processor.LastException;
            }
        }
    }
}
