/*
 * Runs its agent processor once and marks the process cancelled when the processor reports that
 * the export was cancelled.
 */
using IXVARO.Eda.Models;
using IXVARO.EdaData;
using IXVARO.EdaData.Exports;

namespace IXVARO.Eda.Processes.Export
{
    public class PopulatePriviDorProcess : ProcessBase
    {
        public PopulatePriviDorProcess(IEdaCase edaCase, ProcessConfig config)
            : base(edaCase, config){ }

        protected override Activities Activity => Activities.PopulatePriviDor;

        protected override void ExecuteProcess()
        {
            var processor = GetAgentProcessor<PopulatePriviDorProcessor>();
            processor.Execute();

            if (processor.ExportWasCancelled)
                Cancelled = true;
        }
    }
}
