using System;
using System.IO;
using Relativity.TransferApi.Core.Interfaces.Toggles;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Toggles;
using Serilog;

namespace Relativity.TransferApi.Azure.Toggles
{
	/// <summary>
	/// Provides user defined settings from config file.
	/// </summary>
	internal class TogglesSourceFactory
	{
		private readonly Lazy<string> _configurationFilePath;
		private readonly IAssemblyInfoProvider _assemblyInfoProvider;
		private readonly IConfigurationProvider _configurationProvider;
		private readonly ILogger _logger;

		public TogglesSourceFactory(IConfigurationProvider configurationProvider, IAssemblyInfoProvider assemblyInfoProvider, ILogger logger)
		{
			_configurationProvider = configurationProvider;
			_assemblyInfoProvider = assemblyInfoProvider;
			_logger = logger;
			// The path is resolved on first use rather than here, so building the factory never
			// touches the configuration provider.
			_configurationFilePath = new Lazy<string>(GetConfiguration);
		}

		public ITogglesSource CreateSource()
		{
			string configurationFilePath = _configurationFilePath.Value;
			try
			{
				// A missing config file is not an error; the defaults apply. Any failure while
				// loading the file is logged and also falls back to the defaults; the source reads
				// the file only on first use, so it is read here, inside the try.
				ITogglesSource source = File.Exists(configurationFilePath) ? new AppConfigTogglesSource(configurationFilePath, _logger) : new DefaultTogglesSource();
				_ = source.FeatureToggles;
				return source;
			}
			catch (Exception exception)
			{
				_logger.Warning(exception, $"Unable to initialize feature toggles from config file {configurationFilePath}");
				return new DefaultTogglesSource();
			}
		}

		private string GetConfiguration()
		{
			string destinationPath = _configurationProvider.TransfersDataPath;
			// For example, an assembly name "X" under data path "D" gives "D/X.dll.config".
			return Path.Combine(destinationPath, _assemblyInfoProvider.ProviderAssemblyName + ".dll.config");
		}
	}
}
