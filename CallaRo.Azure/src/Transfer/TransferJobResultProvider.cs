/*
 * Builds the final job result by copying counts, state and failure category from the given result,
 * stamping the current UTC time and attaching every progress step held in the repository.
 */
using CallaRo.Azure.Interfaces.Transfer;
using CallaRo.Core.Interfaces.ProgressReporting;
using CallaRo.Interfaces.ProgressReporting;
using System;

namespace CallaRo.Azure.Transfer
{
	internal sealed class TransferJobResultProvider : ITransferJobSummarizer
	{
		private readonly IProgressStepsRepository _progressStepsRepository;

		public TransferJobResultProvider(IProgressStepsRepository progressStepsRepository)
		{
			_progressStepsRepository = progressStepsRepository;
		}

		public TransferJobResult Summarize(TransferJobResult transferResult)
		{
			// GetValueOrDefault turns missing empty-directory counts into 0, so a null transferred
			// count, for example, becomes 0 in the summary.
			return new TransferJobResult(
				transferResult.CorrelationId,
				DateTime.UtcNow,
				transferResult.Elapsed,
				transferResult.TotalBytes,
				transferResult.TotalFilesTransferred,
				transferResult.TotalFilesFailed,
				transferResult.TotalFilesSkipped,
				transferResult.TotalEmptyDirectoriesTransferred.GetValueOrDefault(),
				transferResult.TotalEmptyDirectoriesFailed.GetValueOrDefault(),
				transferResult.TotalEmptyDirectoriesSkipped.GetValueOrDefault(),
				transferResult.State,
				transferResult.FailureCategory,
				_progressStepsRepository.GetAll());
		}
	}
}
