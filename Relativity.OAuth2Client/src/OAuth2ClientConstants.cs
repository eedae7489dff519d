/*
 * Shared names for the service, environment and scope parameters, a default timeout of 30 seconds
 * and a default redirect URI.
 */
namespace Relativity.OAuth2Client
{
	internal static class OAuth2ClientConstants
	{
		public const string SERVICE_PARAMATER_NAME = "service";
		public const string ENVIRONMENT_PARAMATER_NAME = "environment";
		public const string SCOPES_PARAMATER_NAME = "scopes";
		public const int DEFAULT_TIMEOUT_IN_SECONDS = 30;
		public const string DEFAULT_REDIRECT = "rdc://relativityimplicit/";
	}
}
