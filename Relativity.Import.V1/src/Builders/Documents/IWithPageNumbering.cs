namespace Relativity.Import.V1.Builders.Documents
{
	/// <summary>
	/// Both numbering choices continue at the production step.
	/// </summary>
	public interface IWithPageNumbering
	{
		/// <summary>
		/// Configures import of images with auto numbering images
		/// </summary>
		IWithProduction WithAutoNumberImages();
		
		/// <summary>
		/// Configures import of images with page IDs read from input
		/// </summary>
		IWithProduction WithPageIDsReadFromInput();
	}
}
