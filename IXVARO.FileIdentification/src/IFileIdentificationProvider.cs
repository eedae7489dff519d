/*
 * Contract for identifying a file's type from a path, from a name with a content buffer, or from a
 * known type id, plus lookups of names, extensions and category id sets.
 */
using System.Collections.Generic;

namespace IXVARO.FileIdentification
{
	public interface IFileIdentificationProvider
	{
		Dictionary<int, string> GetAllDescriptions();
		Dictionary<int, string[]> GetAllExtensions();
		Dictionary<FileCategory, HashSet<int>> GetFileCatFileIds();
		FileTypeIdentificationResult IdentifyFileType(string filePath);
		FileTypeIdentificationResult IdentifyFileType(string fileName, ref byte[] buffer);
		FileTypeIdentificationResult IdentifyFileType(int fileTypeValue);
	}
}
