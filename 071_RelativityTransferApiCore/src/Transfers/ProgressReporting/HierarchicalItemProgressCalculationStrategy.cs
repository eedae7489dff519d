using System;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;

namespace Relativity.TransferApi.Core.Transfers.ProgressReporting
{
	/// <summary>
	/// Averages byte percent and item percent, so 50% of bytes and 100% of items gives 75.
	/// </summary>
	internal sealed class HierarchicalItemProgressCalculationStrategy : IProgressCalculationStrategy
	{
		private const float _ONE_HUNDRED_PERCENT = 100f;

		private const float _ZERO_PERCENT = 0f;

		public float? CalculateProgress(long bytesTransferred, long itemsTransferred, long itemsFailed, long itemsSkipped, long? totalRequestedBytes, long? totalRequestedItems)
		{
			// Null only when both totals are below 1; a null total compares false, so one null
			// total alone does not give null.
			if (AssertNoProgress(totalRequestedBytes, totalRequestedItems))
			{
				return null;
			}
			long num = AssertPositiveValue(bytesTransferred);
			// Skipped items count as done; failed items do not.
			long num2 = AssertPositiveValue(itemsTransferred + itemsSkipped);
			// 100 only when both totals are present and both are reached; otherwise each half is
			// clamped to 0..100.
			float? num3 = AssertOneHundredProgress(totalRequestedBytes, totalRequestedItems, num, num2);
			if (num3.HasValue)
			{
				return num3;
			}
			float num4 = AvgForBytes(num, totalRequestedBytes);
			float num5 = AvgForItems(num2, totalRequestedItems);
			return (num4 + num5) / 2f;
		}

		private static bool AssertNoProgress(long? totalRequestedBytes, long? totalRequestedItems)
		{
			long? num = totalRequestedBytes;
			long num2 = 1L;
			if (num < num2)
			{
				long? num3 = totalRequestedItems;
				num2 = 1L;
				return num3 < num2;
			}
			return false;
		}

		private static long AssertPositiveValue(long value)
		{
			return Math.Max(value, 0L);
		}

		private static float? AssertOneHundredProgress(long? totalRequestedBytes, long? totalRequestedItems, long normalizedBytesTransferred, long normalizedItemsTransferred)
		{
			long bytes = normalizedBytesTransferred;
			long? num = totalRequestedBytes;
			if (bytes >= num.GetValueOrDefault() && num != null)
			{
				long items = normalizedItemsTransferred;
				num = totalRequestedItems;
				if (items >= num.GetValueOrDefault() && num != null)
				{
					return 100f;
				}
			}
			return null;
		}

		private static float AvgForBytes(long transferred, long? totalRequestedBytes)
		{
			long? num = totalRequestedBytes;
			long num2 = 0L;
			// A total of zero or null makes this half 0, which halves the combined result.
			return NormalizePercents((num > num2) ? ((float)transferred / (float)totalRequestedBytes.Value * 100f) : 0f);
		}

		private static float NormalizePercents(float value)
		{
			return Math.Max(Math.Min(value, 100f), 0f);
		}

		private static float AvgForItems(long transferredAndSkipped, long? totalRequestedItems)
		{
			long? num = totalRequestedItems;
			long num2 = 0L;
			return NormalizePercents((num > num2) ? ((float)transferredAndSkipped / (float)totalRequestedItems.Value * 100f) : 0f);
		}
	}
}
