/*
 * Runs a transfer action and translates the exceptions it throws. Data Movement TransferException
 * and IOException are passed to injected adapters, and whatever the adapters return is thrown in
 * their place. Cancellations and TapiException pass through unchanged, and anything else is logged
 * as unexpected and rethrown.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Azure.Storage.DataMovement;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Interfaces.Exceptions;
using Relativity.TransferApi.Interfaces.Exceptions.Adapters;
using Serilog;

namespace Relativity.TransferApi.Azure.Cloud
{
	internal class ExceptionHandler : IExceptionHandler
	{
		private readonly IExceptionAdapter<TransferException> _transferExceptionAdapter;
		private readonly IExceptionAdapter<IOException> _ioExceptionAdapter;
		private readonly ILogger _logger;

		public ExceptionHandler(
			ILogger logger,
			IExceptionAdapter<TransferException> transferExceptionAdapter,
			IExceptionAdapter<IOException> ioExceptionAdapter)
		{
			_logger = logger;
			_transferExceptionAdapter = transferExceptionAdapter;
			_ioExceptionAdapter = ioExceptionAdapter;
		}

		/// <inheritdoc />
		public async Task<T> HandleAsync<T>(Func<Task<T>> action)
		{
			try
			{
				return await action.Invoke().ConfigureAwait(false);
			}
			catch (TransferException ex)
			{
				throw _transferExceptionAdapter.Adapt(ex);
			}
			catch (IOException ex)
			{
				throw _ioExceptionAdapter.Adapt(ex);
			}
			catch (Exception ex) when (ex is OperationCanceledException || ex is TapiException)
			{
				throw;
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "Unexpected exception occurred during transfer operation.");
				throw;
			}
		}
	}
}
