namespace Relativity.OAuth2Client.IdentityModel.Client
{
	/// <summary>
	/// How the client id and secret reach the token endpoint.
	/// </summary>
	public enum AuthenticationStyle
	{
		/// <summary>Authorization: Basic header.</summary>
		BasicAuthentication,

		/// <summary>client_id and client_secret form fields.</summary>
		PostValues
	}
}
