/*
 * Chooses how storage credentials are checked before a transfer. A download whose source is a
 * directory gets a Data Lake validator. That validator combines SAS checks with live permission
 * probes. Every other combination of source and direction gets a NullAuthenticationValidator.
 */
using Polly;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Azure.Authentication.Validation;
using Relativity.TransferApi.Azure.Cloud.Adapters.DataLake;
using Relativity.TransferApi.Azure.Cloud.DataLake;
using Relativity.TransferApi.Core.Authentication.Validation;
using Relativity.TransferApi.Core.Interfaces.Authentication.Validation;
using Relativity.TransferApi.Core.Transfers;
using Relativity.TransferApi.Interfaces;
using Serilog;

namespace Relativity.TransferApi.Azure.Authentication
{
	internal class AuthenticationValidatorFactory
	{
		public IAuthenticationValidator<TapiStorageCredentials> Create(INode source, TransferDirection transferDirection,
			TransferOptions transferOptions, ILogger logger)
		{
			if (IsDataLakeDownload(source, transferDirection))
			{
				// The cast relies on the IsDirectory check made just before in IsDataLakeDownload.
				return CreateDataLakeDownloadAuthenticationValidator((IDirectory)source, transferOptions, logger);
			}

			return CreateNullAuthenticationValidator();
		}

		private static bool IsDataLakeDownload(INode source, TransferDirection transferDirection)
		{
			return transferDirection == TransferDirection.Download && source.IsDirectory();
		}

		private static IAuthenticationValidator<TapiStorageCredentials> CreateDataLakeDownloadAuthenticationValidator(
			IDirectory source, TransferOptions transferOptions, ILogger logger)
		{
			var fileSystemClientFactory = new DataLakeFileSystemClientFactory();
			var nodeToPathFormatAdapter = new NodeToDataLakePathFormatAdapter();

			// Both probe rules share one retry policy built from the caller's RetryPolicy option,
			// so a 403 from the service is not retried while other failures are.
			IAsyncPolicy retryPolicy =
				new AuthenticationValidationRetryPolicyAdapter(logger).AdaptToAsyncPolicy(transferOptions.RetryPolicy);

			var policyListPermissionRule = new PolicyListPermissionRule(logger, fileSystemClientFactory, nodeToPathFormatAdapter, source, retryPolicy);
			var policyReadPermissionRule = new PolicyReadPermissionRule(logger, fileSystemClientFactory, nodeToPathFormatAdapter, source, retryPolicy);

			// The token rules only parse the SAS string's own permission field, so they need no
			// client, path or retry policy.
			var tokenListPermissionRule = new TokenListPermissionTokenRule();
			var tokenReadPermissionRule = new TokenReadPermissionTokenRule();

			// Argument order must match the validator's constructor: SAS check, named-policy
			// check, the two policy probes, then the two token permission checks.
			return new DataLakeDownloadAuthenticationValidator(new IsSasTokenRule(), new IsAssociatedWithPolicyRule(), policyListPermissionRule, policyReadPermissionRule,
				tokenListPermissionRule, tokenReadPermissionRule, logger);
		}

		private static IAuthenticationValidator<TapiStorageCredentials> CreateNullAuthenticationValidator()
		{
			return new NullAuthenticationValidator<TapiStorageCredentials>();
		}
	}
}
