/*
 * Runs the export activity by giving an ExportProcessor the case's exporter batch size and
 * executing it; ExportProcess32 reuses this and changes only the activity it reports.
 */
namespace IXVARO.Eda.Processes.Export
{
	using IXVARO.Eda.Models;
	using IXVARO.EdaData;

	public class ExportProcess : ProcessBase
	{
		public ExportProcess(IEdaCase edaCase, ProcessConfig config) : base(edaCase, config)
		{
		
		}

		protected override Activities Activity
		{
			get { return Activities.Export; }
		}

		protected override void ExecuteProcess()
		{
			ExportProcessor xp = GetAgentProcessor<ExportProcessor>(0, true);
			// The batch size must be set before Execute runs.
			xp.BatchSize = this.EdaCase.Properties.ExporterBatchSize;
			xp.Execute();
			// A cancelled export marks the whole process as cancelled.
			if (xp.ExportWasCancelled)
				this.Cancelled = true;
		}
	}

	public class ExportProcess32 : ExportProcess
	{
		public ExportProcess32(IEdaCase edaCase, ProcessConfig config) : base(edaCase, config)
		{
		}

		protected override Activities Activity
		{
			get { return Activities.Export32; }
		}
	}
}
