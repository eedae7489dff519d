using Relativity.Import.V1.Models.Sources;

namespace Relativity.Import.V1.Builders.DataSource
{
	/// <summary>
	/// First step returned by DataSourceSettingsBuilder.Create; the chosen method decides whether
	/// the load file or the Opticon delimiter path follows.
	/// </summary>
	public interface IDataSourceSettingsBuilder
	{
		/// <summary>
		/// Configures import for Opticon file
		/// </summary>
		/// <param name="path">Path to Opticon file on machine accessible by Agent where import of Opticon will happen</param>
		/// <param name="absoluteLocalFolderPath">Optional absolute local folder path. Required if importing natives or producing absoluteLocalFolderPath artifacts</param>
		/// <returns>Interface for configuring Opticon file import</returns>
		IDelimitersForOpticon ForOpticonFile(string path, string absoluteLocalFolderPath = null);
		
		/// <summary>
		/// Configures import for load file
		/// </summary>
		/// <param name="path">Path to load file on machine accessible by Agent where import of load will happen</param>
		/// <param name="absoluteLocalFolderPath">Optional absolute local folder path. Required if importing natives or producing absoluteLocalFolderPath artifacts</param>
		/// <returns>Interface for configuring file import</returns>
		IDelimitersSettings ForLoadFile(string path, string absoluteLocalFolderPath = null);
	}
}
