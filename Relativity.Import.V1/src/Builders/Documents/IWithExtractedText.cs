/*
 * Configures or skips extracted text, and both paths then continue to choosing the file type.
 */
using System;

namespace Relativity.Import.V1.Builders.Documents
{
	public interface IWithExtractedText
	{
		IWithFileType WithExtractedText(Func<IWithExtractedTextEncodingForImages, IWithFileType> nestedBuilderAction);
		
		IWithFileType WithoutExtractedText();
	}
}
