/*
 * Builds StatisticsProcessing for one run. Each Create call makes a transfer-rate strategy and a
 * progress factory for the given start time, then pairs them with the correlation id and logger
 * fixed when this factory was constructed.
 */
using System;
using Relativity.TransferApi.Azure.Interfaces.ProgressReporting;
using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;
using Relativity.TransferApi.Core.Transfers.ProgressReporting;
using Serilog;

namespace Relativity.TransferApi.Azure.ProgressReporting
{
	internal class StatisticsProcessingFactory : IStatisticsProcessingFactory
	{
		private readonly Guid _correlationId;
		private readonly ICurrentTransferRateCalculationStrategyFactory _currentTransferRateCalculationStrategyFactory;
		private readonly IProgressFactoryFactory _progressFactoryFactory;
		private readonly ILogger _logger;

		public StatisticsProcessingFactory(
			Guid correlationId,
			ICurrentTransferRateCalculationStrategyFactory currentTransferRateCalculationStrategyFactory,
			IProgressFactoryFactory progressFactoryFactory,
			ILogger logger)
		{
			_correlationId = correlationId;
			_currentTransferRateCalculationStrategyFactory = currentTransferRateCalculationStrategyFactory;
			_progressFactoryFactory = progressFactoryFactory;
			_logger = logger;
		}

		public IStatisticsProcessing Create(DateTime startTime, IObservable<TransferProgress> transferObservable)
		{
			// The rate strategy and the progress factory receive the same startTime, so elapsed
			// time in the statistics is measured from one point.
			var averageTransferRateCalculatingStrategy = _currentTransferRateCalculationStrategyFactory.Create(startTime);
			IProgressFactory progressFactory = _progressFactoryFactory.Create(startTime, transferObservable);

			return new StatisticsProcessing(_correlationId, averageTransferRateCalculatingStrategy, progressFactory, _logger);
		}
	}
}
