/*
 * Hands out one shared client for document import and one for image import, each built on first
 * request and reused afterwards. Credentials come from a delegate that is called inside each lazy
 * factory. They are therefore read at first use rather than at construction, and each client reads
 * them separately. Lazy<T> with its default mode builds each client at most once, even when first
 * requests race.
 */
using DiscoveryPortal.Domain.Relativity;
using VELMELIA.RelativityApi.Import;
using VELMELIA.RelativityApi.Authorizaion;
using System;

namespace DiscoveryPortal.Jobs.Relativity
{
    internal sealed class RelativityApiFactory
    {
        public delegate RelativityLoginCredentials GetRelativityCredentials();

        private readonly GetRelativityCredentials getRelativityCredentials;
        private readonly Lazy<ImportApi> importApi;
        private readonly Lazy<ImportImageApi> importImageApi;

        public RelativityApiFactory(GetRelativityCredentials getRelativityCredentials)
        {
            this.getRelativityCredentials = getRelativityCredentials;

            importApi = new Lazy<ImportApi>(() => new ImportApi(GetRelAuthInfo()));
            importImageApi = new Lazy<ImportImageApi>(() => new ImportImageApi(GetRelAuthInfo()));
        }

        public ImportApi GetImportApi()
        {
            return importApi.Value;
        }

        public ImportImageApi GetImportImageApi()
        {
            return importImageApi.Value;
        }

        private RelAuthInfo GetRelAuthInfo()
        {
            var credentials = getRelativityCredentials();
            var url = credentials.Url.Trim('/');
            return new RelAuthInfo
            {
                KeplerUri = $"{url}/relativity.rest/api",
                ServicesUri = $"{url}/relativity.services",
                WebApiUri = $"{url}/relativitywebapi",
                RestApiUri = $"{url}/relativity.rest/relativity",

                Username = credentials.Login,
                Password = credentials.Password
            };
        }
    }
}
