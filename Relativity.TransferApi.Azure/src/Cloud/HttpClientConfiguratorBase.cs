/*
 * Base class for request-option configurators that apply transfer settings to the Azure storage
 * client. Construction has process-wide side effects. On Windows it turns off the V1 MD5
 * implementation, and on .NET Framework it writes the configured timeouts into static defaults of
 * the Data Movement library through reflection. Configure then caps HTTP connections and logs the
 * general options; the cap goes through ServicePointManager on .NET Framework and onto the
 * HttpClientHandler found behind the given delegating handler. Credentials come from the
 * authentication service, and derived classes supply Options.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.DataMovement;
using Microsoft.Azure.Storage.RetryPolicies;
using Relativity.TransferApi.Azure.Authentication;
using Relativity.TransferApi.Azure.Cloud.Extensions;
using Relativity.TransferApi.Azure.Interfaces.Authentication;
using Relativity.TransferApi.Azure.Interfaces.Cloud;
using Relativity.TransferApi.Core.Utility;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Azure.Logging;
using Serilog;

namespace Relativity.TransferApi.Azure.Cloud
{
	internal abstract class HttpClientConfiguratorBase<TOptions> : IHttpClientConfigurator<TOptions> where TOptions : IRequestOptions
	{
		private readonly ILogger _logger;
		protected readonly IRetryPolicy AdaptedRetryPolicy;
		protected readonly TransferOptions Configuration;
		private readonly IAuthenticationService _authenticationService;

		protected HttpClientConfiguratorBase(
			TransferOptions configuration,
			IAuthenticationService authenticationService,
			IRetryPolicy retryPolicy,
			ILogger logger)
		{
			_authenticationService = authenticationService;
			_logger = logger;

			Configuration = configuration;
			AdaptedRetryPolicy = retryPolicy;

			// Both calls change static state shared by every storage client in the process, so the
			// configurator constructed last determines the values in effect.
			ConfigureMd5Usage();
			ConfigurePrivateTimeouts(configuration);
		}

		/// <summary>
		/// MD5 usage. FIPS algorithm. https://docs.microsoft.com/en-us/dotnet/api/microsoft.azure.storage.cloudstorageaccount.usev1md5?view=azure-dotnet
		/// https://azure.microsoft.com/en-us/blog/storage-runtime-support-for-fips-140-2-validated-cryptographic-providers/
		/// </summary>
		private static bool UseFismaMd5
		{
			// Setting true clears CloudStorageAccount.UseV1MD5, so the storage library stops using
			// its V1 MD5 implementation; setting false turns it back on. There is no getter.
			set => CloudStorageAccount.UseV1MD5 = !value;
		}

		/// <inheritdoc />
		public abstract TOptions Options { get; }

		/// <inheritdoc />
		public void Configure(DelegatingHandler delegatingHandler)
		{
			ConfigureHttpConnectionsLimit(delegatingHandler);
			ConfigureLogger();
		}

		/// <inheritdoc />
		public async Task<TapiStorageCredentials> GetCredentialsAsync(CancellationToken cancellationToken = default)
		{
			return await _authenticationService.GetCredentialsAsync(cancellationToken)
				.ConfigureAwait(false);
		}

		private void ConfigureLogger()
		{
			_logger
				.ForContext(AzureLoggerProperty.MaximumExecutionTime, Configuration.MaximumExecutionTime)
				.ForContext(AzureLoggerProperty.RetryPolicy, AdaptedRetryPolicy.ToString())
				.ForContext(AzureLoggerProperty.ServerTimeout, Configuration.ServerTimeout)
				.ForContext(AzureLoggerProperty.CreationServerTimeout, Configuration.CreationServerTimeout)
				.Information("HTTP client options (general).");
		}

		private void ConfigureHttpConnectionsLimit(DelegatingHandler delegatingHandler)
		{
			ConfigureServicePointManager();

			// https://docs.microsoft.com/en-us/dotnet/api/microsoft.azure.storage.core.util.cloudutility.getdefaultrequesthttpclient?view=azure-dotnet
			HttpClientHandler httpClientHandler = delegatingHandler.GetHttpClientHandler();
			// When no HttpClientHandler is found behind the delegating handler, only the
			// ServicePointManager limit (on .NET Framework) has been applied and nothing is
			// logged.
			if (httpClientHandler == null)
			{
				return;
			}

			httpClientHandler.MaxConnectionsPerServer = (int)Configuration.MaxHttpConnections;

			_logger
				.ForContext(AzureLoggerProperty.MaxHttpConnections, httpClientHandler.MaxConnectionsPerServer)
				.ForContext(AzureLoggerProperty.ServicePointMaxHttpConnections, ServicePointManager.DefaultConnectionLimit)
				.Information(
					"HTTP options. MaxConnectionsPerServer = {MaxConnectionsPerServer}, DefaultConnectionLimit = {DefaultConnectionLimit}.",
					httpClientHandler.MaxConnectionsPerServer,
					ServicePointManager.DefaultConnectionLimit);
		}

		private static void ConfigurePrivateTimeouts(TransferOptions configuration)
		{
			// The private timeout fields are written only on .NET Framework; on other runtimes the
			// library's own defaults stay in place.
			if (CrossPlatform.Instance.IsRunningOnNetFramework() is false)
			{
				return;
			}

			Assembly assembly = typeof(TransferManager).Assembly;
			// The type is internal to the Data Movement assembly, so it is looked up by name in
			// the assembly that defines TransferManager.
			Type realRequestOptions = assembly.GetType("Microsoft.Azure.Storage.DataMovement.Transfer_RequestOptions");

			// Each field lookup is null-conditional, so a field not found under this name and
			// binding is skipped instead of failing. The first two are non-public statics and the
			// third is public.
			realRequestOptions.GetField("DefaultMaximumExecutionTime", BindingFlags.NonPublic | BindingFlags.Static)
				?.SetValue(null, configuration.MaximumExecutionTime);
			realRequestOptions.GetField("DefaultServerTimeout", BindingFlags.NonPublic | BindingFlags.Static)
				?.SetValue(null, configuration.ServerTimeout);
			realRequestOptions.GetField("DefaultCreationServerTimeout", BindingFlags.Public | BindingFlags.Static)
				?.SetValue(null, configuration.CreationServerTimeout);
		}

		private static void ConfigureMd5Usage()
		{
			// Only Windows sets UseFismaMd5; on other platforms UseV1MD5 keeps its current value.
			if (CrossPlatform.Instance.IsWindows)
			{
				UseFismaMd5 = true;
			}
		}

		private void ConfigureServicePointManager()
		{
			if (CrossPlatform.Instance.IsRunningOnNetFramework() is true)
			{
				// DefaultConnectionLimit is process-wide and governs connections made through
				// ServicePointManager on .NET Framework.
				ServicePointManager.DefaultConnectionLimit = (int)Configuration.MaxHttpConnections;
			}
		}
	}
}
