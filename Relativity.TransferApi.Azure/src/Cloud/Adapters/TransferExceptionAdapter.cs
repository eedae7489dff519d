/*
 * Turns Azure Data Movement TransferException failures into the library's own TapiException types
 * and logs each failure with structured context on the way. The public Adapt switches on the
 * transfer error code, and most codes map straight to one exception type. When the code is Unknown
 * and the direct inner exception is a StorageException, control passes to the private Adapt
 * overload, which probes HTTP status, service error codes and the inner exception chain in a fixed
 * order. The path validation rule injected at construction both decides the illegal-character case
 * and supplies its error list. Codes with no specific mapping end in UnknownTransferException,
 * which records the original code name in its Data.
 */
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Blob.Protocol;
using Microsoft.Azure.Storage.DataMovement;
using Relativity.TransferApi.Azure.Interfaces.Validators;
using Relativity.TransferApi.Core.Extensions;
using Relativity.TransferApi.Interfaces.Exceptions;
using Relativity.TransferApi.Interfaces.Exceptions.Adapters;
using System;
using System.Collections;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using Relativity.TransferApi.Azure.Exceptions;
using Relativity.TransferApi.Azure.Logging;
using Relativity.TransferApi.Core.Logging;
using Relativity.TransferApi.Interfaces.Exceptions.Authentication;
using Serilog;
using ErrorCode = Microsoft.Azure.Storage.DataMovement.ForkTransferErrorCode;
using Resources = Relativity.TransferApi.Core.Properties.Resources;
using AzureResources = Relativity.TransferApi.Azure.Properties.Resources;

namespace Relativity.TransferApi.Azure.Cloud.Adapters
{
	/// <summary>
	/// Holds no per-call state beyond the injected logger and path rule, so one instance can adapt
	/// any number of exceptions.
	/// </summary>
	internal class TransferExceptionAdapter : IExceptionAdapter<TransferException>
	{
		private readonly ILogger _logger;
		/// <summary>
		/// Limit on block IDs attached to an invalid-block-list log entry; GetBlockListArray drops
		/// the whole list rather than truncating it when it is longer.
		/// </summary>
		private const int _MAX_NUMBER_OF_BLOCK_LIST_IDS_TO_LOG = 20;
		/// <summary>
		/// Used twice for one failure: IsValid decides whether a 400 response is treated as an
		/// illegal-character error, then GetErrors supplies the details placed on
		/// InvalidPathCharactersException.
		/// </summary>
		private readonly IValidationRule<string, char> _pathValidationRule;

		public TransferExceptionAdapter(ILogger logger, IValidationRule<string, char> pathValidationRule)
		{
			_logger = logger;
			_pathValidationRule = pathValidationRule;
		}

