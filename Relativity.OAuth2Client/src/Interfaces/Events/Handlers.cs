namespace Relativity.OAuth2Client.Interfaces.Events
{
	/// <summary>
	/// TokenResponseHandler serves both TokenRetrieved and TokenRetrievalFailed.
	/// </summary>
	public delegate void TokenProviderCreatedHandler(object sender, ITokenProviderCreatedEventArgs args);

	public delegate void TokenRequestedHandler(object sender, ITokenRequestEventArgs args);

	public delegate void TokenResponseHandler(object sender, ITokenResponseEventArgs args);

	public delegate void ClientErrorHandler(object sender, IOAuth2ClientErrorArgs args);
}
