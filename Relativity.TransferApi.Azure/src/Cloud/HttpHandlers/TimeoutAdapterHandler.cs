/*
 * A delegating handler that logs timeout-like failures from inner handlers and rethrows them as
 * TransferTimeoutException. Four cases count: a TransferException whose inner StorageException
 * contains a TimeoutException, such a StorageException itself, a plain TimeoutException, and a
 * cancellation the caller did not ask for. Every other exception propagates unchanged.
 */
using Microsoft.Azure.Storage.DataMovement;
using Relativity.TransferApi.Core.Extensions;
using Relativity.TransferApi.Interfaces.Exceptions;
using Microsoft.Azure.Storage;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Serilog;

namespace Relativity.TransferApi.Azure.Cloud.HttpHandlers
{
	internal class TimeoutAdapterHandler : DelegatingHandler
	{
		private readonly ILogger _logger;
		private const string _TIMEOUT_MSG = "Request timeout occurred.";

		public TimeoutAdapterHandler(ILogger logger)
		{
			_logger = logger;
		}

		protected override async Task<HttpResponseMessage> SendAsync(
			HttpRequestMessage request, CancellationToken cancellationToken)
		{
			try
			{
				return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
			}
			catch (TransferException ex) when (IsTimeoutException(ex))
			{
				_logger.Error(ex, _TIMEOUT_MSG);
				throw new TransferTimeoutException(_TIMEOUT_MSG, ex);
			}
			catch (StorageException ex) when (IsTimeoutException(ex))
			{
				_logger.Error(ex, _TIMEOUT_MSG);
				throw new TransferTimeoutException(_TIMEOUT_MSG, ex);
			}
			catch (TimeoutException ex)
			{
				_logger.Error(ex, _TIMEOUT_MSG);
				throw new TransferTimeoutException(_TIMEOUT_MSG, ex);
			}
			catch (OperationCanceledException ex) when (!cancellationToken.IsCancellationRequested)
			{
				// Reached only when the caller's token was not cancelled, so a real caller
				// cancellation stays an OperationCanceledException.
				_logger.Error(ex, _TIMEOUT_MSG);
				throw new TransferTimeoutException(_TIMEOUT_MSG, ex);
			}
		}

		/// <summary>
		/// Matches only when the inner exception is itself a StorageException.
		/// </summary>
		private static bool IsTimeoutException(Exception ex) 
			=> ex.InnerException is StorageException storageException && IsTimeoutException(storageException);

		private static bool IsTimeoutException(StorageException ex) 
			=> ex.ContainsException<TimeoutException>();
	}
}
