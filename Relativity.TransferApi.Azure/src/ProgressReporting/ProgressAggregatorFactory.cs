/*
 * Creates a ProgressAggregator for one transfer run from a start time. The status handler and the
 * three observables are held for the factory's lifetime and shared by every aggregator it creates.
 * Each Create call builds new statistics processing and a new progress factory, both bound to the
 * given start time and the transfer progress stream.
 */
using System;
using Relativity.TransferApi.Azure.Interfaces.ProgressReporting;
using Relativity.TransferApi.Core.Enumeration.Dto;
using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;
using Relativity.TransferApi.Core.Transfers.ProgressReporting;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Dto;

namespace Relativity.TransferApi.Azure.ProgressReporting
{
	internal class ProgressAggregatorFactory : IProgressAggregatorFactory
	{
		private readonly IStatisticsProcessingFactory _statisticsProcessingFactory;
		private readonly IProgressFactoryFactory _progressFactoryFactory;
		private readonly IProgressAggregatorLogger _logger;
		private readonly IObservable<EnumerationStatistic> _enumerationObservable;
		private readonly IObservable<TransferResult> _finalResultObservable;
		private readonly IObservable<TransferProgress> _transferObservable;
		private readonly ITransferStatusHandler _transferStatusHandler;

		public ProgressAggregatorFactory(
			ITransferStatusHandler transferStatusHandler,
			IObservable<TransferProgress> transferObservable,
			IObservable<EnumerationStatistic> enumerationObservable,
			IObservable<TransferResult> finalResultObservable,
			IStatisticsProcessingFactory statisticsProcessingFactory,
			IProgressFactoryFactory progressFactoryFactory,
			IProgressAggregatorLogger logger)
		{
			_transferStatusHandler = transferStatusHandler;
			_transferObservable = transferObservable;
			_enumerationObservable = enumerationObservable;
			_finalResultObservable = finalResultObservable;
			_statisticsProcessingFactory = statisticsProcessingFactory;
			_progressFactoryFactory = progressFactoryFactory;
			_logger = logger;
		}

		public IProgressAggregator Create(DateTime startTime)
		{
			// Statistics processing and the aggregator's own progress factory are built from the
			// same start time and transfer stream, so their timings share one origin.
			IStatisticsProcessing statisticsProcessing = _statisticsProcessingFactory.Create(startTime, _transferObservable);
			IProgressFactory progressFactory = _progressFactoryFactory.Create(startTime, _transferObservable);

			// The aggregator receives the transfer observable three ways: directly, through
			// statistics processing and through the progress factory.
			return new ProgressAggregator(_transferStatusHandler, statisticsProcessing, progressFactory, _logger, _transferObservable, _enumerationObservable, _finalResultObservable);
		}
	}
}
