/*
 * Chooses whether extracted text comes from separate files or from the data source itself.
 */
using System;

namespace Relativity.Import.V1.Builders.Documents
{
	public interface IWithContainsFilePaths
	{
		IFinalInnerBuilder WithExtractedTextInSeparateFiles(Func<IWithFileEncoding, IFinalInnerBuilder> nestedBuilderAction);
		IFinalInnerBuilder WithExtractedTextInDataSource();
	}
}
