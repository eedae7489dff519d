/*
 * Wraps another authentication provider and checks SAS credentials before passing them on. It
 * awaits the inner provider and returns non-SAS credentials unchanged. A SAS token must begin with
 * "?"; otherwise the error is logged and an InvalidTokenException is thrown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Polly;
using Relativity.TransferApi.Azure.Interfaces.Authentication;
using Relativity.TransferApi.Azure.Properties;
using Relativity.TransferApi.Interfaces.Exceptions.Authentication;
using Serilog;

namespace Relativity.TransferApi.Azure.Authentication
{
	internal class AuthenticationProviderWithValidation : IAuthenticationProvider
	{
		private readonly IAuthenticationProvider _authenticationProvider;
		private readonly ILogger _logger;

		public AuthenticationProviderWithValidation(IAuthenticationProvider authenticationProvider, ILogger logger)
		{
			_authenticationProvider = authenticationProvider;
			_logger = logger;
		}

		public async Task<TapiStorageCredentials> GetStorageCredentialsAsync(CancellationToken cancellationToken)
		{
			TapiStorageCredentials credentials =
				await _authenticationProvider.GetStorageCredentialsAsync(cancellationToken).ConfigureAwait(false);

			// Only the SAS branch is checked; credentials without IsSAS reach the caller exactly
			// as the inner provider returned them.
			return credentials.IsSAS ? HandleSasToken(credentials) : credentials;
		}

		private TapiStorageCredentials HandleSasToken(TapiStorageCredentials credentials)
		{
			// A token such as "?a=1" passes and "a=1" throws; the ignore-case comparison changes
			// nothing for a single "?" character.
			if (!credentials.SASToken.StartsWith("?", StringComparison.OrdinalIgnoreCase))
			{
				ThrowInvalidTokenException();
			}

			return credentials;
		}

		private void ThrowInvalidTokenException()
		{
			// The same exception instance is logged and then thrown, so the log entry and the
			// caller's exception match.
			InvalidTokenException exception = new InvalidTokenException(Resources.SasTokenMissingQuestionMarkError);
			_logger.Error(exception, "Token provided by the client has invalid format (does not start with question mark).");
			throw exception;
		}
	}
}
