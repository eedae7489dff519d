/*
 * Computes percent complete from transferred bytes against the requested byte total and ignores
 * item counts. A negative count or total gives null. Zero bytes gives 0, even with no total. A
 * missing total gives null. Otherwise the result is the ratio times 100, capped at 100.
 */
using System;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;

namespace Relativity.TransferApi.Core.Transfers.ProgressReporting
{
	internal sealed class BytesOnlyProgressCalculationStrategy : IProgressCalculationStrategy
	{
		private const float _ONE_HUNDRED_PERCENT = 100f;

		private const float _ZERO_PERCENT = 0f;

		public float? CalculateProgress(long bytesTransferred, long itemsTransferred, long itemsFailed, long itemsSkipped, long? totalRequestedBytes, long? totalRequestedItems)
		{
			if (AssertNoProgress(bytesTransferred, totalRequestedBytes))
			{
				return null;
			}
			if (AssertZeroProgress(bytesTransferred))
			{
				return _ZERO_PERCENT;
			}
			if (!totalRequestedBytes.HasValue)
			{
				return null;
			}
			// Example: 50 of 200 bytes gives 25. With a zero total and positive bytes the division
			// gives infinity, which the cap turns into 100.
			float progress = (float)bytesTransferred / totalRequestedBytes.Value * _ONE_HUNDRED_PERCENT;
			return AssertOneHundredProgress(progress);
		}

		private static bool AssertNoProgress(long bytesTransferred, long? totalRequestedBytes)
		{
			if (!(bytesTransferred < 0))
			{
				return totalRequestedBytes < 0L;
			}
			return true;
		}

		private static bool AssertZeroProgress(long bytesTransferred)
		{
			return bytesTransferred == 0;
		}

		private static float AssertOneHundredProgress(float progress)
		{
			return Math.Min(progress, _ONE_HUNDRED_PERCENT);
		}
	}
}
