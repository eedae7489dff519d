/*
 * Creates a new CancellableTaskExecutor on each call, binding the given internal and external
 * tokens and sharing the factory's single logger.
 */
using System.Threading;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Serilog;

namespace Relativity.TransferApi.Core.Utility
{
	/// <inheritdoc cref="ICancellableTaskExecutorFactory"/>
	internal class CancellableTaskExecutorFactory : ICancellableTaskExecutorFactory
	{
		private readonly ILogger _logger;

		public CancellableTaskExecutorFactory(ILogger logger)
		{
			_logger = logger;
		}

		public ICancellableTaskExecutor Create(CancellationToken internalCancellationToken, CancellationToken externalCancellationToken)
		{
			return new CancellableTaskExecutor(_logger, internalCancellationToken, externalCancellationToken);
		}
	}
}
