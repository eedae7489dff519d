/*
 * Builds job builders that talk to the transfer service for one workspace. The constructor
 * assembles a single REST service factory with authentication, transient-error and timeout retry
 * policies, all logging to a null logger, and wraps it in a connector factory. Each
 * GetJobCreationStrategy call then makes a new connector for the given authentication provider and
 * wires it into a JobRegistration and a builder.
 */
using System;
using CallaRo.Azure.Interfaces;
using CallaRo.Core.Backend.Connectors;
using CallaRo.Core.Backend.Services;
using CallaRo.Core.Logging;
using CallaRo.Core.Utility.Policies;
using CallaRo.Interfaces.Authentication;
using CallaRo.Interfaces.Builder;
using ConnectorFactory = CallaRo.Core.Backend.Connectors.TransferServiceConnectorFactory;

namespace CallaRo.Azure.Jobs
{
    internal class JobBuilderFactory
    {
        /// <summary>
        /// Per-request timeout handed to the REST service factory.
        /// </summary>
        private static readonly TimeSpan _REQUEST_TIMEOUT = TimeSpan.FromMinutes(3);

        private readonly ConnectorFactory _connectorFactory;
        private readonly int _workspaceId;

        internal JobBuilderFactory(int workspaceId)
        {
            var nullLogger = NullLogger.Instance;
            _workspaceId = workspaceId;
            var authenticationPolicyProvider = new AuthenticationRetryPolicyProvider(nullLogger);
            var retryProvider = new TransientHttpErrorPolicyProvider(nullLogger, 3, null);
            var timeoutProvider = new TimeoutRetryPolicyProvider(nullLogger);
            var restServiceFactory = new RestServiceFactory<ITransferService>(authenticationPolicyProvider, retryProvider, timeoutProvider, _REQUEST_TIMEOUT, nullLogger);
            _connectorFactory = new ConnectorFactory(restServiceFactory);
        }

        /// <summary>
        /// With an existing job ID, the returned builder copies that job's path and tags.
        /// </summary>
        internal IExistingJobBasedBuilder GetJobCreationStrategy(IRelativityAuthenticationProvider authenticationProvider, Guid existingJob)
        {
            var connector = _connectorFactory.Create(authenticationProvider, _workspaceId);

            var jobRegistration = new JobRegistration(connector);
            return new ExistingJobBuilder(connector, jobRegistration, existingJob);
        }

        /// <summary>
        /// Without one, the builder registers jobs from explicit paths.
        /// </summary>
        internal IJobBuilder GetJobCreationStrategy(IRelativityAuthenticationProvider authenticationProvider)
        {
            var connector = _connectorFactory.Create(authenticationProvider, _workspaceId);

            var jobRegistration = new JobRegistration(connector);
            return new JobBuilder(jobRegistration);
        }
    }
}
