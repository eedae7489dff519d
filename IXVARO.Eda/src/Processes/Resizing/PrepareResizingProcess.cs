/*
 * Prepares pending resizing sessions through a ResizingProcessor and rethrows any error the
 * processor recorded.
 */
using IXVARO.EdaData;
using IXVARO.Eda.Models;

namespace IXVARO.Eda.Processes.Resizing
{
    /// <inheritdoc />
    /// <summary>
    /// <para>Process for preparing a Resizing session</para>
    /// </summary>
    public class PrepareResizingProcess : ProcessBase
    {
        /// <inheritdoc />
        /// <summary>
        /// <para>Constructor</para>
        /// </summary>
        public PrepareResizingProcess(IEdaCase edaCase, ProcessConfig config) : base(edaCase, config)
        {
        }

        /// <inheritdoc />
        protected override Activities Activity => Activities.NearNativeResizingPrepare;

        /// <inheritdoc />
        protected override void ExecuteProcess()
        {
            var processor = GetAgentProcessor<ResizingProcessor>();

            processor.PrepareSessions();

            // PrepareSessions catches its own errors and stores them in LastException instead of
            // throwing, so this check is what lets a failure reach the caller. When several
            // sessions fail, only the last error is rethrown.
            if (processor.LastException != null)
            {
                throw processor.LastException;
            }
        }

    }
}