		// Source of errors: https://docs.microsoft.com/en-us/dotnet/api/microsoft.azure.storage.datamovement.transfererrorcode
		public TapiException Adapt(TransferException ex, string destinationPath = null, int authenticationTokenHashCode = 0)
		{
			switch (ex.ErrorCode)
			{
				// Order matters here: a proxy 407 anywhere in the chain wins over an
				// authentication failure, and both win over the generic enumeration error.
				case ErrorCode.FailedToEnumerateSourceDirectory:
					if (IsProxyAuthenticationRequiredError(ex))
					{
						LogException(ex, Resources.ProxyAuthenticationRequired, ex.ErrorCode);
						return new EnumerationException(
							Resources.FailedToEnumerateSourceDirectoryException,
							new HttpConnectionException(Resources.ProxyAuthenticationRequired,
								HttpStatusCode.ProxyAuthenticationRequired));
					}

					// The predicate overload finds a StorageException in the chain that also
					// passes IsUnauthorizedRequest, so a StorageException with some other status
					// does not take this branch.
					if (ex.TryGetException<StorageException>(IsUnauthorizedRequest, out var storageException))
					{
						_logger.ForContext(AzureLoggerProperty.RequestId, GetServiceRequestId(storageException))
							.Error(ex, "Transfer failed because unable to enumerate remote directory. Unauthorized request.");
						// Unlike the StorageException path, no token hash is passed here, so this
						// InvalidTokenException carries none.
						return new InvalidTokenException(Resources.InvalidTokenException, ex);
					}

					LogException(ex, "Transfer operation failed because source directory could not be enumerated.", ex.ErrorCode);
					return
						new EnumerationException(
							Resources.FailedToEnumerateSourceDirectoryException, ex);

				case ErrorCode.TransferAlreadyExists:
					LogException(ex, "A transfer operation with the same source and destination already exists.", ex.ErrorCode);
					return new TransferAlreadyExistsException(Resources.TransferAlreadyExistsException, ex);

				case ErrorCode.TransferSkipped:
					// A real TransferSkippedException returns without logging and is marked for
					// redaction; any other exception carrying this code is read as a refused
					// overwrite.
					if (ex is TransferSkippedException transferSkippedException)
					{
						return AdaptTransferSkippedException(transferSkippedException);
					}

					LogException(ex, "User chose not to overwrite existing destination.", ex.ErrorCode);
					return new CannotOverwriteExistingDestinationException(
						Resources.NotOverwriteExistingDestinationException,
						ex);

				case ErrorCode.DirectoryAlreadyExists:
					LogException(ex, "Failed to create directory because a file already exists with the same name.", ex.ErrorCode);
					return new FailedToCreateDirectoryException(Resources.FailedToCreateDirectoryDueToFileExistsConflictException, ex);

				case ErrorCode.FailedToValidateDestination:
					LogException(ex, "Failed to validate destination.", ex.ErrorCode);
					return new FailedToValidateDestinationException(Resources.FailedToValidateDestinationException, ex);

				case ErrorCode.FileNotFound:
					LogException(ex, "Failed to open file.", ex.ErrorCode);
					return new TransferredFileNotFoundException(Resources.FileNotFound, ex);

				// PathTooLong, RelativePathTooLong and InvalidPath all produce
				// InvalidPathException; only the resource message tells them apart.
				case ErrorCode.PathTooLong:
					LogException(ex, "Failed to open file.", ex.ErrorCode);
					return new InvalidPathException(Resources.PathTooLong, ex);

				case ErrorCode.OpenFileNotSupported:
					LogException(ex, "Failed to open file.", ex.ErrorCode);
					return new OpenFileNotSupportedException(Resources.OpenFileNotSupported, ex);

				case ErrorCode.PathAccessDenied:
					LogException(ex, "Failed to open file.", ex.ErrorCode);
					return new AccessDeniedException(Resources.PathAccessDenied, ex);

				case ErrorCode.DirectoryNotFound:
					LogException(ex, "Failed to open file.", ex.ErrorCode);
					return new TransferredDirectoryNotFoundException(Resources.DirectoryNotFound, ex);

				case ErrorCode.FileInUse:
					LogException(ex, "Failed to open file.", ex.ErrorCode);
					return new FileUsedByAnotherProcessException(Resources.UsedByAnotherProcess, ex);

				case ErrorCode.OpenFileFailed:
					LogException(ex, "Failed to open file.", ex.ErrorCode);
					return new OpenFileFailedException(Resources.OpenFileGeneralFailure, ex);

				case ErrorCode.RelativePathTooLong:
					LogException(ex, "Failed to open file.", ex.ErrorCode);
					return new InvalidPathException(Resources.RelativePathTooLong, ex);

				case ErrorCode.InvalidPath:
					LogException(ex, "Path does not comply with file/directory naming convention", ex.ErrorCode);
					return new InvalidPathException(Resources.InvalidPath, ex);

				case ErrorCode.ContentChecksumMismatch:
					// The overload with a callback writes the error entry first and then a debug
					// entry with the source, destination and both hashes taken from ex.Data.
					LogException(ex, AzureResources.ContentChecksumMismatch,
						ex.ErrorCode, () => LogContentMismatch(ex, AzureResources.ContentChecksumMismatch));
					return new ContentChecksumMismatchException(AzureResources.ContentChecksumMismatch, ex);

				case ErrorCode.FileDirectoryNameConflict:
					LogException(ex, AzureResources.FileDirectoryNameConflict,
						ex.ErrorCode, () => LogFileDirectoryNameConflict(ex, ex.Message));
					return new NameConflictException(AzureResources.FileDirectoryNameConflict, ex);

				case ErrorCode.FailToAllocateMemory:
					LogException(ex, AzureResources.FailToAllocateMemory, ex.ErrorCode);
					return new FailToAllocateMemoryCellException(AzureResources.FailToAllocateMemory, ex);

				case ErrorCode.Unknown:
					// Only the direct InnerException is checked. A StorageException nested deeper
					// leaves this branch and ends in UnknownTransferException.
					if (ex.InnerException is StorageException ioError)
					{
						return Adapt(ex, ioError, destinationPath, authenticationTokenHashCode);
					}

					LogException(ex, "Unknown exception occurred in Data Movement Library.", ex.ErrorCode);
					return CreateUnsupportedException(ex);
				// These codes are treated as fatal. A StorageException inner exception is only
				// logged as a warning here and is not passed to the detailed StorageException
				// mapping, so the result is always UnknownTransferException.
				case ErrorCode.GeneralIOFailure:
				case ErrorCode.GeneralFailure:
				case ErrorCode.PartNotFoundInList:
				case ErrorCode.BlockNotUploaded:
				case ErrorCode.FillSparseFileFailed:
				case ErrorCode.CreateSparseFileFailed:
				case ErrorCode.ConflictCheckFailed:
				case ErrorCode.UploadNotSupported:
				case ErrorCode.CopyNotSupported:
				case ErrorCode.OperationCanceled:
				case ErrorCode.LocalToLocalTransfersUnsupported:
				case ErrorCode.SameSourceAndDestination:
				case ErrorCode.MismatchCopyId:
					LogException(ex, "Fatal Data Movement Library Exception.", ex.ErrorCode);
					if (ex.InnerException is StorageException fatalException)
					{
						_logger
							.Warning(fatalException,
								$"An unexpected Microsoft.StorageException occured. Error code: {ex.ErrorCode}. Adapt it as TransferErrorCode.Unknown case");
					}

					return CreateUnsupportedException(ex);
				default:
					LogException(ex, $"Exception with {ex.ErrorCode} occurred, which is not supported by mapper.", ex.ErrorCode);
					return CreateUnsupportedException(ex);
			}
		}
		
