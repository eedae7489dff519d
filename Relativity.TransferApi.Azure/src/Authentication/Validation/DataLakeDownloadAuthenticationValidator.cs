/*
 * Checks a download's credentials before the transfer starts. Credentials that are not a SAS token
 * pass with no checks. A SAS token tied to a stored access policy is tested by probing the service
 * for list and then read access. A standalone token is tested by reading its own permission field.
 * A missing permission raises InvalidTokenException, and any other failure is logged and wrapped
 * in AuthenticationException.
 */
using System;
using System.Threading.Tasks;
using Relativity.TransferApi.Azure.Logging;
using Relativity.TransferApi.Core.Extensions;
using Relativity.TransferApi.Core.Interfaces.Authentication.Validation;
using Relativity.TransferApi.Interfaces.Exceptions.Authentication;
using Serilog;
using Resources = Relativity.TransferApi.Azure.Properties.Resources;

namespace Relativity.TransferApi.Azure.Authentication.Validation
{
	internal class DataLakeDownloadAuthenticationValidator : IAuthenticationValidator<TapiStorageCredentials>
	{
		private readonly IValidationRule<string> _isNamedPolicy;
		private readonly IValidationRule<TapiStorageCredentials> _isSasToken;
		private readonly ILogger _logger;
		private readonly IValidationRule<string> _policyListPermission;
		private readonly IValidationRule<string> _policyReadPermission;
		private readonly IValidationRule<string> _tokenListPermission;
		private readonly IValidationRule<string> _tokenReadPermission;

		public DataLakeDownloadAuthenticationValidator(IValidationRule<TapiStorageCredentials> isSasToken,
			IValidationRule<string> isNamedPolicy, IValidationRule<string> policyListPermission,
			IValidationRule<string> policyReadPermission,
			IValidationRule<string> tokenListPermission,
			IValidationRule<string> tokenReadPermission,
			ILogger logger)
		{
			_isSasToken = isSasToken;
			_isNamedPolicy = isNamedPolicy;
			_policyListPermission = policyListPermission;
			_policyReadPermission = policyReadPermission;
			_tokenListPermission = tokenListPermission;
			_tokenReadPermission = tokenReadPermission;
			_logger = logger;
		}

		public async Task ValidateAsync(TapiStorageCredentials credentials)
		{
			try
			{
				await ValidateCredentialsAsync(credentials).ConfigureAwait(false);
			}
			catch (InvalidTokenException)
			{
				// Rethrown unchanged so a permission failure keeps its own type instead of being
				// wrapped by the handler below.
				throw;
			}
			catch (Exception ex)
			{
				_logger.Error(ex, Resources.TokenValidationError);
				// Every other error surfaces as AuthenticationException with the original as its
				// inner exception. This includes probe failures that escape the rules' retry
				// policy.
				throw new AuthenticationException(Resources.TokenValidationError, ex);
			}
		}

		private async Task ValidateCredentialsAsync(TapiStorageCredentials credentials)
		{
			bool isSasToken = await IsSasTokenAsync(credentials).ConfigureAwait(false);
			if (!isSasToken)
			{
				// Shared key, bearer token and anonymous credentials are not checked here.
				return;
			}

			// When the token references a stored policy, permissions are confirmed by requests
			// against the service rather than read from the token string.
			bool isTokenAssociatedWithPolicy = await IsTokenAssociatedWithPolicyAsync(credentials.SASToken).ConfigureAwait(false);
			if (isTokenAssociatedWithPolicy)
			{
				await ValidatePolicyPermissionsAsync(credentials.SASToken).ConfigureAwait(false);
			}
			else
			{
				await ValidateTokenPermissionsAsync(credentials.SASToken).ConfigureAwait(false);
			}
		}

		private Task<bool> IsSasTokenAsync(TapiStorageCredentials credentials)
		{
			return _isSasToken.ValidateAsync(credentials);
		}

		private Task<bool> IsTokenAssociatedWithPolicyAsync(string sasToken)
		{
			return _isNamedPolicy.ValidateAsync(sasToken);
		}

		private async Task ValidatePolicyPermissionsAsync(string sasToken)
		{
			// List is checked before read; the first missing permission throws, so read is never
			// probed when list is denied.
			bool hasListPermission = await _policyListPermission.ValidateAsync(sasToken).ConfigureAwait(false);
			if (!hasListPermission)
			{
				// The token is attached through WithSensitiveData instead of being written into
				// the message text.
				_logger.WithSensitiveData(AzureLoggerProperty.Token, sasToken)
					.Warning("User has provided a token associated with named policy that lacks list permission. " +
					         "Transfer cannot continue.");
				ThrowInsufficientPermissionsException();
			}

			bool hasReadPermission = await _policyReadPermission.ValidateAsync(sasToken).ConfigureAwait(false);
			if (!hasReadPermission)
			{
				_logger.WithSensitiveData(AzureLoggerProperty.Token, sasToken)
					.Warning("User has provided a token associated with named policy that lacks read permission. " +
					         "Transfer cannot continue.");
				ThrowInsufficientPermissionsException();
			}
		}

		private async Task ValidateTokenPermissionsAsync(string sasToken)
		{
			// These rules only parse the token's sp parameter, so this branch sends no request to
			// the storage service.
			bool hasListPermission = await _tokenListPermission.ValidateAsync(sasToken).ConfigureAwait(false);
			if (!hasListPermission)
			{
				_logger.WithSensitiveData(AzureLoggerProperty.Token, sasToken)
					.Warning("User has provided a token that lacks list permission. Transfer cannot continue.");
				ThrowInsufficientPermissionsException();
			}

			bool hasReadPermission = await _tokenReadPermission.ValidateAsync(sasToken).ConfigureAwait(false);
			if (!hasReadPermission)
			{
				_logger.WithSensitiveData(AzureLoggerProperty.Token, sasToken)
					.Warning("User has provided a token that lacks read permission. Transfer cannot continue.");
				ThrowInsufficientPermissionsException();
			}
		}

		/// <summary>
		/// Always throws; each failing branch calls it as its last step.
		/// </summary>
		private static void ThrowInsufficientPermissionsException()
		{
			throw new InvalidTokenException(Resources.TokenInsufficientPermissions);
		}
	}
}
