/*
 * Turns an IOException into the transfer API's exception types, choosing a message and a retry
 * behavior. Adapt logs every exception with its HResult and then checks IsCrcDataErrorCode first;
 * a match becomes a CrcMismatchException whatever its native code. All other exceptions go to the
 * switch, which maps the Win32 code that HrResultHelper derives from the HResult to an
 * IOTapiException with a resource message and, for some codes, a FailureCategory. A file in use by
 * another process gets its own exception type, and unmatched codes become
 * UnknownTransferException.
 */
using System.IO;
using Serilog;
using Relativity.TransferApi.Core.Extensions;
using Relativity.TransferApi.Core.Logging;
using Relativity.TransferApi.Core.Properties;
using Relativity.TransferApi.Core.Utility;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Exceptions;
using Relativity.TransferApi.Interfaces.Exceptions.Adapters;

namespace Relativity.TransferApi.Core.Exceptions.Adapters
{
	internal class IoExceptionAdapter : IExceptionAdapter<IOException>
	{
		private readonly ILogger _logger;

		/// <summary>
		/// Native Win32 error codes compared with the value HrResultHelper derives from the
		/// HResult; each constant is used by exactly one case below.
		/// </summary>
		private const int _INSUFFICIENT_SYSTEM_RESOURCES_ERROR_CODE = 0x5AA;
		private const int _INSUFFICIENT_QUOTA_ERROR_CODE = 0x5AD;
		private const int _UNEXPECTED_NETWORK_ERROR_ERROR_CODE = 0x3b;
		private const int _DISK_FULL_ERROR_CODE = 0x70;
		private const int _INVALID_NAME_ERROR_CODE = 0x7b;
		private const int _DEVICE_NOT_READY_ERROR_CODE = 0x15;
		private const int _CLOUD_FILE_PROVIDER_NOT_RUNNING_ERROR_CODE = 0x16A;
		private const int _IO_DEVICE_ERROR_CODE = 0x45D;
		private const int _NETWORK_PATH_NOT_FOUND_ERROR_CODE = 0x35;
		private const int _FILE_NOT_FOUND_ERROR_CODE = 0x2;
		private const int _CANNOT_ACCESS_FILE_ERROR_CODE = 0x780;
		private const int _BLOCKED_BY_ANTIVIRUS_ERROR_CODE = 0xE1;
		private const int _DEVICE_NOT_EXISTS_ERROR_CODE = 0x1B1;
		private const int _INVALID_PARAMETER_ERROR_CODE = 0x57;
		private const int _LOGON_FAILURE_ERROR_CODE = 0x52E;
		private const int _INVALID_FUNCTION_ERROR_CODE = 0x1;
		private const int _INTERNAL_ERROR_ERROR_CODE = 0x54F;
		private const int _FILE_INVALID_ERROR_CODE = 0x3ee;
		private const int _FILE_CORRUPT_ERROR_CODE = 0x570;
		private const int _NET_NAME_DELETED_ERROR_CODE = 0x40;
		private const int _FILE_ALREADY_EXISTS_ERROR_CODE = 0xB7;
		private const int _FILE_USED_BY_ANOTHER_PROCESS = 0x20;
		private const int _ANOTHER_PROCESS_LOCKED_PORTION_OF_THE_FILE = 0x21;

		public IoExceptionAdapter(ILogger logger)
		{
			_logger = logger;
		}

		public TapiException Adapt(IOException ex, string destinationPath = null,
			int authenticationTokenHashCode = default)
		{
			// Logging happens before any mapping, so the original exception and its HResult are
			// recorded even when the result is a generic UnknownTransferException.
			_logger
				.ForContext(LoggerProperty.HResult, ex.HResult)
				.Error(ex, $"IOException occurred occurred with HResult={ex.HResult}");

			// Checked before the native-code switch, so a CRC data error never reaches the switch
			// cases.
			if (ex.IsCrcDataErrorCode())
			{
				return new CrcMismatchException(ex.Message, ex);
			}

			return AdaptHrResultToTapiException(ex);
		}

