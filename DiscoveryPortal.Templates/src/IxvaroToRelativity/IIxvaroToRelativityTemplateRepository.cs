using DiscoveryPortal.Common;

namespace DiscoveryPortal.Templates.IxvaroToRelativity
{
	/// <summary>
	/// Same file contract as IIxvaroToRelativityTemplateRepository but for the One variant's own
	/// settings file type.
	/// </summary>
	public interface IIxvaroToRelativityOneTemplateRepository : ITemplateRepository
	{
		/// <summary>
		/// Parses settings held in a string rather than reading from a path.
		/// </summary>
		IxvaroToRelativityOneConfigurationSettingsTemplateFile ReadFromText(string content);
		void WriteToFile(FilePath filename, IxvaroToRelativityOneConfigurationSettingsTemplateFile template);
	}

	public interface IIxvaroToRelativityTemplateRepository : ITemplateRepository
	{
		IxvaroToRelativityConfigurationSettingsTemplateFile ReadFromText(string content);
		void WriteToFile(FilePath filename, IxvaroToRelativityConfigurationSettingsTemplateFile template);
	}
}
