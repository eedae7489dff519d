/*
 * Runs an async operation and rethrows its failures as the library's own exception types through
 * one adapter per exception type. Catch clauses are tried top to bottom, so a failure is adapted
 * by the first matching type. Cancellations and exceptions that are already TapiException pass
 * through untouched. Anything else is logged as unexpected and rethrown as is.
 */
using Azure;
using Microsoft.Azure.Storage.DataMovement;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Interfaces.Exceptions;
using Relativity.TransferApi.Interfaces.Exceptions.Adapters;
using System;
using System.IO;
using System.Threading.Tasks;
using Serilog;

namespace Relativity.TransferApi.Azure.Cloud.DataLake
{
	internal class DataLakeExceptionHandler : IExceptionHandler
	{
		private readonly ILogger _logger;
		private readonly IExceptionAdapter<RequestFailedException> _requestFailedExceptionAdapter;
		private readonly IExceptionAdapter<IOException> _ioExceptionAdapter;
		private readonly IExceptionAdapter<TransferException> _transferExceptionAdapter;
		private readonly IExceptionAdapter<InvalidOperationException> _invalidOperationExceptionAdapter;

		public DataLakeExceptionHandler(ILogger logger,
			IExceptionAdapter<TransferException> transferExceptionAdapter,
			IExceptionAdapter<RequestFailedException> requestFailedExceptionAdapter,
			IExceptionAdapter<IOException> ioExceptionAdapter,
			IExceptionAdapter<InvalidOperationException> invalidOperationExceptionAdapter)
		{
			_logger = logger;
			_transferExceptionAdapter = transferExceptionAdapter;
			_requestFailedExceptionAdapter = requestFailedExceptionAdapter;
			_ioExceptionAdapter = ioExceptionAdapter;
			_invalidOperationExceptionAdapter = invalidOperationExceptionAdapter;
		}

		public async Task<T> HandleAsync<T>(Func<Task<T>> action)
		{
			try
			{
				return await action().ConfigureAwait(false);
			}
			catch (EnumerationException ex)
			{
				// enumeration rethrows different exception so the adapter has to be used on the inner Exception 
				if (ex.InnerException is RequestFailedException requestFailedException)
				{
					throw _requestFailedExceptionAdapter.Adapt(requestFailedException);
				}

				// An enumeration failure with any other inner exception keeps its original type
				// and stack.
				throw;
			}
			catch (TransferException ex)
			{
				throw _transferExceptionAdapter.Adapt(ex);
			}
			catch (RequestFailedException ex)
			{
				throw _requestFailedExceptionAdapter.Adapt(ex);
			}
			catch (IOException ex)
			{
				throw _ioExceptionAdapter.Adapt(ex);
			}
			catch (InvalidOperationException ex)
			{
				throw _invalidOperationExceptionAdapter.Adapt(ex);
			}
			catch (Exception ex) when (ex is OperationCanceledException || ex is TapiException)
			{
				// Rethrown without logging, so cancellation and already-adapted errors do not show
				// up as unexpected.
				throw;
			}
			catch (Exception ex)
			{
				// Logged here because no adapter applies; the exception is then rethrown
				// unchanged.
				_logger.Error(ex, "Unexpected exception occurred during transfer operation.");
				throw;
			}
		}
	}
}
