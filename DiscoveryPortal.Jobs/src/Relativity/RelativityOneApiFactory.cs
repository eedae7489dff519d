/*
 * Supplies RelativityOne import API objects from a credentials callback. The import API is built
 * once, on first request, from the credentials read at that moment. GetRelativityOneConfiguration
 * calls the callback again on each call.
 */
using System;
using DiscoveryPortal.Domain.RelativityOne;
using VELMELIA.RelativityOneApi.Authorization.Credentials;
using VELMELIA.RelativityOneApi.Import;

namespace DiscoveryPortal.Jobs.Relativity
{
    internal sealed class RelativityOneApiFactory
    {
        public delegate RelativityOneConfiguration GetRelativityCredentials();

        private readonly GetRelativityCredentials getRelativityCredentials;
        private readonly Lazy<ImportApiRelOne> importApi;
        private RelativityOneConfiguration configuration;

        public RelativityOneApiFactory(GetRelativityCredentials getRelativityCredentials)
        {
            this.getRelativityCredentials = getRelativityCredentials;
            // Lazy in its default mode lets only one thread build the API, and later credential
            // changes do not reach the cached instance.
            importApi = new Lazy<ImportApiRelOne>(() =>
            {
                var authInfo = GetRelOneAuthInfo();
                return new ImportApiRelOne(authInfo);
            });
        }

        public ImportApiRelOne GetImportApi()
        {
            return importApi.Value;
        }

        public RelativityOneConfiguration GetRelativityOneConfiguration()
        {
            return getRelativityCredentials();
        }

        /// <summary>
        /// Builds the auth info from Credentials.Url as the instance URL and from OAuth credentials
        /// made of the client id, client secret, login and password.
        /// </summary>
        private RelOneAuthInfo GetRelOneAuthInfo()
        {
            var relConfiguration = getRelativityCredentials();

            return new RelOneAuthInfo
            {
                InstanceUrl = relConfiguration.Credentials.Url,
                OAuthCredentials = new OAuthCredentials(
                    relConfiguration.ClientId, relConfiguration.ClientSecret,
                    relConfiguration.Credentials.Login, relConfiguration.Credentials.Password)
            };
        }
    }
}
