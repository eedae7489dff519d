/*
 * Reduces an object that carries Azure storage credentials to an int hash of its authentication
 * token. Convert picks a source by runtime type: an AuthenticationException supplies its stored
 * hash, and storage items hash the token taken from their service client's credentials. An HTTP
 * response hashes the Authorization parameter of its request, and TransferEventArgs are resolved
 * through their destination, then their source. Null input gives 0, and any exception during
 * conversion is logged as a warning and also gives 0, so 0 stands for both "no input" and "no
 * hash".
 */
using Microsoft.Azure.Storage.Blob;
using Microsoft.Azure.Storage.File;
using Microsoft.Azure.Storage.DataMovement;
using System;
using System.Net.Http;
using Relativity.TransferApi.Azure.Authentication;
using Relativity.TransferApi.Azure.Extensions.Cloud;
using Relativity.TransferApi.Azure.Logging;
using Relativity.TransferApi.Core.Logging;
using Relativity.TransferApi.Core.Properties;
using Relativity.TransferApi.Interfaces.Exceptions.Authentication;
using Relativity.TransferApi.Interfaces.Utility.Adapters;
using Serilog;

namespace Relativity.TransferApi.Azure.Cloud.Adapters
{
	internal class AuthenticationTokenHashConverter : IAuthenticationTokenHashConverter
	{
		private readonly ILogger _logger;

		public AuthenticationTokenHashConverter(ILogger logger)
		{
			_logger = logger;
		}

		public int Convert(object input)
		{
			try
			{
				switch (input)
				{
					case AuthenticationException authError:
						return authError.TokenHashCode;
					case CloudBlob cloudBlob:
						return cloudBlob.ServiceClient.Credentials.ExtractToken().GetHashCode();
					case CloudFile cloudFile:
						return cloudFile.ServiceClient.Credentials.ExtractToken().GetHashCode();
					case CloudFileDirectory cloudDirectory:
						return cloudDirectory.ServiceClient.Credentials.ExtractToken().GetHashCode();
					case CloudBlobDirectory cloudBlobDirectory:
						return cloudBlobDirectory.ServiceClient.Credentials.ExtractToken().GetHashCode();
					case TransferEventArgs transferEventArgs:
						return ConvertExceptionFromTransferStatistics(transferEventArgs);
					case TapiStorageCredentials tapiStorageCredentials:
						// ExtractToken may give null here; the null-conditional and ?? turn that
						// into 0 instead of throwing.
						return tapiStorageCredentials.StorageCredentials.ExtractToken()?.GetHashCode() ?? 0;
					case HttpResponseMessage httpResponseMessage:
						// A missing request message or Authorization header throws a
						// NullReferenceException, which the catch below turns into 0.
						return httpResponseMessage.RequestMessage.Headers.Authorization.Parameter.GetHashCode();
					case null:
						return 0;
					default:
						// The catch below also handles this exception, so an unsupported type
						// yields a logged warning and 0 rather than reaching the caller.
						throw new ArgumentException(Resources.InvalidParameterType, nameof(input));
				}
			}
			catch (Exception ex)
			{
				_logger.ForContext(LoggerProperty.ConvertedType, input?.GetType().FullName ?? "[NULL]")
					.Warning($"Failed to obtain authentication token hash code, reason: {ex.Message}");
				return 0;
			}
		}

		/// <summary>
		/// The destination is checked before the source, so when both are cloud items the
		/// destination's token wins, e.g. a blob-to-file copy hashes the file's token. Each
		/// matching item goes back through Convert, so its errors are caught there.
		/// </summary>
		private int ConvertExceptionFromTransferStatistics(TransferEventArgs args)
		{
			if (IsCloudItem(args.Destination))
			{
				return Convert(args.Destination);
			}

			if (IsCloudItem(args.Source))
			{
				return Convert(args.Source);
			}

			_logger.ForContext(AzureLoggerProperty.SourceType, args.Source?.GetType().FullName ?? "[NULL]")
				.ForContext(AzureLoggerProperty.DestinationType, args.Destination?.GetType().FullName ?? "[NULL]")
				.Warning("Failed to obtain token information from transfer statistics");

			return 0;
		}

		/// <summary>
		/// A CloudFileShare passes this check but has no case in Convert, so it reaches the default
		/// branch and ends as 0 with a warning.
		/// </summary>
		private static bool IsCloudItem(object input)
		{
			return input is CloudBlob ||
				   input is CloudFile ||
				   input is CloudFileDirectory ||
				   input is CloudFileShare ||
				   input is CloudBlobDirectory;
		}
	}
}
