/*
 * Turns the raw transfer result and the enumeration result into the final TransferResult. Elapsed
 * time comes from the duration service, and the requested byte and file totals come from the
 * result verification strategy manager. The failure fields come from the most frequent exception
 * held in its repository and that exception's classification. Every transferred, skipped and
 * failed count is copied unchanged from the raw transfer result.
 */
using Relativity.TransferApi.Core.Enumeration.Dto;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Dto;
using System;

namespace Relativity.TransferApi.Core.Transfers
{
	internal class TransferSummarizer : ITransferSummarizer
	{
		private readonly IResultVerificationStrategyManager _resultVerificationStrategyManager;

		private readonly IMostFrequentTransferFailureRepository _mostFrequentTransferFailureFailureRepository;

		private readonly ITransferDurationService _transferDurationService;

		private readonly IFailureClassifier _failureClassifier;

		public TransferSummarizer(
			ITransferDurationService transferDurationService,
			IResultVerificationStrategyManager resultVerificationStrategyManager,
			IMostFrequentTransferFailureRepository mostFrequentTransferFailureFailureRepository,
			IFailureClassifier failureClassifier)
		{
			_transferDurationService = transferDurationService;
			_resultVerificationStrategyManager = resultVerificationStrategyManager;
			_mostFrequentTransferFailureFailureRepository = mostFrequentTransferFailureFailureRepository;
			_failureClassifier = failureClassifier;
		}

		public TransferResult Summarize(
			Guid correlationId,
			DateTime startTime,
			DateTime endTime,
			RawTransferResult transferResult,
			EnumerationResult enumerationResult)
		{
			// endTime is both the end of the elapsed interval and the timestamp stored in the
			// result.
			TimeSpan elapsed = _transferDurationService.CalculateElapsed(startTime, endTime);
			// The strategy manager receives both results and decides which requested total is
			// reported; this class does no comparison of its own.
			long totalRequestedBytes = GetTotalRequestedBytes(transferResult, enumerationResult);
			long totalRequestedItems = GetTotalRequestedFiles(transferResult, enumerationResult);
			Exception mostFrequentException = _mostFrequentTransferFailureFailureRepository.MostFrequentException;
			// The category is nullable and is passed on exactly as the classifier returns it.
			FailureCategory? failureCategory = _failureClassifier.GetFailureCategory(mostFrequentException);

			return new TransferResult(
				correlationId,
				endTime,
				elapsed,
				transferResult.TotalBytesTransferred,
				transferResult.TotalFilesTransferred,
				transferResult.TotalFilesSkipped,
				transferResult.TotalFilesFailed,
				transferResult.TotalEmptyDirectoriesTransferred,
				transferResult.TotalEmptyDirectoriesFailed,
				transferResult.TotalEmptyDirectoriesSkipped,
				totalRequestedBytes,
				totalRequestedItems,
				transferResult.State,
				mostFrequentException,
				failureCategory);
		}

		private long GetTotalRequestedBytes(RawTransferResult transferResult, EnumerationResult enumerationResult)
			=> _resultVerificationStrategyManager.ChooseBytesValue(transferResult, enumerationResult);

		private long GetTotalRequestedFiles(RawTransferResult transferResult, EnumerationResult enumerationResult)
			=> _resultVerificationStrategyManager.ChooseFilesValue(transferResult, enumerationResult);
	}
}
