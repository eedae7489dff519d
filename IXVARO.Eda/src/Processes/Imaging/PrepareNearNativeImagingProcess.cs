/*
 * Runs the preparation stage of near-native imaging by having a NearNativeProcessor prepare every
 * waiting session.
 */
using VELMELIA.Logging;
using IXVARO.EdaData;
using EdaException = IXVARO.Eda.EdaProcessAbortException;

namespace IXVARO.Eda.Processes.Imaging
{
    public class PrepareNearNativeImagingProcess : ProcessBase
    {
        #region Constructors

        public PrepareNearNativeImagingProcess(Models.IEdaCase edaCase, ProcessConfig config)
            : base(edaCase, config) {}
        
        #endregion
        
        protected override Activities Activity => Activities.NearNativeImagingPrepare;
        
        protected override void ExecuteProcess()
        {
            var agentProcessor = this.GetAgentProcessor<NearNativeProcessor>();
            
            agentProcessor.PrepareSessions();

            // PrepareSessions records its errors instead of throwing them, so the last one is
            // rethrown here to fail the process.
            if (agentProcessor.LastException != null)
            {
                throw agentProcessor.LastException;
            }
        }
    }
}
