/*
 * Fetches a transfer job's telemetry settings from the transfer service connector and turns them
 * into a Configuration. Any failure except FailedToAcquireCredentialsException is logged with the
 * job id as the correlation id and rethrown as a TransferJobInternalErrorException that keeps the
 * original as its inner exception. Credential failures bypass the filter and propagate unchanged.
 */
using System;
using System.Threading.Tasks;
using CallaRo.Core.Backend.Responses;
using CallaRo.Core.Interfaces.Backend.Connectors;
using CallaRo.Core.Properties;
using CallaRo.Interfaces.Exceptions;
using Serilog;

namespace CallaRo.Core.Logging.Authentication
{
	internal class ConfigurationConnectorExecutor : IConfigurationConnectorExecutor
	{
		private readonly ITransferServiceConnector _configurationConnector;
		private readonly ILogger _logger;

		public ConfigurationConnectorExecutor(ITransferServiceConnector configurationConnector, ILogger logger)
		{
			this._configurationConnector = configurationConnector;
			this._logger = logger;
		}

		public async Task<Configuration> ExecuteAsync(Guid transferJobId)
		{
			try
			{
				GetConfigurationResult configurationResult = await this._configurationConnector.GetConfigurationAsync(transferJobId);
				// If any required field in the response is null or empty, the Configuration
				// constructor throws here, and the catch below wraps and logs that failure too.
				return new Configuration(configurationResult.OpenTelemetryUri, configurationResult.OpenTelemetryAuthorizationToken, configurationResult.AuthorizationSchema, configurationResult.InstanceIdentifier);
			}
			catch (Exception genericException) when (genericException is not FailedToAcquireCredentialsException)
			{
				Exception exception = new TransferJobInternalErrorException(Resources.FailedToGetConfigurationException, genericException);
				this._logger.ForContext(LoggerProperty.CorrelationId, transferJobId)
					.Error(exception, Resources.FailedToGetConfigurationFromTransferService);

				throw exception;
			}
		}
	}
}
