namespace Relativity.Import.V1.Builders.Documents
{
	/// <summary>
	/// Choosing a production allows only skipping extracted text, while the no-production path also
	/// allows importing it.
	/// </summary>
	public interface IWithProduction
	{
		/// <summary>
		/// Configures import of natives/images linked to production
		/// </summary>
		/// <param name="productionID">Production artifact ID</param>
		IWithoutExtractedText WithProduction(int productionID);
		
		/// <summary>
		/// Skips configuring import of natives/images linked to production
		/// </summary>
		IWithExtractedText WithoutProduction();
	}
}