		/// <summary>
		/// Walks the exception chain through HasSpecificException and matches only a
		/// StorageException whose recorded HTTP status is 407.
		/// </summary>
		private static bool IsProxyAuthenticationRequiredError(Exception ex)
		{
			// RequestInformation is dereferenced without a null check here, unlike the
			// StorageException overload's own 407 test.
			bool StorageExceptionWithProxyAuthenticationRequiredCode(Exception inner) => inner is StorageException e &&
				e.RequestInformation.HttpStatusCode == (int)HttpStatusCode.ProxyAuthenticationRequired;

			return ex.HasSpecificException(StorageExceptionWithProxyAuthenticationRequiredCode);
		}

		/// <summary>
		/// Checks run in a fixed order and the first match wins. Connection-level causes come
		/// first, then authorization, then service error codes, then the unknown fallback. Moving a
		/// check changes the result for exceptions that match more than one, such as a 403 that is
		/// also an authentication error.
		/// </summary>
		private TapiException Adapt(TransferException ex, StorageException storageException, string path,
			int tokenHash)
		{
			// This check only adds a detailed log entry and does not return, so the same exception
			// still goes through every test below.
			if (storageException.Message.StartsWith("The SSL connection could not be established, see inner exception",
				StringComparison.InvariantCulture))
			{
				LogDetailsOfSslConnectionIssue(ex, storageException);
			}

			if (storageException.RequestInformation?.HttpStatusCode == (int)HttpStatusCode.ProxyAuthenticationRequired)
			{
				LogException(ex, Resources.ProxyAuthenticationRequired, ex.ErrorCode);
				return new HttpConnectionException(Resources.ProxyAuthenticationRequired,
					HttpStatusCode.ProxyAuthenticationRequired);
			}

			if (storageException.RequestInformation?.HttpStatusCode == (int)HttpStatusCode.ServiceUnavailable)
			{
				LogException(ex, Resources.ServiceUnavailableMessage, ex.ErrorCode);
				return new HttpConnectionException(Resources.ServiceUnavailableMessage, HttpStatusCode.ServiceUnavailable);
			}

			// True only for a 400 response with a non-empty path that the rule rejects. A 400 for
			// a valid path falls through to the later checks.
			if (IsFailedFileDueToIllegalCharacters(storageException, path))
			{
				LogException(ex, "Item path contains invalid path character.", ex.ErrorCode);
				return new InvalidPathCharactersException("Item path contains invalid path character.", ex,
					_pathValidationRule.GetErrors(path));
			}

			if (IsNetworkTimeout(storageException))
			{
				LogException(ex, "Item transfer timed out.", ex.ErrorCode);
				return new TransferTimeoutException(Resources.TransferTimeoutException, ex);
			}

			if (IsForbiddenByCustomerSecuritySoftware(storageException))
			{
				LogException(ex, "Transfer failed due to customer security software rules", ex.ErrorCode);
				return new ForbiddenException(Resources.CannotAccessFileError, ex);
			}

			// Any WebException in the chain is reported as a lost connection before the
			// SocketException test below. A socket error wrapped together with a WebException
			// therefore takes this branch.
			if (storageException.ContainsException<WebException>())
			{
				LogException(ex, "Transfer failed due to an unstable or interrupted connection", ex.ErrorCode);
				return new ConnectionLostException(Resources.TransferTimeoutException, ex);
			}

			if (storageException.TryGetException(out SocketException socketException))
			{
				_logger.Error(storageException, "Connection was closed by server.");
				// Unlike the branch above, the socket error's own message is the result message,
				// and the SocketException itself is kept as the inner exception, not the transfer
				// exception.
				return new ConnectionLostException($"{socketException.Message}", socketException);
			}

			// The service error code is compared to InvalidBlockList case-insensitively, and a
			// null error code gives null, which is not true. The block data is read from keys in
			// storageException.Data, and a missing key yields an empty array or an empty prefix.
			if (storageException.RequestInformation?.ErrorCode?.Equals(BlobErrorCodeStrings.InvalidBlockList,
				StringComparison.InvariantCultureIgnoreCase) == true)
			{
				_logger
					.ForContext(AzureLoggerProperty.BlockListIds,
						GetBlockListArray(storageException.Data["BlockListIds"]))
					.ForContext(AzureLoggerProperty.BlockListIdsOnStorage,
						GetBlockListArray(storageException.Data["BlocksOnFileshare"]))
					.ForContext(AzureLoggerProperty.BlockIdPrefix,
						storageException.Data["BlockIdPrefix"] ?? string.Empty)
					.ForContext(AzureLoggerProperty.RequestId, storageException.RequestInformation.ServiceRequestID)
					.Error(storageException, Resources.InvalidBlockListException);
				return new FileCommitException(Resources.InvalidBlockListException, ex);
			}

			// Both IOException message checks come after the service error-code checks above. A
			// lost connection is tested before a premature response end, so an exception matching
			// both becomes ConnectionLostException.
			if (WasClosedByLostConnection(storageException))
			{
				LogResponseEndedPrematurely(storageException, "Transfer failed due to interrupted connection");
				return new ConnectionLostException(storageException.Message, ex);
			}

			if (WasResponseEndedPrematurely(storageException))
			{
				LogResponseEndedPrematurely(storageException, "The request was terminated prematurely, possibly due to one of the following reasons: \n1. Server overload. Please retry later. \n2. If retrying doesn't resolve the issue, consult with your network and security administrators to check for any internal policies that may be blocking this transfer. Occasionally, adaptive policies in security software may overreact to intense network traffic.");
				return new PrematureConnectionTerminationException(
					"The request was terminated prematurely, possibly due to one of the following reasons: \n1. Server overload. Please retry later. \n2. If retrying doesn't resolve the issue, consult with your network and security administrators to check for any internal policies that may be blocking this transfer. Occasionally, adaptive policies in security software may overreact to intense network traffic.",
					ex);
			}

			// A request ID is attached from here on. It is an empty string when the service
			// supplied none.
			ILogger logger = _logger.ForContext(AzureLoggerProperty.RequestId, GetServiceRequestId(storageException));

			if (TryGetExceptionFromUnauthorizedRequest(storageException, tokenHash, out var tapiException))
			{
				logger.Error(ex, "Transfer failed because of unauthorized request");
				return tapiException;
			}

			// Without RequestInformation there is no service error code to test, so the exception
			// goes straight to the unknown fallback log.
			if (storageException.RequestInformation != null)
			{
				if (HasQuotaExceededErrorCode(storageException.RequestInformation))
				{
					logger.Error(ex, "Transfer failed because of the share size limit reached");
					return new QuotaExceededException(Resources.QuotaExceededException, ex);
				}

				if (HasBlobNotFoundErrorCode(storageException.RequestInformation))
				{
					logger.Error(ex, "Transfer failed because the specified blob does not exist.");
					return new FailedToValidateDestinationException(Resources.FailedToValidateDestinationException, ex);
				}

				if (HasConflictErrorCode(storageException.RequestInformation))
				{
					logger.Error(ex, "Transfer failed because the source destinationPath already exists on target location and has different type.");
					return new ConflictDestinationException(ex);
				}
			}

			logger
				.ForContext(AzureLoggerProperty.HttpStatusMessage, storageException.RequestInformation?.HttpStatusMessage)
				.ForContext(LoggerProperty.HttpStatusCode, storageException.RequestInformation?.HttpStatusCode)
				.ForContext(AzureLoggerProperty.InnerMessage, storageException.Message)
				.Error(ex, "Transfer failed due to unknown reason.");

			return CreateUnsupportedException(ex);
		}

