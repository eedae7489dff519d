using System;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;
using Relativity.TransferApi.Core.Transfers.ProgressReporting;

namespace Relativity.TransferApi.Azure.ProgressReporting
{
	/// <summary>
	/// A factory for creating current transfer rate calculation strategies for download and upload jobs.
	/// </summary>
	internal class AzureCurrentTransferRateCalculationStrategyFactory : Interfaces.ProgressReporting.ICurrentTransferRateCalculationStrategyFactory
	{
		/// <inheritdoc/>
		public ICurrentTransferRateCalculationStrategy Create(
			DateTime transferStartTime)
		{
			// The time window and frequency for the moving average are shared constants, so every
			// job uses the same smoothing.
			return new MovingAverageCurrentTransferRateCalculationStrategy(
				transferStartTime,
				AzureConstants.CurrentTransferRateApproximationTimeWindow,
				AzureConstants.CurrentTransferRateApproximationFrequency);
		}
	}
}
