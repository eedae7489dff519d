/*
 * Builds AverageTransferRateCalculator instances that share one logger. Each instance is bound to
 * the observable passed to Create and subscribes to it at once for its baseline.
 */
using System;
using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;
using Serilog;

namespace Relativity.TransferApi.Core.Transfers.ProgressReporting
{
	internal class AverageTransferRateCalculatorFactory
	{
		private readonly ILogger _logger;

		public AverageTransferRateCalculatorFactory(ILogger logger)
		{
			_logger = logger;
		}

		public IAverageTransferRateCalculator Create(IObservable<TransferProgress> transferObservable)
		{
			return new AverageTransferRateCalculator(transferObservable, _logger);
		}
	}
}
