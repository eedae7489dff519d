/*
 * Supplies a progress handler whose five reporters discard every value, for callers that need no
 * progress callbacks.
 */
using System;
using System.Collections.Generic;
using CallaRo.Interfaces.ProgressReporting;
namespace CallaRo.Core.ProgressReporting
{
	internal class NullTransferProgressHandler : ITransferProgressHandler
	{
		/// <summary>
		/// Each getter builds a new SynchronousProgress with an empty callback on every access, so
		/// two reads return different instances.
		/// </summary>
		public IProgress<TransferJobStatistics> Statistics => new SynchronousProgress<TransferJobStatistics>(_ =>
		{
		});


		public IProgress<TransferItemState> FailedItem => new SynchronousProgress<TransferItemState>(_ =>
		{
		});

		public IProgress<TransferItemState> SkippedItem => new SynchronousProgress<TransferItemState>(_ =>
		{
		});

		public IProgress<TransferItemState> SucceededItem => new SynchronousProgress<TransferItemState>(_ =>
		{
		});

		public IProgress<IReadOnlyCollection<StepProgress>> ProgressSteps =>
			new SynchronousProgress<IReadOnlyCollection<StepProgress>>(_ =>
			{
			});
	}
}
