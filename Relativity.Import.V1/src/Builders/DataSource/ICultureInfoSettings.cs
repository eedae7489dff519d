using Relativity.Import.V1.Models.Sources;

namespace Relativity.Import.V1.Builders.DataSource
{
	/// <summary>
	/// Final step of the data source chain; both members return the finished DataSourceSettings.
	/// </summary>
	public interface ICultureInfoSettings
	{
		/// <summary>
		/// Uses invariant culture of the machine's locale this application is running under. i.e. en-GB
		/// </summary>
		DataSourceSettings WithDefaultCultureInfo();
		
		/// <summary>
		/// Configures import to start with specific culture
		/// </summary>
		/// <param name="culture">Culture i.e. Invariant/fr-FR</param>
		DataSourceSettings WithCultureInfo(string culture);
	}
}
