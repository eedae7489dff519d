/*
 * Produces a smoothed current transfer rate in Mbps from successive progress events. An event that
 * arrives less than the calculation frequency after the last sampled event (or after the transfer
 * start, for the first sample) reuses the previously reported rate. Otherwise the bytes since the
 * last sampled event, divided by that interval, become a new sample for MovingAverage. That event
 * then becomes the next baseline.
 */
using System;
using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;
using Relativity.TransferApi.Interfaces.Dto;

namespace Relativity.TransferApi.Core.Transfers.ProgressReporting
{
	internal class MovingAverageCurrentTransferRateCalculationStrategy : ICurrentTransferRateCalculationStrategy
	{
		private readonly MovingAverage _calculator;

		private readonly DateTime _transferStartTime;

		private readonly TimeSpan _calculationFrequency;

		private TransferProgress _lastProgressTakenIntoAverage;

		public MovingAverageCurrentTransferRateCalculationStrategy(DateTime transferStartTime, TimeSpan timeWindow, TimeSpan calculationFrequency)
		{
			_transferStartTime = transferStartTime;
			_calculationFrequency = calculationFrequency;
			_calculator = new MovingAverage(timeWindow);
		}

		public double CalculateCurrentTransferRate(TransferProgress transferProgress, TransferStatistics previousStatistics)
		{
			DateTime? lastSampleTimestamp = _lastProgressTakenIntoAverage?.Timestamp;
			DateTime intervalStart = lastSampleTimestamp ?? _transferStartTime;
			double elapsedSeconds = (transferProgress.Timestamp - intervalStart).TotalSeconds;
			if (elapsedSeconds < _calculationFrequency.TotalSeconds)
			{
				// With no previous statistics the rate is reported as 0.
				return previousStatistics?.CurrentTransferRateMbps ?? 0.0;
			}
			long bytesTransferredBeforeLastCalculation = _lastProgressTakenIntoAverage?.BytesTransferred ?? 0;
			// A byte count below the last sampled one is clamped to zero bytes rather than giving
			// a negative rate.
			long normalized = Normalize(transferProgress.BytesTransferred - bytesTransferredBeforeLastCalculation);
			// Example: 2,097,152 bytes over 4 seconds is 16 megabits, so 4 Mbps.
			double megabits = normalized * 7.62939453125E-06;
			double currentTransferRate = megabits / elapsedSeconds;
			_lastProgressTakenIntoAverage = transferProgress;
			return _calculator.NextMovingAverage(currentTransferRate, transferProgress.Timestamp);
		}

		private static long Normalize(long bytesTransferred)
		{
			return Math.Max(bytesTransferred, 0L);
		}
	}
}