		/// <summary>
		/// Wraps IsUnauthorizedRequest so the calling chain can return the built exception
		/// directly. The token hash travels with the InvalidTokenException. On false the out value
		/// stays null.
		/// </summary>
		private static bool TryGetExceptionFromUnauthorizedRequest(StorageException storageException, int tokenHash,
			out TapiException tapiException)
		{
			tapiException = null;

			if (IsUnauthorizedRequest(storageException))
			{
				tapiException = new InvalidTokenException(Resources.InvalidTokenException,
					storageException, tokenHash);
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// Needs both conditions: a status of 403, 401, 400 or 409 and a service error code listed
		/// in AzureErrorCodes.AUTHENTICATION_ERROR_CODES. For example, 403 with a listed code
		/// returns true, while 404 with the same code returns false at the status check.
		/// </summary>
		private static bool IsUnauthorizedRequest(StorageException storageException)
		{
			if (storageException.RequestInformation == null)
			{
				return false;
			}

			if (((HttpStatusCode)storageException.RequestInformation.HttpStatusCode)
				.NoneOf(HttpStatusCode.Forbidden, HttpStatusCode.Unauthorized,
					HttpStatusCode.BadRequest, HttpStatusCode.Conflict))
			{
				return false;
			}

			return AzureErrorCodes.AUTHENTICATION_ERROR_CODES.Any(x =>
				x == storageException.RequestInformation.ErrorCode);
		}

		/// <summary>
		/// Always returns a string, never null. It falls back to an empty string when the
		/// exception, its request information or the ID is absent, so it can be passed to
		/// ForContext as it is.
		/// </summary>
		private static string GetServiceRequestId(StorageException storageException)
		{
			if (storageException == null)
			{
				return string.Empty;
			}

			return storageException.RequestInformation?.ServiceRequestID ?? string.Empty;
		}

		/// <summary>
		/// Any TimeoutException in the chain counts. An OperationCanceledException counts only
		/// together with a 408 status, so a cancellation with any other status is not a timeout.
		/// </summary>
		private static bool IsNetworkTimeout(StorageException storageException)
		{
			return storageException.ContainsException<TimeoutException>() ||
				(storageException.ContainsException<OperationCanceledException>() &&
				storageException.RequestInformation?.HttpStatusCode == (int)HttpStatusCode.RequestTimeout);
		}

		private bool IsFailedFileDueToIllegalCharacters(StorageException storageException, string path)
		{
			return storageException?.RequestInformation?.HttpStatusCode == (int)HttpStatusCode.BadRequest
				&& !string.IsNullOrEmpty(path) && !_pathValidationRule.IsValid(path);
		}

		/// <summary>
		/// Matches a 403 whose message is exactly the status name, "Forbidden", ignoring case. A
		/// 403 that carries a descriptive service message fails this test and can still be classed
		/// as unauthorized later.
		/// </summary>
		private static bool IsForbiddenByCustomerSecuritySoftware(StorageException storageException)
		{
			return storageException?.RequestInformation?.HttpStatusCode == (int)HttpStatusCode.Forbidden &&
				storageException.Message.Equals(HttpStatusCode.Forbidden.ToString(), StringComparison.InvariantCultureIgnoreCase);
		}

		private void LogDetailsOfSslConnectionIssue(Exception ex, StorageException storageException)
		{
			// The details text is built by folding ExtendedErrorInformation.AdditionalDetails with
			// an empty seed. It is null when there is no extended information, and the
			// interpolation below then adds nothing.
			var details = storageException.RequestInformation.ExtendedErrorInformation
				?.AdditionalDetails.Aggregate(string.Empty,
					(key, value) => $"\n{key}: {value}");
			_logger
				.ForContext(AzureLoggerProperty.HttpStatusMessage, storageException.RequestInformation?.HttpStatusMessage)
				.ForContext(LoggerProperty.HttpStatusCode, storageException.RequestInformation?.HttpStatusCode)
				.ForContext(AzureLoggerProperty.InnerMessage, storageException.Message)
				.Error(ex, $"Transfer failed because of invalid SAS token. {details}");
		}
		
		/// <summary>
		/// Requires both the service code and the 409 status. An auth-related 409 has already
		/// returned through the unauthorized check before this runs.
		/// </summary>
		private static bool HasConflictErrorCode(RequestResult requestResult)
		{
			return requestResult.ErrorCode == "OperationNotAllowedInCurrentState"
				&& requestResult.HttpStatusCode == (int)HttpStatusCode.Conflict;
		}

		private static bool HasBlobNotFoundErrorCode(RequestResult requestResult)
		{
			return requestResult.ErrorCode == "BlobNotFound"
				&& requestResult.HttpStatusCode == (int)HttpStatusCode.NotFound;
		}
		
		/// <summary>
		/// Compares the first 21 characters ordinally and ignores case, so an error code that only
		/// begins with ShareSizeLimitReached also counts as exceeding the quota.
		/// </summary>
		private static bool HasQuotaExceededErrorCode(RequestResult requestResult)
		{
			const string shareSizeLimitReached = "ShareSizeLimitReached";
			return string.Compare(requestResult.ErrorCode, 0, shareSizeLimitReached, 0,
				shareSizeLimitReached.Length, StringComparison.OrdinalIgnoreCase) == 0;
		}

		/// <summary>
		/// Looks for an IOException anywhere in the chain whose message contains the phrase in any
		/// letter case, comparing upper-invariant forms. Non-IO exceptions give null, which
		/// GetValueOrDefault turns into false.
		/// </summary>
		private static bool WasClosedByLostConnection(StorageException ex)
		{
			const string connectionWasClosed = "The connection was closed";
			return ex.HasSpecificException(exception =>
				((exception as System.IO.IOException)?.Message.ToUpperInvariant()
					.Contains(connectionWasClosed.ToUpperInvariant())).GetValueOrDefault());
		}

		/// <summary>
		/// Same test as above with a different phrase. It runs only after the lost-connection check
		/// has failed.
		/// </summary>
		private static bool WasResponseEndedPrematurely(StorageException ex)
		{
			const string responseEndedPrematurely = "The response ended prematurely";
			return ex.HasSpecificException(exception =>
				((exception as System.IO.IOException)?.Message.ToUpperInvariant().Contains
					(responseEndedPrematurely.ToUpperInvariant())).GetValueOrDefault());
		}
		
		/// <summary>
		/// Adds the HResult of an HttpRequestException found in the chain when there is one.
		/// Otherwise the entry carries only the message.
		/// </summary>
		private void LogResponseEndedPrematurely(StorageException storageException, string serverRefusedMessage)
		{
			HttpRequestException httpException = null;
			storageException.TryGetException(out httpException);

			var logger = _logger;

			if (httpException != null)
			{
				logger = logger.ForContext(LoggerProperty.HResult, httpException.HResult);
			}

			logger.Error(storageException, serverRefusedMessage);
		}

		/// <summary>
		/// The error code name is stored in the result's Data under
		/// AzureConstants.UnsupportedErrorCodeKeyName, so the original code survives the generic
		/// type.
		/// </summary>
		private static TapiException CreateUnsupportedException(TransferException ex)
		{
			return new UnknownTransferException(Resources.UnknownTransferException, ex) { Data = { { AzureConstants.UnsupportedErrorCodeKeyName, ex.ErrorCode.ToString() } } };
		}
		
		private static TapiException AdaptTransferSkippedException(Exception skippedException)
		{
			return MarkExceptionToBeRedacted(new FileSkippedException("The file was skipped.", skippedException));
		}

		/// <summary>
		/// Every string-keyed entry of ex.Data is attached as sensitive data before the error is
		/// written.
		/// </summary>
		private void LogException(TransferException ex, string message, TransferErrorCode errorCode)
		{
			var logger = _logger.ForContext(LoggerProperty.ErrorCode, errorCode);
			LogTransferExceptionSensitiveData(logger, ex).Error(ex, message);
		}

		/// <summary>
		/// additionalLog runs only after the main error entry has been written, so the debug
		/// details always follow it.
		/// </summary>
		private void LogException(TransferException ex, string message, TransferErrorCode errorCode, Action additionalLog)
		{
			var logger = _logger.ForContext(LoggerProperty.ErrorCode, errorCode);
			LogTransferExceptionSensitiveData(logger, ex).Error(ex, message);
			additionalLog();
		}

		/// <summary>
		/// Keys that are not strings are skipped, and null values become empty strings. Each key
		/// found produces a new enriched logger, which is returned for the caller to write with.
		/// </summary>
		private static ILogger LogTransferExceptionSensitiveData(ILogger logger, TransferException ex)
		{
			foreach (var key in ex.Data.Keys)
			{
				if (key is string skey)
				{
					logger = logger.WithSensitiveData(skey, ex.Data[skey]?.ToString() ?? string.Empty);
				}
			}

			return logger;
		}

		private void LogContentMismatch(TransferException ex, string message)
		{
			_logger.ForContext(LoggerProperty.ErrorCode, ex.ErrorCode)
				.WithSensitiveData(LoggerProperty.Source, SafeGetDictionaryValue(ex.Data, "source"))
				.WithSensitiveData(LoggerProperty.Destination, SafeGetDictionaryValue(ex.Data, "destination"))
				.ForContext(AzureLoggerProperty.CalculatedHash, SafeGetDictionaryValue(ex.Data, "calculatedMd5"))
				.ForContext(AzureLoggerProperty.StoredHash, SafeGetDictionaryValue(ex.Data, "storedMd5"))
				.Debug(ex, message);
		}

		private void LogFileDirectoryNameConflict(TransferException ex, string message)
		{
			_logger.ForContext(LoggerProperty.ErrorCode, ex.ErrorCode)
				.WithSensitiveData(LoggerProperty.Destination, SafeGetDictionaryValue(ex.Data, "destinationPath"))
				.WithSensitiveData(AzureLoggerProperty.ConflictPath, SafeGetDictionaryValue(ex.Data, "conflictPath"))
				.Debug(ex, message);
		}

		/// <summary>
		/// Returns an empty string both for a missing key and for a key whose value is null, so the
		/// loggers above never receive null.
		/// </summary>
		private static string SafeGetDictionaryValue(IDictionary dictionary, string key)
		{
			return dictionary.Contains(key) ? dictionary[key]?.ToString() ?? string.Empty : string.Empty;
		}

		/// <summary>
		/// Marks the exception by adding a PersonalInformation key with a null value to its Data.
		/// </summary>
		private static TapiException MarkExceptionToBeRedacted(TapiException exception)
		{
			exception.Data.Add("PersonalInformation", null);
			return exception;
		}

		/// <summary>
		/// Anything that is not a string array, including null, gives an empty array. A list longer
		/// than the limit also gives an empty array: 20 IDs are logged in full, 21 or more are not
		/// logged at all.
		/// </summary>
		private static string[] GetBlockListArray(object arrayObject)
		{
			var blockList = arrayObject as string[] ?? Array.Empty<string>();
			return blockList.Length <= _MAX_NUMBER_OF_BLOCK_LIST_IDS_TO_LOG ? blockList : Array.Empty<string>();
		}
	}
}
