namespace Relativity.Import.V1.Builders.DataSource
{
	/// <summary>
	/// Both methods continue at the encoding step.
	/// </summary>
	public interface IStartLineSettings
	{
		/// <summary>
		/// Configures import to start at specific line
		/// </summary>
		/// <param name="lineNumber">Line number at which import will start</param>
		/// <returns>Interface for configuring encoding</returns>
		IEncodingSettings WithStartLineDefined(int lineNumber);
		
		/// <summary>
		/// Configures import to start at the beggining of the file
		/// </summary>
		/// <returns>Interface for configuring encoding</returns>
		IEncodingSettings WithStartFromBeginning();
	}
}
