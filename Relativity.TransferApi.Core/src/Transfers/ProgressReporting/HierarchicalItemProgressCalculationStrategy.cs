/*
 * Blends byte progress and item progress by averaging two percentages. Counts are clamped at zero.
 * Items count as transferred plus skipped; failed items do not advance progress. When both counts
 * reach their totals the result is exactly 100 and no average is taken. Each half is clamped to
 * 0..100 before averaging.
 */
using System;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;

namespace Relativity.TransferApi.Core.Transfers.ProgressReporting
{
	internal sealed class HierarchicalItemProgressCalculationStrategy : IProgressCalculationStrategy
	{
		private const float _ONE_HUNDRED_PERCENT = 100f;

		private const float _ZERO_PERCENT = 0f;

		public float? CalculateProgress(long bytesTransferred, long itemsTransferred, long itemsFailed, long itemsSkipped, long? totalRequestedBytes, long? totalRequestedItems)
		{
			// A null total compares false, so null comes back only when both totals are present
			// and below one.
			if (AssertNoProgress(totalRequestedBytes, totalRequestedItems))
			{
				return null;
			}
			long normalizedBytesTransferred = AssertPositiveValue(bytesTransferred);
			long normalizedItemsTransferred = AssertPositiveValue(itemsTransferred + itemsSkipped);
			float? completeProgress = AssertOneHundredProgress(totalRequestedBytes, totalRequestedItems, normalizedBytesTransferred, normalizedItemsTransferred);
			if (completeProgress.HasValue)
			{
				return completeProgress;
			}
			float bytesPercent = AvgForBytes(normalizedBytesTransferred, totalRequestedBytes);
			float itemsPercent = AvgForItems(normalizedItemsTransferred, totalRequestedItems);
			// Example: 50 of 100 bytes is 50 and 1 of 4 items is 25, so the result is 37.5.
			return (bytesPercent + itemsPercent) / 2f;
		}

		private static bool AssertNoProgress(long? totalRequestedBytes, long? totalRequestedItems)
		{
			if (totalRequestedBytes < 1L)
			{
				return totalRequestedItems < 1L;
			}
			return false;
		}

		private static long AssertPositiveValue(long value)
		{
			return Math.Max(value, 0L);
		}

		private static float? AssertOneHundredProgress(long? totalRequestedBytes, long? totalRequestedItems, long normalizedBytesTransferred, long normalizedItemsTransferred)
		{
			// Both comparisons are false when a total is null, so a missing total always falls
			// through to the average.
			if (normalizedBytesTransferred >= totalRequestedBytes)
			{
				if (normalizedItemsTransferred >= totalRequestedItems)
				{
					return _ONE_HUNDRED_PERCENT;
				}
			}
			return null;
		}

		private static float AvgForBytes(long transferred, long? totalRequestedBytes)
		{
			// A missing or non-positive total makes this half count as 0.
			return NormalizePercents((totalRequestedBytes > 0L) ? ((float)transferred / totalRequestedBytes.Value * _ONE_HUNDRED_PERCENT) : _ZERO_PERCENT);
		}

		private static float NormalizePercents(float value)
		{
			return Math.Max(Math.Min(value, _ONE_HUNDRED_PERCENT), _ZERO_PERCENT);
		}

		private static float AvgForItems(long transferredAndSkipped, long? totalRequestedItems)
		{
			return NormalizePercents((totalRequestedItems > 0L) ? ((float)transferredAndSkipped / totalRequestedItems.Value * _ONE_HUNDRED_PERCENT) : _ZERO_PERCENT);
		}
	}
}
