using IXVARO.Eda.Models;

namespace IXVARO.Eda.Processes.CommunicationHashing
{
    /// <inheritdoc />
    /// <summary>
    /// A process that's responsible for orchestrating hashing of communication message items
    /// </summary>
    public class CommunicationHashingProcess : MeteredProgressProcessBase
    {
        public CommunicationHashingProcess(IEdaCase edaCase, ProcessConfig config)
            : base(edaCase, config)
        {
        }

        protected override IXVARO.EdaData.Activities Activity => IXVARO.EdaData.Activities.CommunicationHashing;

        /// <summary>
        /// All work runs on one agent processor, so this returns only when that processor's Execute
        /// returns or throws.
        /// </summary>
        protected override void ExecuteProcess()
        {
            var processor = GetAgentProcessor<CommunicationHashingProcessor>(0, true);
            processor.Execute(); //The processor is where the workload is carried out
        }
    }
}
