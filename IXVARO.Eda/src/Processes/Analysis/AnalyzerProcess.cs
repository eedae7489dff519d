/*
 * Runs the analysis processor for a case, then tries to queue a FinalizeAnalysis job whether or
 * not analysis threw. If queuing fails, the failure is logged and stored as a system exception.
 * That failure is rethrown only when analysis itself succeeded; otherwise the analysis exception
 * is rethrown with its original stack trace.
 */
using System;
using System.Runtime.ExceptionServices;
using VELMELIA.Logging;
using IXVARO.Eda.Models;
using IXVARO.EdaData;
using IXVARO.EdaData.Exceptions;

namespace IXVARO.Eda.Processes.Analysis
{
	public class AnalyzerProcess : MeteredProgressProcessBase
	{
		public AnalyzerProcess(IEdaCase edaCase, ProcessConfig config) 
			: base(edaCase, config)
		{
		}

		protected override Activities Activity => Activities.Analyzing;

		/// <summary>
		/// Passed to the processor before it runs; the 32-bit variant overrides it.
		/// </summary>
		protected virtual ProcessType ProcessType => ProcessType.Process;

		protected override void ExecuteProcess()
		{
			AnalysisProcessor ap = GetAgentProcessor<AnalysisProcessor>();
			ap.ProcessType = ProcessType;

			Exception analyzerException = null;

			try
			{
				ap.Execute();
			}
			catch (Exception e)
			{
				analyzerException = e;
			}
			finally
			{
				try
				{
					// The job is queued when processing sessions are off, or when they are on and
					// the processor reports a session id above 0.
					if (!EdaCase.Properties.ProcessingSessionsEnabled || (ap.ProcessingSessionId > 0 && EdaCase.Properties.ProcessingSessionsEnabled))
					{
						EdaCase.JobsModel.AddJob(Activities.FinalizeAnalysis, 0, "", ap.ProcessingSessionId); //Adding a finalize job prompts a compact/backup for SQLITE
					}
				}
				catch (Exception e)
				{
					Log.Error($"Unable to queue up finalization job. {e.ToLogMessage()}");
					var exception = new ExceptionItem
					{
						SourceId = null,
						AgentInstanceId = AgentInstanceId,
						InventoryId = null,
						Activity = Activities.FinalizeAnalysis,
						Category = EdaExceptionCategory.System,
						ExceptionType = EdaExceptionType.SystemNetworkError,
						FileRef = null,
						Message = "Unable to queue up finalization job",
						Detail = e.ToLogMessage(),
						ProcSessId = ap.ProcessingSessionId
					};
					EdaCase.ExceptionsModel.AddException(exception);

					if (analyzerException == null)
					{
						throw;
					}
				}
				
				if (analyzerException != null)
				{
					ExceptionDispatchInfo.Capture(analyzerException).Throw();
				}
			}
		}
	}
}
