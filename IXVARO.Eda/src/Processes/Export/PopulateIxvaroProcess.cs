using IXVARO.Eda.Models;
using IXVARO.Eda.Models.CaseModels.Operations;
using IXVARO.Eda.Processes.Export.IxvaroDirect;
using IXVARO.EdaData;

namespace IXVARO.Eda.Processes.Export
{
	/// <summary>
	/// Process which handles populating data to a IXVARO case
	/// </summary>
	public class PopulateIxvaroProcess : ProcessBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PopulateIxvaroProcess"/> class.
		/// </summary>
		/// <param name="edaCase">The case for which this process applies, <see cref="IEdaCase"/> </param>
		/// <param name="config">The configuration for this process instance <see cref="ProcessConfig"/></param>
		public PopulateIxvaroProcess(IEdaCase edaCase, ProcessConfig config)
			: base(edaCase, config)
		{
		}


		protected override Activities Activity => Activities.PopulateIxvaroExport;

		protected override void ExecuteProcess()
		{
			var processor = this.GetAgentProcessor<PopulateIxvaroProcessor>();
			processor.IxvaroDocumentWriterFactory = new IxvaroDocumentWriterFactory();
			processor.Execute();

			// Only an intentional export cancel marks the process cancelled; stopping for memory
			// or having no work does not.
			if (processor.ExportWasCancelled)
			{
				this.Cancelled = true;
			}
		}
	}
}
