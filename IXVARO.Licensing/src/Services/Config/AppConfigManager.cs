using System.Configuration;
using System.Linq;

namespace IXVARO.Licensing.Services.Config
{
	internal class AppConfigManager : IAppConfigManager
	{
		public void WriteConfigValue(string name, string value)
		{
			Write(name, value);
		}

		public string ReadConfigValue(string name)
		{
			// Reads the in-memory settings, which Write updates together with the file.
			return ConfigurationManager.AppSettings.Get(name);
		}

		private void SetAppSetting(Configuration configuration, string setting, string value)
		{
			if(!configuration.AppSettings.Settings.AllKeys.Contains(setting)) {
				configuration.AppSettings.Settings.Add(setting, value);
				return;
			}

			configuration.AppSettings.Settings[setting].Value = value;
		}

		private void Write(string name, string value)
		{
			// The configuration opened is the host executable's, the same one that reads use.
			var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

			SetAppSetting(configuration, name, value);

			// The file is saved first, then the cached section is refreshed, so later reads see the
			// new value.
			configuration.Save();
			ConfigurationManager.RefreshSection("appSettings");
		}
	}
}
