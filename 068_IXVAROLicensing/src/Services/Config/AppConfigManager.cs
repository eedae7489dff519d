using System.Configuration;
using System.Linq;
using System.Reflection;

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
			var assembly = Assembly.GetAssembly(typeof(AppConfigManager));
			// The configuration opened is the one belonging to this assembly's file, not the host
			// executable's.
			var configFile = assembly.Location;
			var configuration = ConfigurationManager.OpenExeConfiguration(configFile);

			SetAppSetting(configuration, name, value);

			// The file is saved first, then the in-memory copy is updated, so later reads see the
			// new value without a reload.
			configuration.Save();
			ConfigurationManager.AppSettings.Set(name, value);
		}
	}
}
