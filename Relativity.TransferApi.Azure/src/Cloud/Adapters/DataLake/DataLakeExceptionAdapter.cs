/*
 * Maps an Azure SDK RequestFailedException raised while creating a Data Lake directory to a
 * transfer exception. The cases are tested in a fixed order: a rejected token first, then a 400
 * response whose destination path the injected validator rejects, then proxy authentication, and
 * otherwise a generic directory-creation failure. The logger and validator are set once in the
 * constructor and hold no per-call state. Most branches log the SDK error code and HTTP status
 * before returning.
 */
using System;
using System.Linq;
using System.Net;
using Azure;
using Relativity.TransferApi.Core.Logging;
using Relativity.TransferApi.Interfaces.Exceptions;
using Relativity.TransferApi.Interfaces.Exceptions.Adapters;
using Relativity.TransferApi.Interfaces.Exceptions.Authentication;
using Relativity.TransferApi.Azure.Interfaces.Validators;
using Relativity.TransferApi.Azure.Properties;
using Relativity.TransferApi.Core.Extensions;
using Serilog;
using Resources = Relativity.TransferApi.Core.Properties.Resources;


namespace Relativity.TransferApi.Azure.Cloud.Adapters.DataLake
{
	/// <summary>
	/// Adapts Azure SDK's exception to TAPI exception
	/// </summary>
	internal class DataLakeExceptionAdapter : IExceptionAdapter<RequestFailedException>
	{
		private readonly ILogger _logger;
		private readonly IValidationRule<string, char> _azurePathValidator;

		public DataLakeExceptionAdapter(ILogger logger, IValidationRule<string, char> azurePathValidator)
		{
			_logger = logger;
			_azurePathValidator = azurePathValidator;
		}
		
		public TapiException Adapt(RequestFailedException ex,
			string destinationPath = null,
			int authenticationTokenHashCode = 0)
		{
			// This is tested first, so a rejected token is reported as a token error even when the
			// destination path is also invalid.
			if (IsUnauthorized(ex))
			{
				LogException(ex, "Transfer failed because of expired token");
				// The hash code passed in is stored on the exception with the resource message; it
				// is 0 when the caller omits it.
				return new InvalidTokenException(Resources.InvalidTokenException, ex, authenticationTokenHashCode);
			}

			if (HasTransferFailedDueToIllegalCharacters(ex, destinationPath))
			{
				LogException(ex, "Unable to create data lake directory that contains illegal character.");
				// The validator is asked a second time, here for the details of the offending
				// characters in destinationPath.
				return new InvalidPathCharactersException(Resources.InvalidPathCharacters, ex, _azurePathValidator.GetErrors(destinationPath));
			}

			// For a 407 the inner exception is a new HttpConnectionException carrying that status,
			// not the SDK exception.
			if (ex.Status == (int)HttpStatusCode.ProxyAuthenticationRequired)
			{
				var innerException = new HttpConnectionException(Core.Properties.Resources.ProxyAuthenticationRequired, HttpStatusCode.ProxyAuthenticationRequired);
				return new FailedToCreateEmptyDirectoryException(Properties.Resources.FailedToCreateEmptyDirectoryException, innerException);
			}

			// Any status not matched above, including a 400 with an acceptable path, ends up here
			// with the SDK exception kept as inner.
			LogException(ex, "Failed to create empty directory.");
			return new FailedToCreateEmptyDirectoryException(Properties.Resources.FailedToCreateEmptyDirectoryException, ex);
		}

		private bool HasTransferFailedDueToIllegalCharacters(RequestFailedException requestFailedException, string destinationPath)
		{
			// Both conditions must hold. A 400 for a path the validator accepts is treated as a
			// generic directory-creation failure.
			return requestFailedException.Status == (int)HttpStatusCode.BadRequest && !_azurePathValidator.IsValid(destinationPath);
		}

		private static bool IsUnauthorized(RequestFailedException ex)
		{
			// Because && binds tighter than ||, any 401 counts, while a 403 counts only when its
			// ErrorCode equals one of the SAS error codes, ignoring case.
			return ex.Status == (int)HttpStatusCode.Unauthorized || ex.Status == (int)HttpStatusCode.Forbidden
				&& AzureErrorCodes.SAS_ERROR_CODES.Any(x => string.Compare(x, ex.ErrorCode, StringComparison.InvariantCultureIgnoreCase) == 0);
		}

		private void LogException(RequestFailedException ex, string message)
		{
			// The error code and status are attached as context properties, so they appear on the
			// log event beside the exception.
			_logger
				.ForContext(LoggerProperty.ErrorCode, ex.ErrorCode)
				.ForContext(LoggerProperty.HttpStatusCode, ex.Status)
				.Error(ex, message);
		}
	}
}
