/*
 * Extends the authenticated base with one service factory, built at construction from the Kepler
 * address and username/password credentials, so derived APIs create their service proxies from it.
 */
using VELMELIA.Logging;
using VELMELIA.RelativityApi.Authorizaion;
using Relativity.Services.Objects;
using Relativity.Services.Objects.DataContracts;
using Relativity.Services.ServiceProxy;
using System;

namespace VELMELIA.RelativityApi.Common
{
    public abstract class ServiceApiBase : ApiBase
    {
        private readonly ServiceFactorySettings _serviceFactorySettings;
        public ServiceApiBase(RelAuthInfo authInfo) : base(authInfo)
        {
            // new Uri throws when KeplerUri is null or not a valid absolute address, so
            // construction fails right away.
            _serviceFactorySettings = new ServiceFactorySettings(new Uri(KeplerUri), new UsernamePasswordCredentials(Username, Password));
            ServiceFactory = new ServiceFactory(_serviceFactorySettings);
        }

        public string KeplerUri => AuthInfo.KeplerUri;
        
        public string RestApiUri => AuthInfo.RestApiUri;

        public ServiceFactory ServiceFactory { get; }

        public string ServicesUri => AuthInfo.ServicesUri;
    }
}
