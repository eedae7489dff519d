/*
 * Returns the percentage given at construction on every call and ignores all counts and totals;
 * the composite strategy uses it to report a set value.
 */
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;

namespace Relativity.TransferApi.Core.Transfers.ProgressReporting
{
	internal class FixedPercentCalculationStrategy : IProgressCalculationStrategy
	{
		private readonly float _fixedPercent;

		public FixedPercentCalculationStrategy(float fixedPercent)
		{
			_fixedPercent = fixedPercent;
		}

		public float? CalculateProgress(long bytesTransferred, long itemsTransferred, long itemsFailed, long itemsSkipped, long? totalRequestedBytes, long? totalRequestedItems)
		{
			return _fixedPercent;
		}
	}
}
