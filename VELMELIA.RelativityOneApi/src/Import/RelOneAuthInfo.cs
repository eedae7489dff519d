using VELMELIA.RelativityOneApi.Authorization.Credentials;

namespace VELMELIA.RelativityOneApi.Import
{
    /// <summary>
    /// The instance address (e.g. https://example.relativity.one) and the OAuth credentials.
    /// </summary>
    public class RelOneAuthInfo
    {
        public string InstanceUrl { get; set; }
        public OAuthCredentials OAuthCredentials { get; set; }

        public string RestApiUri => InstanceUrl.TrimEnd('/') + "/Relativity.REST/api";
        public string TokenUri => InstanceUrl.TrimEnd('/') + "/Relativity/Identity/connect/token";
    }
}
