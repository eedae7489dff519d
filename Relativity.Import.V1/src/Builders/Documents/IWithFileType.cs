using Relativity.Import.V1.Models.Settings;

namespace Relativity.Import.V1.Builders.Documents
{
	/// <summary>
	/// Every extracted text path ends here, choosing one FileType value.
	/// </summary>
	public interface IWithFileType
	{
		/// <summary>
		/// Sets file type to autodetect
		/// </summary>
		IFinalInnerBuilder WithFileTypeAutoDetection();
		
		/// <summary>
		/// Sets file type to images
		/// </summary>
		IFinalInnerBuilder WithFileTypeImages();
		
		/// <summary>
		/// Sets file type to PDF
		/// </summary>
		IFinalInnerBuilder WithFileTypePDF();
	}
}
