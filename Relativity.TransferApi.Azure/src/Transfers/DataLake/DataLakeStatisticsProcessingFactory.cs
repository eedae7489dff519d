/*
 * Builds a DataLakeStatisticsProcessing for each transfer. The constructor captures the
 * correlation id, the two factories and the logger once. Each Create call uses the same start time
 * to build both a current-rate strategy and a progress factory over the given progress stream, so
 * both measure from the same origin. It then stamps the stored correlation id onto the new
 * processing object.
 */
using System;
using Relativity.TransferApi.Azure.Interfaces.ProgressReporting;
using Relativity.TransferApi.Azure.ProgressReporting;
using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;
using Serilog;

namespace Relativity.TransferApi.Azure.Transfers.DataLake
{
    internal class DataLakeStatisticsProcessingFactory : IStatisticsProcessingFactory
    {
        /// <summary>
        /// The same id is passed to every DataLakeStatisticsProcessing this factory creates,
        /// however many times Create is called.
        /// </summary>
        private readonly Guid _correlationId;
        private readonly ICurrentTransferRateCalculationStrategyFactory _currentTransferRateCalculationStrategyFactory;
        private readonly IProgressFactoryFactory _progressFactoryFactory;
        private readonly ILogger _logger;

        public DataLakeStatisticsProcessingFactory(Guid correlationId,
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
            ICurrentTransferRateCalculationStrategy currentTransferRateCalculationStrategy =
                _currentTransferRateCalculationStrategyFactory.Create(startTime);

            IProgressFactory progressFactory = _progressFactoryFactory.Create(startTime, transferObservable);

            return new DataLakeStatisticsProcessing(_correlationId, currentTransferRateCalculationStrategy, progressFactory, _logger);
        }
    }
}
