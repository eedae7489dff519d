/*
 * Creates one ProgressFactory per transfer, giving each a fresh average-rate calculator built from
 * that transfer's progress stream while sharing the same duration service and progress strategy
 * across all of them.
 */
using System;
using System.Reactive.Concurrency;
using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;

namespace Relativity.TransferApi.Core.Transfers.ProgressReporting
{
    internal class ProgressFactoryFactory : IProgressFactoryFactory
    {
        private readonly ITransferDurationService _transferDurationService;
        private readonly IProgressCalculationStrategy _progressCalculationStrategy;
        private readonly AverageTransferRateCalculatorFactory _averageTransferRateCalculatorFactory;

        public ProgressFactoryFactory(
            ITransferDurationService transferDurationService,
            IProgressCalculationStrategy progressCalculationStrategy,
            AverageTransferRateCalculatorFactory averageTransferRateCalculatorFactory)
        {
            _transferDurationService = transferDurationService;
            _progressCalculationStrategy = progressCalculationStrategy;
            _averageTransferRateCalculatorFactory = averageTransferRateCalculatorFactory;
        }

        public IProgressFactory Create(
            DateTime transferStartTime,
            IObservable<TransferProgress> transferObservable)
        {
            // The calculator is tied to this transfer's observable, so rates from different
            // transfers are never combined in one calculator.
            IAverageTransferRateCalculator averageTransferRateCalculator = _averageTransferRateCalculatorFactory.Create(
                transferObservable);

            return new ProgressFactory(
                transferStartTime,
                _transferDurationService,
                _progressCalculationStrategy,
                averageTransferRateCalculator);
        }
    }
}
