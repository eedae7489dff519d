/*
 * Holds four progress reporters as its creator supplies them: one each for succeeded, failed and
 * skipped elements, and one for running statistics.
 */
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Dto;
using System;

namespace Relativity.TransferApi.Core.Transfers
{
	internal class TransferStatusHandler : ITransferStatusHandler
	{
		/// <summary>
		/// The succeeded reporter is exposed as TransferredElementReporter; nothing is checked for
		/// null.
		/// </summary>
		internal TransferStatusHandler(
			IProgress<TransferElementState> succeededElementReporter,
			IProgress<TransferElementState> failedElementReporter,
			IProgress<TransferElementState> skippedElementReporter,
			IProgress<TransferStatistics> statisticsReporter)
		{
			TransferredElementReporter = succeededElementReporter;
			FailedElementReporter = failedElementReporter;
			StatisticsReporter = statisticsReporter;
			SkippedElementReporter = skippedElementReporter;
		}

		public IProgress<TransferStatistics> StatisticsReporter { get; }

		public IProgress<TransferElementState> FailedElementReporter { get; }

		public IProgress<TransferElementState> TransferredElementReporter { get; }

		public IProgress<TransferElementState> SkippedElementReporter { get; }
	}
}
