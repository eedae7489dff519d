/*
 * Runs the NIST filter for a job by handing the job's processing session to a NistProcessor.
 */
using VELMELIA.Logging;
using IXVARO.EdaData;
using IXVARO.EdaData.Exceptions;

namespace IXVARO.Eda.Processes.Filters
{
    public class NistProcess : JobProcessBase
    {        
        #region Constructors
        
        public NistProcess(Models.IEdaCase edaCase, ProcessConfig config)
            : base(edaCase, config) { }
        
        #endregion
        
        protected override Activities Activity
        {
            get { return Activities.NistFilter; }
        }

        protected override System.Exception ProcessJob(Job job)
        {
            var processor = this.GetAgentProcessor<NistProcessor>(job.ProcSessId);
            processor.ExceptionConfig = this.Activity.ToString();
            processor.Execute();
            // Execute catches its own errors and stores them here, so this is how the job learns
            // of a failure.
            return processor.LastException;
        }
    }
}
