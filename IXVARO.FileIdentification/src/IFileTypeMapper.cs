/*
 * Sets a result's category, optionally using path and buffer, and lists the type ids in each
 * category.
 */
using System.Collections.Generic;

namespace IXVARO.FileIdentification
{
	internal interface IFileTypeMapper
	{
		void MapItem(FileTypeIdentificationResult item, string filePath, byte[] buffer = null);
		void MapItem(FileTypeIdentificationResult item);
		Dictionary<FileCategory, HashSet<int>> GetFileCatFileIds();
	}
}
