/*
 * Assembles the progress-reporting chain for Data Lake transfers by overriding one hook of
 * TransferExecutorFactory. CreateProgressReporting builds the rate and progress strategies and
 * combines them into a DataLakeStatisticsProcessingFactory. It returns a ProgressAggregatorFactory
 * that joins the status handler, the aggregator, and the enumeration and final-result streams with
 * that statistics factory and an aggregator logger.
 */
using System;
using Relativity.TransferApi.Azure.ProgressReporting;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Dto;
using Serilog;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;
using Relativity.TransferApi.Azure.Interfaces.ProgressReporting;
using Relativity.TransferApi.Azure.Retry;
using Relativity.TransferApi.Core.Enumeration;
using Relativity.TransferApi.Core.Enumeration.Dto;
using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Core.Transfers.ProgressReporting;

namespace Relativity.TransferApi.Azure.Transfers.DataLake
{
    internal class DataLakeTransferExecutorFactory : TransferExecutorFactory
    {
        public DataLakeTransferExecutorFactory(ILogger logger) : base(logger)
        {
        }

        protected override ProgressAggregatorFactory CreateProgressReporting(Guid correlationId,
            ITransferStatusHandler transferStatusHandler,
            ITransferDurationService transferDurationService,
            TransferProgressAggregator transferProgressAggregator,
            IObservable<EnumerationStatistic> enumerationObservable,
            IObservable<TransferResult> finalResultObservable,
            ILogger logger)
        {
            var progressCalculationStrategy = new ProgressCalculationStrategy();
            var currentTransferRateCalculationStrategyFactory = new AzureCurrentTransferRateCalculationStrategyFactory();

            var averageTransferRateCalculatorFactory = new AverageTransferRateCalculatorFactory(logger);

            // This single progress factory factory goes to both the statistics factory and the
            // ProgressAggregatorFactory, so both build progress with the same duration service and
            // calculation strategies.
            var progressFactoryFactory = new ProgressFactoryFactory(transferDurationService,
                progressCalculationStrategy, averageTransferRateCalculatorFactory);

            var statisticsProcessingFactory =
                new DataLakeStatisticsProcessingFactory(correlationId, currentTransferRateCalculationStrategyFactory,
                    progressFactoryFactory, logger);

            // The logger is given the same aggregator instance that is handed to
            // ProgressAggregatorFactory below.
            var progressAggregatorLogger = new ProgressAggregatorLogger(logger, transferProgressAggregator, 10000u);

            return new ProgressAggregatorFactory(transferStatusHandler, transferProgressAggregator,
                enumerationObservable, finalResultObservable, statisticsProcessingFactory, progressFactoryFactory, progressAggregatorLogger);
        }
    }
}
