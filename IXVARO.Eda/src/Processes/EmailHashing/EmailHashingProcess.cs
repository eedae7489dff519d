/*
 * Runs email hashing as a metered process reporting the EmailHashing activity and hands all the
 * work to an EmailHashingProcessor obtained from the base class.
 */
using IXVARO.EdaData;
using IXVARO.Eda.Models;

namespace IXVARO.Eda.Processes.EmailHashing
{
    public class EmailHashingProcess : MeteredProgressProcessBase
    {
        public EmailHashingProcess(IEdaCase edaCase, ProcessConfig config)
            : base(edaCase, config)
        {
        }

        protected override Activities Activity
        {
            get { return Activities.EmailHashing; }
        }

        protected override void ExecuteProcess()
        {
            GetAgentProcessor<EmailHashingProcessor>().Execute();
        }
    }
}
