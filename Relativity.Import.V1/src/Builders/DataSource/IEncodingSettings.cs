namespace Relativity.Import.V1.Builders.DataSource
{
	public interface IEncodingSettings
	{
		/// <summary>
		/// Leaves the encoding unset, so the DataSourceSettings default applies.
		/// </summary>
		ICultureInfoSettings WithDefaultEncoding();
		
		/// <summary>
		/// Configures import with specific encoding
		/// </summary>
		/// <param name="encoding">Encoding, i.e. UTF-8/UTF-16/Windows-1252/Default</param>
		/// <returns>Interface for configuring culture info</returns>
		ICultureInfoSettings WithEncoding(string encoding);
	}
}
