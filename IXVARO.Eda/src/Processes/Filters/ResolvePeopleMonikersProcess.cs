/*
 * Runs people-moniker resolution for a job through a ResolvePeopleMonikersProcessor and returns
 * its recorded failure.
 */
using VELMELIA.Logging;
using IXVARO.EdaData;
using IXVARO.EdaData.Exceptions;

namespace IXVARO.Eda.Processes.Filters
{
    public class ResolvePeopleMonikersProcess : JobProcessBase
    {
        #region Constructors
        
        public ResolvePeopleMonikersProcess(Models.IEdaCase edaCase, ProcessConfig config)
            : base(edaCase, config) { }
        
        #endregion
        
        protected override Activities Activity => Activities.ResolvePeopleMonikers;

        protected override System.Exception ProcessJob(Job job)
        {
            var processor = GetAgentProcessor<ResolvePeopleMonikersProcessor>(job.ProcSessId);
            // Passing the activity name makes the processor clear earlier Filtering exceptions
            // stored under that name.
            processor.ExceptionConfig = Activity.ToString();
            processor.Execute();
            return processor.LastException;
        }
    }
}
