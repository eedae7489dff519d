/*
 * Assembles a transfer service connector for one workspace. Three policy providers, for
 * authentication, transient HTTP errors and timeouts, share the SDK logger and feed a REST service
 * factory for ITransferService that uses the core request timeout. That factory backs the
 * connector factory, which binds the authentication provider and the workspace id.
 */
using CallaRo.Core;
using CallaRo.Core.Backend.Connectors;
using CallaRo.Core.Backend.Services;
using CallaRo.Core.Interfaces.Backend.Connectors;
using CallaRo.Core.Utility.Policies;
using CallaRo.Interfaces.Authentication;
using Serilog;

namespace CallaRo.Azure.Utility
{
    internal static class TransferServiceConnectorBuilder
    {
        public static ITransferServiceConnector CreateTransferServiceConnector(
            ILogger sdkLogger,
            IRelativityAuthenticationProvider relativityAuthenticationProvider,
            int workspaceId)
        {
            var authenticationRetryPolicyProvider = new AuthenticationRetryPolicyProvider(sdkLogger);
            var transferHttpClientPolicyProvider = new TransientHttpErrorPolicyProvider(sdkLogger);
            var transferTimeoutRetryPolicyProvider = new TimeoutRetryPolicyProvider(sdkLogger);

            // A new set of policy providers and factories is built on every call, so connectors
            // from separate calls share none of them.
            var restServiceFactory = new RestServiceFactory<ITransferService>(
                authenticationRetryPolicyProvider,
                transferHttpClientPolicyProvider,
                transferTimeoutRetryPolicyProvider,
                Core.Constants.REQUEST_TIMEOUT,
                sdkLogger);
            var transferServiceConnectorFactory = new TransferServiceConnectorFactory(restServiceFactory);

            return transferServiceConnectorFactory.Create(relativityAuthenticationProvider, workspaceId);
        }
    }
}
