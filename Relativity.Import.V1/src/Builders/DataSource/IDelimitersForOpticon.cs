namespace Relativity.Import.V1.Builders.DataSource
{
	/// <summary>
	/// Opticon step that offers only the default delimiters, then continues at end of line,
	/// skipping the headers step.
	/// </summary>
	public interface IDelimitersForOpticon
	{
		/// <summary>
		/// Configures import with default kCura v7 delimiters for Opticon file
		/// </summary>
		/// <returns>Interface for configuring end of line</returns>
		IEndOfLineSettings WithDefaultDelimitersForOpticonFile();
	}
}
