/*
 * Converts a Transfer API result into the job result type. It copies the totals and identifiers,
 * translates the state through the static state mapping, and attaches the progress steps the
 * repository holds when the call runs.
 */
using CallaRo.Azure.Interfaces;
using CallaRo.Core.Interfaces.ProgressReporting;
using CallaRo.Interfaces.ProgressReporting;
using CallaRo.Interfaces.ProgressReporting.JobStates;
using Relativity.TransferApi.Core.Interfaces;
using Relativity.TransferApi.Interfaces.Dto;

namespace CallaRo.Azure.Transfer.Tapi
{
	internal class TapiTransferResultAdapter : ITapiTransferResultAdapter
	{
		private readonly IProgressStepsRepository _progressStepsRepository;

		public TapiTransferResultAdapter(IProgressStepsRepository progressStepsRepository)
		{
			_progressStepsRepository = progressStepsRepository;
		}

		public TransferJobResult Adapt(TransferResult tapiResult)
		{
			// Throws KeyNotFoundException if the state's runtime type has no entry in the mapping.
			ITransferJobState jobStates = TapiTransferStateAdapter.GetJobState(tapiResult.State);

			// Steps are read at the moment Adapt runs, so steps recorded afterwards are not part
			// of this result.
			return new TransferJobResult(
				tapiResult.CorrelationId,
				tapiResult.Timestamp,
				tapiResult.Elapsed,
				tapiResult.TotalBytes,
				tapiResult.TotalFiles,
				tapiResult.TotalFilesFailed,
				tapiResult.TotalFilesSkipped,
				tapiResult.TotalEmptyDirectories,
				tapiResult.TotalEmptyDirectoriesFailed,
				tapiResult.TotalEmptyDirectoriesSkipped,
				jobStates,
				tapiResult.FailureCategory,
				_progressStepsRepository.GetAll());
		}
	}
}
