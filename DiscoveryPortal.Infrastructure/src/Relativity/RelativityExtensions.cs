using VELMELIA.RelativityOneApi.Import;
using DiscoveryPortal.Domain.Relativity;
using DiscoveryPortal.Domain.RelativityOne;
using VELMELIA.RelativityApi.Authorizaion;
using VELMELIA.RelativityOneApi.Authorization.Credentials;

namespace DiscoveryPortal.Infrastructure.Relativity;

public static class RelativityExtensions
{
    public static RelAuthInfo ToRelAuthInfo(this RelativityLoginCredentials credentials)
    {
        var baseUrl = credentials.Url.Trim('/');

        return new RelAuthInfo
        {
            KeplerUri = $"{baseUrl}/relativity.rest/api",
            ServicesUri = $"{baseUrl}/relativity.services",
            WebApiUri = $"{baseUrl}/relativitywebapi",
            RestApiUri = $"{baseUrl}/relativity.rest/api",
            Username = credentials.Login,
            Password = credentials.Password
        };
    }

    /// <summary>
    /// Only the instance URL and OAuth values are copied across; any other configuration data is
    /// left out.
    /// </summary>
    public static RelOneAuthInfo ToRelOneAuthInfo(this RelativityOneConfiguration configuration)
    {
        // Need to convert our RelativityLoginCredentials to the OAuthCredentials type from the API. 
        // !! We DO NOT want to use the RelativityOneConfiguration object directly !!
        // RelationalOneConfiguration contains client id/secret keys, plus the basic auth for impersonation
        // The APIs actually conflate the username/password, which might be a mistake as even for Relationla on we
        // expcct to use oauth with the impersonation service. If that changes in the future we might want to
        // use RelativityOneConfiguration as our credentials, but for now its not really needed.
        // in addition, OAuthCredentials don't recognize the Address and Workspace properties, so we don't pass those.
        var relAuthInfo = new RelOneAuthInfo
        {
            InstanceUrl = configuration.Credentials.Url
        };
        
        var username = configuration.Credentials.Login;
        var password = configuration.Credentials.Password;
        // The client id and secret go together with the login and password, so an empty login
        // still produces an OAuthCredentials with empty user values.
        relAuthInfo.OAuthCredentials = new OAuthCredentials(configuration.ClientId, configuration.ClientSecret, username, password);
        return relAuthInfo;
    }
}
