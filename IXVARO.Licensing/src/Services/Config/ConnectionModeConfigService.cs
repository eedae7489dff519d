/*
 * Writes the EMS web-service root URL for a chosen ConfigurationMode into application settings
 * under the SentinelRoot name, using the injected IAppConfigManager.
 */
using IXVARO.Licensing.Common.Strings;
using IXVARO.Licensing.Core;

namespace IXVARO.Licensing.Services.Config
{
	internal class ConnectionModeConfigService : IConnectionModeConfigService
	{
		private readonly IAppConfigManager AppConfigManager;

		public ConnectionModeConfigService(IAppConfigManager appConfigManager)
		{
			AppConfigManager = appConfigManager;
		}

		public void SetConfigurationMode(ConfigurationMode configurationMode)
		{
			string url = GetUrl(configurationMode);

			AppConfigManager.WriteConfigValue(EmsConfigNames.SentinelRoot, url);
		}

		private static string GetUrl(ConfigurationMode configurationMode)
		{
			// Only Dev selects the development URL; Prod and any other value, including an
			// undefined cast number, fall back to the production URL.
			return configurationMode switch
			{
				ConfigurationMode.Prod => EmsWebServiceUrls.ProdUrl,
				ConfigurationMode.Dev  => EmsWebServiceUrls.DevUrl,
				_                      => EmsWebServiceUrls.ProdUrl,
			};
		}
	}
}
