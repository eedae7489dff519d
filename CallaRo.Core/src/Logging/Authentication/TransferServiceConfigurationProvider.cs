/*
 * Wires up a transfer service connector once, in the constructor, and hands every configuration
 * request to a ConfigurationConnectorExecutor. The REST service factory layers authentication
 * retry, transient HTTP error and timeout retry policies around each call, with a fixed request
 * timeout. Every policy provider and the executor log through the file logger, so problems during
 * this fetch are recorded before any telemetry logger exists.
 */
using System;
using System.Threading.Tasks;
using CallaRo.Core.Backend.Connectors;
using CallaRo.Core.Backend.Services;
using CallaRo.Core.Interfaces.Backend.Connectors;
using CallaRo.Core.Interfaces.Logging;
using CallaRo.Core.Interfaces.Logging.Authentication;
using CallaRo.Core.Utility.Policies;
using CallaRo.Interfaces.Authentication;
using Serilog;

namespace CallaRo.Core.Logging.Authentication
{
	internal class TransferServiceConfigurationProvider : ITransferServiceConfigurationProvider
	{
		private readonly IConfigurationConnectorExecutor _configurationConnectorExecutor;

		public TransferServiceConfigurationProvider(
			IRelativityAuthenticationProvider authenticationProvider,
			IFileLoggerProvider fileLoggerProvider)
		{
			// The same file logger instance is shared by all three policy providers and the
			// executor.
			Serilog.ILogger logger = fileLoggerProvider.FileLogger;
			AuthenticationRetryPolicyProvider authRetryPolicyProvider = new AuthenticationRetryPolicyProvider(logger);
			TransientHttpErrorPolicyProvider transientHttpPolicyProvider = new TransientHttpErrorPolicyProvider(logger);
			TimeoutRetryPolicyProvider timeoutRetryPolicyProvider = new TimeoutRetryPolicyProvider(logger);

			TransferServiceConnectorFactory connectorFactory = new TransferServiceConnectorFactory(
				new RestServiceFactory<ITransferService>(
					authRetryPolicyProvider,
					transientHttpPolicyProvider,
					timeoutRetryPolicyProvider,
					Constants.REQUEST_TIMEOUT,
					logger));

			ITransferServiceConnector configurationConnector = connectorFactory.Create(authenticationProvider, -1);
			this._configurationConnectorExecutor = new ConfigurationConnectorExecutor(configurationConnector, logger);
		}

		public Task<Configuration> GetConfigurationAsync(Guid transferJobId)
		{
			// The executor's task is returned without awaiting it, so a wrapped failure surfaces
			// only when the caller awaits the result.
			return this._configurationConnectorExecutor.ExecuteAsync(transferJobId);
		}
	}
}
