/*
 * Runs the imaging finalize step by having the near-native agent processor finalize its sessions.
 */
using IXVARO.EdaData;
using IXVARO.Eda.Models;

namespace IXVARO.Eda.Processes.Imaging
{
    public class FinalizeNearNativeImagingProcess : ProcessBase
    {
        public FinalizeNearNativeImagingProcess(IEdaCase edaCase, ProcessConfig config)
            : base(edaCase, config)
        {
        }

        protected override Activities Activity
        {
            get { return Activities.Imaging_Finalize; }
        }

        protected override void ExecuteProcess()
        {
            var processor = GetAgentProcessor<NearNativeProcessor>();

            processor.FinalizeSessions();
            // Any failure the processor stored in LastException is rethrown so that it surfaces
            // from this step.
            if (processor.LastException != null)
                throw processor.LastException;

        }

    }
}
