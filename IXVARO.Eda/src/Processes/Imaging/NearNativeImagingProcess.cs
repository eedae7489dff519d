/*
 * Runs the near-native imaging step by configuring the near-native agent processor and having it
 * process the session.
 */
using IXVARO.EdaData;
using IXVARO.Eda.Models;
using VELMELIA.Logging;

namespace IXVARO.Eda.Processes.Imaging
{
    public class NearNativeImagingProcess : ProcessBase
    {
        public NearNativeImagingProcess(IEdaCase edaCase, ProcessConfig config)
            : base(edaCase, config)
        {
        }

        protected override Activities Activity
        {
            get { return Activities.Imaging_NearNative; }
        }

        protected override void ExecuteProcess()
        {
            var processor = GetAgentProcessor<NearNativeProcessor>();

            // The batch size and the attempt limit come from the case properties and are set
            // before ProcessSession runs.
            processor.BatchSize = EdaCase.Properties.NearNativeImagingBatchSize;
            processor.MaxAttempts = EdaCase.Properties.MaxAgentAttempts;
            processor.ProcessSession();

            // A failure stored by the processor is rethrown so that the step fails.
            if (processor.LastException != null)
                throw processor.LastException;
        }
    }
}
