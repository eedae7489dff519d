using Relativity.OAuth2Client.Interfaces.Events;

namespace Relativity.OAuth2Client.Interfaces
{
	/// <summary>
	/// Token activity of a factory or a provider.
	/// </summary>
	public interface IOAuth2ClientEvents
	{
		event TokenProviderCreatedHandler TokenProviderCreated;

		event TokenRequestedHandler TokenRequested;

		event TokenResponseHandler TokenRetrieved;

		event TokenResponseHandler TokenRetrievalFailed;

		event ClientErrorHandler Error;
	}
}
