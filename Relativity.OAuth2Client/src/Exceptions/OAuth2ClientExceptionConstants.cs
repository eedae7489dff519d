/*
 * Holds message text used when client credentials are null or empty.
 */
namespace Relativity.OAuth2Client.Exceptions
{
	public static class OAuth2ClientExceptionConstants
	{
		public static class CredentialsExceptionMessages
		{
			public const string NULL_OR_EMPTY_CLIENT_CREDENTIALS = "Client credentials contained a null or empty string";
		}
	}
}
