/*
 * Computes percent complete from items transferred plus skipped against the requested item total,
 * ignoring bytes and failed items. A negative sum or total gives null. A zero sum or a zero total
 * gives 0. Otherwise the ratio times 100 is capped at 100.
 */
using System;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;

namespace Relativity.TransferApi.Core.Transfers.ProgressReporting
{
	internal sealed class ItemsOnlyProgressCalculationStrategy : IProgressCalculationStrategy
	{
		private const float _ONE_HUNDRED_PERCENT = 100f;

		private const float _ZERO_PERCENT = 0f;

		public float? CalculateProgress(long bytesTransferred, long itemsTransferred, long itemsFailed, long itemsSkipped, long? totalRequestedBytes, long? totalRequestedItems)
		{
			long sumOfTransferredAndSkipped = itemsTransferred + itemsSkipped;
			if (AssertNoProgress(sumOfTransferredAndSkipped, totalRequestedItems))
			{
				return null;
			}
			if (AssertZeroProgress(sumOfTransferredAndSkipped, totalRequestedItems))
			{
				return _ZERO_PERCENT;
			}
			// Example: 3 transferred plus 1 skipped of 8 requested gives 50; 10 of 8 is capped to
			// 100.
			float progress = (float)sumOfTransferredAndSkipped / totalRequestedItems.Value * _ONE_HUNDRED_PERCENT;
			return AssertOneHundredProgress(progress);
		}

		private static bool AssertNoProgress(long sumOfTransferredAndSkipped, long? totalRequestedItems)
		{
			if (!(sumOfTransferredAndSkipped < 0))
			{
				return totalRequestedItems < 0L;
			}
			return true;
		}

		private static bool AssertZeroProgress(long sumOfTransferredAndSkipped, long? totalRequestedItems)
		{
			if (sumOfTransferredAndSkipped != 0)
			{
				return totalRequestedItems == 0L;
			}
			return true;
		}

		private static float AssertOneHundredProgress(float progress)
		{
			return Math.Min(progress, _ONE_HUNDRED_PERCENT);
		}
	}
}
