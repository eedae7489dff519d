namespace VELMELIA.RelativityOneApi.Authorization.Credentials
{
    /// <summary>
    /// The OAuth client of the instance together with the user the calls run as.
    /// </summary>
    public class OAuthCredentials
    {
        public OAuthCredentials(string clientId, string clientSecret, string username, string password)
        {
            ClientId = clientId;
            ClientSecret = clientSecret;
            Username = username;
            Password = password;
        }

        public string ClientId { get; }
        public string ClientSecret { get; }
        public string Username { get; }
        public string Password { get; }
    }
}
