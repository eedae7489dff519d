/*
 * Declares two metered processes that both run EDLCompatibilityProcessor. The by-container variant
 * changes only the reported Activity, and ExecuteProcess passes Activity to the processor, so the
 * processor knows which variant launched it.
 */
namespace IXVARO.Eda.Processes.EDLCompatibility
{
    using IXVARO.Eda.Models;
    using IXVARO.EdaData;

    public class EDLCompatibilityProcess : MeteredProgressProcessBase
    {
        public EDLCompatibilityProcess(IEdaCase edaCase, ProcessConfig config)
            : base(edaCase, config)
        {
        }

        protected override Activities Activity
        {
            get { return Activities.EDLCompatibility; }
        }

        /// <summary>
        /// Because this is sealed as false, subclasses such as the by-container variant cannot
        /// switch to a single log file.
        /// </summary>
        protected sealed override bool WriteToSingleLogFile
        {
            get
            {
                return false;
            }
        }

        protected override void ExecuteProcess()
        {
            var processor = GetAgentProcessor<EDLCompatibilityProcessor>();
            // The activity is set before Execute, so the processor runs under the overriding
            // subclass's activity.
            processor.Activity = Activity;
            processor.Execute();
        }
    }

    public class EDLCompatibilityByContainerProcess : EDLCompatibilityProcess
    {
        public EDLCompatibilityByContainerProcess(IEdaCase edaCase, ProcessConfig config)
            : base(edaCase, config)
        {
        }


        protected override Activities Activity
        {
            get { return Activities.EDLCompatibilityByContainer; }
        }
    }
}
