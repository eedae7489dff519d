/*
 * Holds the credential refresh interval and retry count for authentication.
 */
using System;

namespace Relativity.TransferApi.Azure.Authentication
{
	internal record AuthenticationServiceConfiguration(TimeSpan CredentialsRefreshInterval, int NumberOfRetriesToObtainCredentials);
}
