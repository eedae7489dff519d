using IXVARO.Eda.Models;

namespace IXVARO.Eda.Processes.Export
{
	public abstract partial class PopulateExternalCaseProcessorBase
	{
		/// <summary>
		///     The export operation recorded in the CaseExport detail for this population.
		/// </summary>
		protected abstract ExportOperations ExportOperation { get; }

		/// <summary>
		///     The process whose queue holds this population's work.
		/// </summary>
		protected abstract IXVARO.EdaData.Processes ExportProcess { get; }
	}
}
