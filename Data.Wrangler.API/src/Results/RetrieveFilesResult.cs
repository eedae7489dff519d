using System;
using System.Collections.Generic;
using Data.Wrangler.API.Enums;
using Data.Wrangler.API.Interfaces.DataObjects;

namespace Data.Wrangler.API.Results
{
	/// <summary>
	/// Files and folders found under the selected source paths, by id, by file type and by custodian.
	/// </summary>
	public class RetrieveFilesResult : BaseCancellableResult
	{
		public RetrieveFilesResult()
		{
			RootDirectoriesByCustodian = new Dictionary<string, IList<IDirectoryData>>();
			DirectoryDataByCustodian = new Dictionary<string, IList<IDirectoryData>>();
			ResetFileLists();
		}

		public bool CustodiansWereTruncated { get; set; }

		/// <summary>
		/// Every directory walked, by custodian.
		/// </summary>
		public IDictionary<string, IList<IDirectoryData>> DirectoryDataByCustodian { get; }

		public bool EnhancedFileIdentification { get; set; }

		public int FileCount { get; set; }

		public IDictionary<Filetype, IList<int>> FileIdsByFiletype { get; private set; }

		public int FolderCount { get; set; }

		public bool IdentificationCancelled { get; set; }

		public TimeSpan IdentificationElapsedTime { get; set; }

		public bool RetrievalCancelled { get; set; }

		public TimeSpan RetrievalElapsedTime { get; set; }

		public IDictionary<int, IFileData> RetrievedFilesById { get; private set; }

		/// <summary>
		/// The selected source directories, by custodian.
		/// </summary>
		public IDictionary<string, IList<IDirectoryData>> RootDirectoriesByCustodian { get; }

		/// <summary>
		/// Empties the file lists and the file count.
		/// </summary>
		public void ResetFileLists()
		{
			RetrievedFilesById = new Dictionary<int, IFileData>();
			FileIdsByFiletype = new Dictionary<Filetype, IList<int>>();
			FileCount = 0;
		}
	}
}
