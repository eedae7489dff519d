/*
 * Base for rules that test a SAS token by making a real request against the source directory.
 * ValidateAsync builds a Data Lake client for the token, then runs the subclass's probe under the
 * retry policy. The probe's outcome is mapped to a boolean. Subclasses supply only the probe and a
 * permission name used in log messages.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Azure;
using Polly;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters.DataLake;
using Relativity.TransferApi.Azure.Interfaces.Cloud.DataLake;
using Relativity.TransferApi.Core.Extensions;
using Relativity.TransferApi.Core.Interfaces.Authentication.Validation;
using Relativity.TransferApi.Core.Logging;
using Serilog;

namespace Relativity.TransferApi.Azure.Authentication.Validation
{
	internal abstract class PolicyPermissionRule : IValidationRule<string>
	{
		private readonly IDataLakeFileSystemClientFactory _dataLakeFileSystemClientFactory;
		private readonly ILogger _logger;
		private readonly INodeToPathFormatAdapter _nodeToPathFormatAdapter;
		private readonly IDirectory _remoteSource;
		private readonly IAsyncPolicy _retryPolicy;

		protected PolicyPermissionRule(ILogger logger, IDataLakeFileSystemClientFactory dataLakeFileSystemClientFactory, INodeToPathFormatAdapter nodeToPathFormatAdapter,
			IDirectory remoteSource, IAsyncPolicy retryPolicy)
		{
			_logger = logger;
			_dataLakeFileSystemClientFactory = dataLakeFileSystemClientFactory;
			_nodeToPathFormatAdapter = nodeToPathFormatAdapter;
			_remoteSource = remoteSource;
			_retryPolicy = retryPolicy;
		}

		protected abstract string PermissionName { get; }
		protected abstract Task ValidatePermissionAsync(IDataLakeFileSystemClientWrapper client, string relativePath);

		public async Task<bool> ValidateAsync(string sasToken)
		{
			// A new client is created for each validation, bound to the source directory and the
			// token being tested.
			var client = CreateClient(sasToken);

			return await ValidationPermissionWithRetryAsync(client).ConfigureAwait(false);
		}

		private Task<bool> ValidationPermissionWithRetryAsync(IDataLakeFileSystemClientWrapper client)
		{
			return _retryPolicy.ExecuteAsync(() => ValidatePermissionAsync(client));
		}

		private async Task<bool> ValidatePermissionAsync(IDataLakeFileSystemClientWrapper client)
		{
			try
			{
				// The path is computed inside the try so that adapter failures are logged the same
				// way as probe failures.
				string relativePath = GetRelativePath(_remoteSource);

				await ValidatePermissionAsync(client, relativePath).ConfigureAwait(false);

				return true;
			}
			catch (RequestFailedException ex) when (ex.Status == (int)HttpStatusCode.NotFound)
			{
				// A 404 is counted as having the permission: the request reached the path lookup
				// instead of being refused for authorization.
				return true;
			}
			catch (RequestFailedException ex) when (ex.Status == (int)HttpStatusCode.Forbidden)
			{
				_logger.WithSensitiveData(LoggerProperty.Source, _remoteSource.AbsolutePath)
					.Warning(ex, $"Authentication token does not have {PermissionName} permission associated with it.");
				// Returning false instead of throwing lets the validator log which permission is
				// missing and raise InvalidTokenException.
				return false;
			}
			catch (Exception ex)
			{
				_logger.WithSensitiveData(LoggerProperty.Source, _remoteSource.AbsolutePath)
					.Error(ex, $"Error occurred during validation of {PermissionName} permission.");
				// Rethrown so the retry policy can try again; anything that still escapes is
				// wrapped by the validator.
				throw;
			}
		}

		private string GetRelativePath(INode node)
		{
			return _nodeToPathFormatAdapter.Adapt(node);
		}

		private IDataLakeFileSystemClientWrapper CreateClient(string sasToken)
		{
			return _dataLakeFileSystemClientFactory.Create(_remoteSource, sasToken);
		}
	}
}
