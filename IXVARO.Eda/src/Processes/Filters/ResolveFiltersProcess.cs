/*
 * Resolves filters for a job by running a ResolveFiltersProcessor on the job's processing session.
 */
using IXVARO.Eda.Models;
using IXVARO.EdaData;
using EdaException = IXVARO.Eda.EdaProcessAbortException;
using IXVARO.EdaData.Exceptions;
using VELMELIA.Logging;

namespace IXVARO.Eda.Processes.Filters
{
    public class ResolveFiltersProcess : JobProcessBase
    {        
        #region Constructors
        
        public ResolveFiltersProcess(Models.IEdaCase edaCase, ProcessConfig config)
            : base(edaCase, config) { }
        
        #endregion
        
        protected override Activities Activity
        {
            get { return Activities.ResolveFilters; }
        }

        protected override System.Exception ProcessJob(IXVARO.EdaData.Job job)
        {
            var processor = this.GetAgentProcessor<ResolveFiltersProcessor>(job.ProcSessId);
            // The activity name doubles as the exception config, so earlier Filtering exceptions
            // from this activity are cleared before the run.
            processor.ExceptionConfig = this.Activity.ToString();
            processor.Execute();
            // Execute swallows its errors, so any failure comes back through LastException.
            return processor.LastException;
        }
    }
}
