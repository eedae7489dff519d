/*
 * Wraps an identification engine and a category mapper behind IFileIdentificationProvider. Each
 * IdentifyFileType overload first runs the engine, then reads FileType, MimeType and related
 * values back from the engine's properties, fills a FileTypeIdentificationResult and passes it to
 * the mapper. The lookup methods hand descriptions and extensions on to the engine, and
 * category-to-id sets on to the mapper.
 */
using System.Collections.Generic;

using IXVARO.FileIdentification.Verifiers;
using IXVARO.FileIdentification.FiEngine;

namespace IXVARO.FileIdentification.FiEngine
{
	internal class FiEngineProvider : IFileIdentificationProvider
	{
		private readonly IFileTypeMapper _fileCategoryMapper;
		/// <summary>
		/// Its properties are read after each IdentifyFileType call, so the engine call must come
		/// before the result is built from them.
		/// </summary>
		private readonly FiEngine _fileEngine;

		public FiEngineProvider()
		{
			this._fileEngine = new FiEngine();
			this._fileCategoryMapper = new FiEngineCategoryMapper();
		}

		public Dictionary<int, string> GetAllDescriptions()
		{
			return this._fileEngine.GetAllDescriptions();
		}

		public Dictionary<int, string[]> GetAllExtensions()
		{
			return this._fileEngine.GetAllExtensions();
		}

		public Dictionary<FileCategory, HashSet<int>> GetFileCatFileIds()
		{
			return this._fileCategoryMapper.GetFileCatFileIds();
		}

		public FileTypeIdentificationResult IdentifyFileType(string filePath)
		{
			this._fileEngine.IdentifyFileType(filePath);
			// The active extension is the first entry of the extensions array stored under the
			// identified type id; the indexer throws if that id has no entry.
			FileTypeIdentificationResult result = new FileTypeIdentificationResult()
			{
				FileType = this._fileEngine.FileType,
				FileTypeActiveExtension = this.GetAllExtensions()[this._fileEngine.FileType][0],
				FileTypeDescription = FileTypeDescriptions.GetFileTypeDescription(this._fileEngine.FileType),
				MimeType = this._fileEngine.MimeType,
				IsWipedData = this._fileEngine.IsWipedData
			};

			this._fileCategoryMapper.MapItem(result, filePath);

			return result;
		}

		public FileTypeIdentificationResult IdentifyFileType(string fileName, ref byte[] buffer)
		{
			this._fileEngine.IdentifyFileType(fileName, ref buffer);
			FileTypeIdentificationResult result = new FileTypeIdentificationResult()
			{
				FileType = this._fileEngine.FileType,
				FileTypeActiveExtension = this.GetAllExtensions()[this._fileEngine.FileType][0],
				FileTypeDescription = FileTypeDescriptions.GetFileTypeDescription(this._fileEngine.FileType),
				MimeType = this._fileEngine.MimeType,
				IsWipedData = this._fileEngine.IsWipedData,
				Accuracy = this._fileEngine.Accuracy
			};

			// The buffer that went to the engine by ref is passed to the mapper together with the
			// name.
			this._fileCategoryMapper.MapItem(result, fileName, buffer);

			return result;
		}

		public FileTypeIdentificationResult IdentifyFileType(int fileTypeValue)
		{
			this._fileEngine.IdentifyFileType(fileTypeValue);
			FileTypeIdentificationResult result = new FileTypeIdentificationResult()
			{
				FileType = this._fileEngine.FileType,
				FileTypeActiveExtension = this.GetAllExtensions()[this._fileEngine.FileType][0],
				FileTypeDescription = FileTypeDescriptions.GetFileTypeDescription(this._fileEngine.FileType),
				MimeType = this._fileEngine.MimeType,
				IsWipedData = this._fileEngine.IsWipedData,
				Accuracy = this._fileEngine.Accuracy
			};

			// No path or buffer exists in this overload, so the mapper gets only the result built
			// from the type id.
			this._fileCategoryMapper.MapItem(result);

			return result;
		}
	}
}
