namespace CallaRo.Interfaces.Authentication
{
	/// <summary>
	/// Credentials returned by an <see cref="IRelativityAuthenticationProvider"/>.
	/// </summary>
	public sealed class RelativityCredentials
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RelativityCredentials"/> class.
		/// </summary>
		/// <param name="accessToken">The bearer access token.</param>
		public RelativityCredentials(string accessToken)
		{
			this.AccessToken = accessToken;
		}

		/// <summary>
		/// Gets the bearer access token.
		/// </summary>
		public string AccessToken { get; }
	}
}