		private static TapiException AdaptHrResultToTapiException(IOException ex)
		{
			// Cases that pass no FailureCategory use the IOTapiException constructor's default
			// category.
			switch (HrResultHelper.Win32NativeErrorCodeFromHResult(ex.HResult))
			{
				case _INSUFFICIENT_SYSTEM_RESOURCES_ERROR_CODE:
					// Insufficient system resources is tagged LongDelay, while quota, disk full,
					// missing device, internal error and existing file are tagged NoRetry.
					return new IOTapiException(Resources.InsufficientSystemResourcesNativeError, ex,
						FailureCategory.LongDelay);
				case _INSUFFICIENT_QUOTA_ERROR_CODE:
					return new IOTapiException(Resources.InsufficientQuotaNativeError, ex, FailureCategory.NoRetry);
				case _UNEXPECTED_NETWORK_ERROR_ERROR_CODE:
					// Unexpected network errors use StatusChecking rather than a delay category.
					return new IOTapiException(Resources.UnexpectedNetworkErrorNativeError, ex,
						FailureCategory.StatusChecking);
				case _DISK_FULL_ERROR_CODE:
					return new IOTapiException(Resources.NotEnoughSpaceNativeError, ex,
						FailureCategory.NoRetry);
				case _INVALID_NAME_ERROR_CODE:
					return new IOTapiException(Resources.InvalidPathNativeError, ex, FailureCategory.ShortDelay);
				case _DEVICE_NOT_READY_ERROR_CODE:
					return new IOTapiException(Resources.DeviceNotReadyNativeError, ex);
				case _CLOUD_FILE_PROVIDER_NOT_RUNNING_ERROR_CODE:
					return new IOTapiException(Resources.CloudProviderNotRunningNativeError, ex);
				case _IO_DEVICE_ERROR_CODE:
					return new IOTapiException(Resources.IoDeviceNativeError, ex);
				case _NETWORK_PATH_NOT_FOUND_ERROR_CODE:
					return new IOTapiException(Resources.NetworkPathNotFoundNativeError, ex);
				case _FILE_NOT_FOUND_ERROR_CODE:
					return new IOTapiException(Resources.FileNotFoundNativeError, ex);
				case _CANNOT_ACCESS_FILE_ERROR_CODE:
					return new IOTapiException(Resources.CannotAccessFileError, ex);
				case _BLOCKED_BY_ANTIVIRUS_ERROR_CODE:
					return new IOTapiException(Resources.BlockedByAntivirusNativeError, ex);
				case _DEVICE_NOT_EXISTS_ERROR_CODE:
					return new IOTapiException(Resources.DeviceNotExistsNativeError, ex, FailureCategory.NoRetry);
				case _INVALID_PARAMETER_ERROR_CODE:
					return new IOTapiException(Resources.InvalidParameterNativeError, ex);
				case _LOGON_FAILURE_ERROR_CODE:
					return new IOTapiException(Resources.LogonFailureNativeError, ex);
				case _INVALID_FUNCTION_ERROR_CODE:
					return new IOTapiException(Resources.InvalidFunctionNativeError, ex,
						FailureCategory.LongDelay);
				case _INTERNAL_ERROR_ERROR_CODE:
					return new IOTapiException(Resources.InternalErrorNativeError, ex, FailureCategory.NoRetry);
				case _FILE_INVALID_ERROR_CODE:
					return new IOTapiException(Resources.FileInvalidNativeError, ex);
				case _FILE_CORRUPT_ERROR_CODE:
					return new IOTapiException(Resources.FileCorruptNativeError, ex);
				case _NET_NAME_DELETED_ERROR_CODE:
					// A deleted network name is tagged LongDelay, like insufficient system
					// resources and invalid function.
					return new IOTapiException(Resources.NetNameDeletedNativeError, ex, FailureCategory.LongDelay);
				case _FILE_ALREADY_EXISTS_ERROR_CODE:
					return new IOTapiException(Resources.FileAlreadyExistsNativeError, ex, FailureCategory.NoRetry);
				case _ANOTHER_PROCESS_LOCKED_PORTION_OF_THE_FILE:
					// A lock on part of the file maps to BusyRetry, whereas a file wholly used by
					// another process gets the dedicated FileUsedByAnotherProcessException below.
					return new IOTapiException(Resources.ProcessCantAccessPortionOfFileException, ex,
						FailureCategory.BusyRetry);
				case _FILE_USED_BY_ANOTHER_PROCESS:
					return new FileUsedByAnotherProcessException(Resources.UsedByAnotherProcess, ex);
				default:
					// Both the original message and the raw HResult go into the text, so an
					// unmapped code can still be identified from the message alone.
					return new UnknownTransferException(
						$"Unknown IO exception has occurred: {ex.Message}. HResult: {ex.HResult}", ex);
			}
		}
	}
}
