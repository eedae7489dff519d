/*
 * Chooses a progress strategy from the requested totals and current counts, then delegates to it.
 * Invalid totals give null. A zero byte total uses item counts only. If every requested item was
 * skipped and nothing was transferred or failed, the fixed percentage is reported. A request of at
 * most one item uses bytes only. Anything else blends bytes and items. The order matters, because
 * each test assumes the earlier ones failed.
 */
using Relativity.TransferApi.Core.Extensions;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;

namespace Relativity.TransferApi.Core.Transfers.ProgressReporting
{
	internal sealed class ProgressCalculationStrategy : IProgressCalculationStrategy
	{
		private readonly IProgressCalculationStrategy _bytesOnlyProgressCalculationStrategy;

		private readonly IProgressCalculationStrategy _hierarchicalItemProgressCalculationStrategy;

		private readonly IProgressCalculationStrategy _itemsOnlyProgressCalculationStrategy;

		private readonly IProgressCalculationStrategy _fixedPercentCalculationStrategy;

		private const float _ONE_HUNDRED_PERCENT = 100f;

		/// <summary>
		/// By default the fixed strategy reports 100, so an all-skipped request shows as complete.
		/// </summary>
		internal ProgressCalculationStrategy()
			: this(new HierarchicalItemProgressCalculationStrategy(), new BytesOnlyProgressCalculationStrategy(), new ItemsOnlyProgressCalculationStrategy(), new FixedPercentCalculationStrategy(_ONE_HUNDRED_PERCENT))
		{
		}

		internal ProgressCalculationStrategy(IProgressCalculationStrategy hierarchicalItemProgressCalculationStrategy, IProgressCalculationStrategy bytesOnlyProgressCalculationStrategy, IProgressCalculationStrategy itemsOnlyProgressCalculationStrategy, IProgressCalculationStrategy fixedPercentCalculationStrategy)
		{
			_hierarchicalItemProgressCalculationStrategy = hierarchicalItemProgressCalculationStrategy;
			_bytesOnlyProgressCalculationStrategy = bytesOnlyProgressCalculationStrategy;
			_itemsOnlyProgressCalculationStrategy = itemsOnlyProgressCalculationStrategy;
			_fixedPercentCalculationStrategy = fixedPercentCalculationStrategy;
		}

		public float? CalculateProgress(long bytesTransferred, long itemsTransferred, long itemsFailed, long itemsSkipped, long? totalRequestedBytes, long? totalRequestedItems)
		{
			if (AssertNoProgress(totalRequestedBytes, totalRequestedItems))
			{
				return null;
			}
			// This runs before the all-skipped test, so all-skipped zero-byte requests go to the
			// items-only strategy, which reaches 100 when the item total is positive.
			if (totalRequestedBytes == 0L)
			{
				return _itemsOnlyProgressCalculationStrategy.CalculateProgress(bytesTransferred, itemsTransferred, itemsFailed, itemsSkipped, totalRequestedBytes, totalRequestedItems);
			}
			if (AssertAllFilesWereSkipped(bytesTransferred, itemsTransferred, itemsFailed, itemsSkipped, totalRequestedItems))
			{
				// The counts passed here do not matter, because the fixed strategy ignores them.
				return _fixedPercentCalculationStrategy.CalculateProgress(0L, 0L, 0L, 0L, null, null);
			}
			// Example: one requested item with 300 of 1,200 bytes gives 25 from bytes alone.
			if (!MoreThanOneItemRequested(totalRequestedItems))
			{
				return _bytesOnlyProgressCalculationStrategy.CalculateProgress(bytesTransferred, itemsTransferred, itemsFailed, itemsSkipped, totalRequestedBytes, totalRequestedItems);
			}
			return _hierarchicalItemProgressCalculationStrategy.CalculateProgress(bytesTransferred, itemsTransferred, itemsFailed, itemsSkipped, totalRequestedBytes, totalRequestedItems);
		}

		private static bool AssertAllFilesWereSkipped(long bytesTransferred, long itemsTransferred, long itemsFailed, long itemsSkipped, long? totalRequestedItems)
		{
			// Example: 5 requested and 5 skipped, with zero bytes, zero transferred and zero
			// failed, matches; a single failure does not.
			if (bytesTransferred == 0L && itemsTransferred == 0L && itemsFailed == 0L)
			{
				return totalRequestedItems <= itemsSkipped;
			}
			return false;
		}

		private static bool AssertNoProgress(long? totalRequestedBytes, long? totalRequestedItems)
		{
			// Returns true when HasNoValue holds for either total or either total is negative.
			if (!totalRequestedItems.HasNoValue() && !totalRequestedBytes.HasNoValue() && totalRequestedBytes >= 0)
			{
				return totalRequestedItems < 0;
			}
			return true;
		}

		private static bool MoreThanOneItemRequested(long? totalRequestedItems)
		{
			return totalRequestedItems > 1L;
		}
	}
}
