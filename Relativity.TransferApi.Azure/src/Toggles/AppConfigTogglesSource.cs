/*
 * Loads feature toggles from the featureToggles section of the config file at the given path,
 * building one FeatureToggle per entry by reflection. Nothing is read until FeatureToggles is
 * first enumerated; the Lazy then runs ReadFromAppConfig once, and later calls reuse that array.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Threading;
using Relativity.TransferApi.Core.Interfaces.Toggles;
using Relativity.TransferApi.Interfaces.Toggles;
using Serilog;

namespace Relativity.TransferApi.Azure.Toggles
{
	internal class AppConfigTogglesSource : ITogglesSource
	{
		private const string _FEATURE_TOGGLES_ASSEMBLY = "Relativity.TransferApi.Azure";
		private const string _TOGGLES_CONFIG_SECTION_NAME = "featureToggles";
		private readonly string _configFile;
		/// <summary>
		/// ExecutionAndPublication runs the read on one thread while the others wait for its
		/// result; a thrown exception is cached and rethrown on every later access.
		/// </summary>
		private readonly Lazy<FeatureToggle[]> _featuresConfig;
		private readonly ILogger _logger;

		public IEnumerable<FeatureToggle> FeatureToggles => _featuresConfig.Value;

		public AppConfigTogglesSource(string configFile, ILogger logger)
		{
			_configFile = configFile;
			_logger = logger;
			_featuresConfig =
				new Lazy<FeatureToggle[]>(ReadFromAppConfig, LazyThreadSafetyMode.ExecutionAndPublication);
		}

		private FeatureToggle[] ReadFromAppConfig()
		{
			_logger.Information($"Reading feature toggles configuration from file {_configFile}");
			var configuration = new List<FeatureToggle>();
			var settings = GetConfigSection(_TOGGLES_CONFIG_SECTION_NAME);

			// A missing section yields an empty array, not null.
			if (settings is null)
			{
				return configuration.ToArray();
			}

			foreach (KeyValueConfigurationElement keyVal in settings.Settings)
			{
				string toggleName = keyVal.Key;
				// Values other than true or false make bool.Parse throw, which ends the whole
				// read.
				bool toggleValue = bool.Parse(keyVal.Value);
				// The key must be a namespace-qualified type name in the
				// Relativity.TransferApi.Azure assembly; a name that is not found gives null, and
				// the entry is skipped.
				Type type = Type.GetType(Assembly.CreateQualifiedName(_FEATURE_TOGGLES_ASSEMBLY, toggleName));
				ConstructorInfo ctor = type?.GetConstructors().FirstOrDefault();

				if (ctor != null)
				{
					// The first constructor is invoked with one bool, so each toggle type needs a
					// single bool constructor.
					configuration.Add((FeatureToggle)ctor.Invoke(new object[] { toggleValue }));
				}
			}

			return configuration.ToArray();
		}

		private AppSettingsSection GetConfigSection(string sectionName)
		{
			var fileMap = new ExeConfigurationFileMap { ExeConfigFilename = _configFile };
			System.Configuration.Configuration config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
			return (AppSettingsSection)config.GetSection(sectionName);
		}
	}
}
