/*
 * Runs the image resizing finalize activity: the agent's ResizingProcessor finalizes its sessions,
 * and any failure it recorded is then raised.
 */
using IXVARO.Eda.Models;
using IXVARO.Eda.Util;
using IXVARO.EdaCommon;
using IXVARO.EdaData;
using IXVARO.IxvaroInterop;

namespace IXVARO.Eda.Processes.Resizing
{
    public class FinalizeResizingProcess : ProcessBase
    {
        public FinalizeResizingProcess(IEdaCase edaCase, ProcessConfig config)
            : base(edaCase, config)
        {
        }

        protected override Activities Activity => Activities.ImageResizingFinalize;

        protected override void ExecuteProcess()
        {
            var processor = GetAgentProcessor<ResizingProcessor>();
            processor.FinalizeSessions();
            // FinalizeSessions reports failure through LastException rather than by throwing, so
            // rethrowing it here is what makes the process fail.
            if (processor.LastException != null)
            {
                throw processor.LastException;
            }
        }
    }
}
