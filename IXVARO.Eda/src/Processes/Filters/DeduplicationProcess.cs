/*
 * Runs deduplication for a job and returns any failure to JobProcessBase instead of throwing it.
 */
using VELMELIA.Logging;
using IXVARO.Eda.Filters;
using IXVARO.Eda.Models.CaseModels.Operations;
using IXVARO.EdaData;

namespace IXVARO.Eda.Processes.Filters
{
    public class DeduplicationProcess : JobProcessBase
    {
        #region Constructors
        
        public DeduplicationProcess(Models.IEdaCase edaCase, ProcessConfig config)
            : base(edaCase, config) { }
        
        #endregion
        
        protected override Activities Activity => Activities.Deduplication;

        protected override System.Exception ProcessJob(Job job)
        {
            // If the parameter does not parse as a DeduplicationMode, mode stays at the enum's
            // default value.
            System.Enum.TryParse(job.Parameter.ToString(), out DeduplicationMode mode);

            var provider = new DeduplicationProvider(EdaCase, mode);

            // A job config of ReProcess, in any letter case, marks the run as reprocessing.
            if (job.Config.Equals("ReProcess", System.StringComparison.OrdinalIgnoreCase))
            {
                provider.IsReprocessing = true;
            }

            provider.ProcessingSessionId = job.ProcSessId;

            try
            {
                provider.RunDeduplication();
                return null;
            }
            catch (System.Exception ex)
            {
                return ex;
            }
        }
    }
}
