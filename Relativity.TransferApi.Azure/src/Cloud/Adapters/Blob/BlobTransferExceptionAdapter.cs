using System.Net;
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.DataMovement;
using Relativity.TransferApi.Core.Properties;
using Relativity.TransferApi.Interfaces.Exceptions;
using Relativity.TransferApi.Interfaces.Exceptions.Adapters;
using Relativity.TransferApi.Interfaces.Exceptions.Authentication;
using Serilog;

namespace Relativity.TransferApi.Azure.Cloud.Adapters.Blob
{
	/// <summary>
	/// Adapter for translating Azure Blob throws into TAPI exceptions
	/// </summary>
	internal class BlobTransferExceptionAdapter : IExceptionAdapter<TransferException>
	{
		private readonly ILogger _logger;
		private readonly IExceptionAdapter<TransferException> _transferExceptionAdapter;

		public BlobTransferExceptionAdapter(
			ILogger logger,
			IExceptionAdapter<TransferException> transferExceptionAdapter)
		{
			_logger = logger;
			_transferExceptionAdapter = transferExceptionAdapter;
		}

		/// <summary>
		/// Only the asynchronous-operation error wrapping a storage 403 is treated as a token
		/// problem. Every other error goes to the inner adapter unchanged.
		/// </summary>
		public TapiException Adapt(TransferException ex, string destinationPath = null, int authenticationTokenHashCode = 0)
		{
			if (ex.ErrorCode == ForkTransferErrorCode.TransferExceptionInAsyncOperations &&
				ex.InnerException is StorageException storageException &&
				storageException.RequestInformation.HttpStatusCode == (int)HttpStatusCode.Forbidden)
			{
				_logger.Error(ex, "Transfer failed because of expired or invalid authentication token");
				// The token hash code is passed on so callers can tell which token failed without
				// exposing it.
				return new InvalidTokenException(Resources.InvalidTokenException, ex, authenticationTokenHashCode);
			}

			return _transferExceptionAdapter.Adapt(ex, destinationPath, authenticationTokenHashCode);
		}
	}
}
