/*
 * Runs the same analysis as AnalyzerProcess, but reports the Analysis32 activity and asks the
 * processor for the 32-bit process type.
 */
using IXVARO.Eda.Models;
using IXVARO.EdaData;

namespace IXVARO.Eda.Processes.Analysis
{
	public class AnalyzerProcess32 : AnalyzerProcess
	{
		public AnalyzerProcess32(IEdaCase edaCase, ProcessConfig config) 
			: base(edaCase, config)
		{
		}

		protected override Activities Activity => Activities.Analysis32;
		
		protected override ProcessType ProcessType => ProcessType.x32bit;
	}
}
