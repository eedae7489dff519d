/*
 * Rewrites a transfer item update's destination from a storage path to a fileshare path with
 * backslash separators. It returns a new state and copies every other field unchanged.
 */
using System.IO;
using CallaRo.Azure.Interfaces;
using CallaRo.Interfaces.Paths;
using CallaRo.Interfaces.ProgressReporting;

namespace CallaRo.Azure.Transfer.Tapi
{
	internal class AdaptDestinationToFilesharePath : IJobUpdateAdapter
	{
		private const char _STORAGE_PATH_SEGMENT_SEPARATOR = '/';
		private const char _FILESHARE_PATH_SEGMENT_SEPARATOR = '\\';
		private const string _ADLS_FILE_SERVICE_SEGMENT = "blob";
		private const string _ADLS_DIRECTORY_SERVICE_SEGMENT = "dfs";
		private readonly string _storagePath;
		private readonly string _alternativeStoragePath;
		private readonly PathBase _filesharePath;

		public AdaptDestinationToFilesharePath(string storagePath, PathBase filesharePath)
		{
			_storagePath = storagePath;
			// Every "blob" in the storage path becomes "dfs", so destinations reported under
			// either form of the path match. If the path has no "blob", this equals the storage
			// path and the second replacement does nothing.
			_alternativeStoragePath = storagePath.Replace(_ADLS_FILE_SERVICE_SEGMENT, _ADLS_DIRECTORY_SERVICE_SEGMENT);
			_filesharePath = filesharePath;
		}

		public TransferItemState Adapt(TransferItemState transferItemState)
		{
			string adaptedDestination = transferItemState.Destination
				.Replace(_storagePath, _filesharePath.Path)
				.Replace(_alternativeStoragePath, _filesharePath.Path)
				.Replace(_STORAGE_PATH_SEGMENT_SEPARATOR, _FILESHARE_PATH_SEGMENT_SEPARATOR);
			return new TransferItemState(transferItemState.CorrelationId, transferItemState.Timestamp,
				transferItemState.Source,
				adaptedDestination,
				transferItemState.Elapsed,
				transferItemState.Exception);
		}
	}
}
