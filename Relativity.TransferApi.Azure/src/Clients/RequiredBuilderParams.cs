using System.Collections;
using System.Collections.Generic;
using Relativity.TransferApi.Azure.Interfaces.Authentication;
using Relativity.TransferApi.Azure.Interfaces.Clients;
using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Interfaces.Logging;
using Relativity.TransferApi.Interfaces.Clients;
using Relativity.TransferApi.Interfaces.Telemetry;

namespace Relativity.TransferApi.Azure.Clients
{
	/// <summary>
	/// Specifies the 'required' parameters that must be provided to build DataLake and Blob clients.
	/// </summary>
	internal abstract class RequiredBuilderParams<T> :
		ILoggerRequiredParam<T>,
		IAuthenticationProviderRequiredParam<T>,
		ITelemetryRequiredParam<T>,
		IClientNameRequiredParam<T>
		where T : ITransferClientBuilder
	{
		/// <summary>
		/// Gets or sets authentication provider instance.
		/// </summary>
		internal IAuthenticationProvider AuthenticationProvider { get; private set; }

		/// <summary>
		/// Gets or sets ILogger instance.
		/// </summary>
		internal ILogger Logger { get; private set; }

		/// <summary>
		/// Gets or sets Serilog logger instance.
		/// </summary>
		internal Serilog.ILogger Serilog { get; private set; }


		/// <summary>
		/// Gets the collection of telemetry receivers.
		/// </summary>
		internal IList<ITelemetrySink> TelemetrySinks { get; } = new List<ITelemetrySink>();
		
		/// <summary>
		/// Gets or sets client name of transfer fluent builder instance.
		/// </summary>
		internal string ClientName { get; private set; }

		/// <summary>
		///  Gets the data lake client builder which implements <see cref="ITransferClientBuilder"/>.
		/// </summary>
		protected abstract T GetBuilder();

		/// <summary>
		/// Which authentication provider to use with DataLake client.
		/// </summary>
		/// <param name="authenticationProvider">Provider that returns the credentials to communicate with the storage.</param>
		/// <returns>The same <see cref="RequiredBuilderParams{T}"/> instance so that multiple calls can be chained.</returns>
		public ILoggerRequiredParam<T> WithAuthentication(IAuthenticationProvider authenticationProvider)
		{
			// Null is rejected here, so a builder only ever stores a provider that was actually
			// supplied.
			Assertions.RequireNonNull(authenticationProvider, nameof(authenticationProvider));

			AuthenticationProvider = authenticationProvider;

			return this;
		}

		/// <summary>
		/// Uses provided ILogger (Relativity.Logging).
		/// </summary>
		/// <param name="logger">Implementation of Relativity.Logging.</param>
		/// <returns>The same <see cref="RequiredBuilderParams{T}"/> instance so that multiple calls can be chained.</returns>
		[System.Obsolete("Due to depreciation of Relativity.Logging.Extension and migration logs to New Relic, TAPI favors Serilog.ILogger over this interface. Use WithLogger(Serilog.ILogger) instead. This method will be removed in an upcoming release.")]
		public ITelemetryRequiredParam<T> WithLogger(ILogger logger)
		{
			Assertions.RequireNonNull(logger, nameof(logger));

			// Sets only the legacy logger. Serilog stays unset unless the other overload is also
			// called.
			Logger = logger;
			return this;
		}

		/// <summary>
		/// Uses provided Serilog ILogger to collect logs.
		/// </summary>
		/// <param name="logger">Implementation of Serilog.ILogger.</param>
		/// <returns>The same <see cref="RequiredBuilderParams{T}"/> instance so that multiple calls can be chained.</returns>
		public ITelemetryRequiredParam<T> WithLogger(Serilog.ILogger logger)
		{
			Assertions.RequireNonNull(logger, nameof(logger));

			this.Serilog = logger;
			return this;
		}

		/// <summary>
		/// Configures the telemetry sources to send telemetry data to.
		/// </summary>
		/// <param name="telemetrySinks">A collection of <see cref="ITelemetrySink"/> to send telemetry to.</param>
		public IClientNameRequiredParam<T> WithTelemetry(params ITelemetrySink[] telemetrySinks)
		{
			Assertions.RequireNonNull(telemetrySinks, nameof(telemetrySinks));
			// The array itself and each element are checked for null. A null entry throws after
			// the earlier entries have already been added.
			foreach (ITelemetrySink telemetrySink in telemetrySinks)
			{
				Assertions.RequireNonNull(telemetrySink, nameof(telemetrySink));
				// Sinks are appended, so repeated calls add more sinks and nothing is
				// de-duplicated.
				TelemetrySinks.Add(telemetrySink);
			}

			return this;
		}

		/// <summary>
		/// Determines the metric name reported to telemetry along with other TAPI information.
		/// </summary>
		/// <param name="clientName">Client name for telemetry.</param>
		public T WithClientName(string clientName)
		{
			Assertions.RequireNonNull(clientName, nameof(clientName));
			// The empty check comes after the null check, so a null name reports a null error and
			// not an empty one.
			Assertions.RequireNotEmpty(clientName);

			ClientName = clientName;

			// Fluent chain: authentication, then logger, then telemetry, then client name. Each
			// return type exposes only the next step.
			return GetBuilder();
		}
	}
}
