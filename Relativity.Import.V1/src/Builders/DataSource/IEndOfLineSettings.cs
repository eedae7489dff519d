namespace Relativity.Import.V1.Builders.DataSource
{
	/// <summary>
	/// Each method records one DataSourceEndOfLine value and continues at the start line step.
	/// </summary>
	public interface IEndOfLineSettings
	{
		/// <summary>
		/// Configures end of line Windows
		/// </summary>
		/// <returns>Interface for configuring start line</returns>
		IStartLineSettings WithEndOfLineForWindows();
		
		/// <summary>
		/// Configures end of line Linux
		/// </summary>
		/// <returns>Interface for configuring start line</returns>
		IStartLineSettings WithEndOfLineForLinux();
		
		/// <summary>
		/// Configures end of line Mac
		/// </summary>
		/// <returns>Interface for configuring start line</returns>
		IStartLineSettings WithEndOfLineForMac();
	}
}
