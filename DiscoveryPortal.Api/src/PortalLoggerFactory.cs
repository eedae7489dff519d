/*
 * Sets the application-wide default logger, taking its level from the IConfiguration in
 * Services.ServiceProvider, and logs a start banner with the version and level. InitializeLogging
 * depends on Services.ConfigureServices having run first.
 */
using System;
using System.Diagnostics;
using System.Reflection;

using DiscoveryPortal.Api.Infrastructure;
using DiscoveryPortal.Common;

using VELMELIA.Logging;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;




namespace DiscoveryPortal.Api
{
	[Serializable()]
	internal class PortalLoggerFactory
	{
		public static ILogTarget CreateLogTarget(LogLevel loggingLevel) => new NLogLogTarget() { LoggingLevel = loggingLevel };

		public void InitializeLogging()
		{
			// Falls back to "info" when the LogLevel key is absent.
			LogLevel loggingLevel = Services.ServiceProvider.GetService<IConfiguration>()
					.GetValue<string>("LogLevel", "info")
					.ConvertToLogLevel();

			Log.Logger.Default = CreateLogTarget(loggingLevel);
			Log.Info("Logging Started.");
			Log.Info($"Application Version: {GetVersion()}");
			Log.Info($"Logging level: {loggingLevel}");
		}

		private string GetVersion()
		{
			// Prefers the executable's product version and falls back to the assembly version when
			// none is set.
			var fileInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

			if (fileInfo.ProductVersion != null)
				return fileInfo.ProductVersion;

			return Assembly.GetExecutingAssembly().GetName().Version.ToString();
		}
	}
}
