/*
 * Builds the authentication service from transfer options. It copies the credentials refresh
 * interval and the number of attempts to obtain credentials into its configuration. The provider
 * that supplies credentials and the validator that checks them are passed alongside.
 */
using Relativity.TransferApi.Azure.Interfaces.Authentication;
using Relativity.TransferApi.Core.Interfaces.Authentication.Validation;
using Relativity.TransferApi.Interfaces;
using Serilog;

namespace Relativity.TransferApi.Azure.Authentication
{
	internal static class TransferAuthenticationServiceFactory
	{
		public static IAuthenticationService Create(IAuthenticationProvider authenticationProvider,
			IAuthenticationValidator<TapiStorageCredentials> authenticationValidator,
			TransferOptions transferOptions, ILogger logger)
		{
			var authenticationServiceConfiguration = new AuthenticationServiceConfiguration(transferOptions.CredentialsRefreshInterval,
				transferOptions.NumberOfAttemptsToObtainCredentials);

			return new AuthenticationService(authenticationProvider, authenticationValidator, logger,
				authenticationServiceConfiguration);
		}
	}
}
