/*
 * Rewrites a transfer item's source from the storage path to the parent of the given fileshare
 * directory, using backslash separators. The destination and other fields are copied.
 */
using System.Linq;
using CallaRo.Azure.Interfaces;
using CallaRo.Interfaces.Paths;
using CallaRo.Interfaces.ProgressReporting;

namespace CallaRo.Azure.Transfer.Tapi
{
	internal class AdaptSourceToFilesharePath : IJobUpdateAdapter
	{
		private const char _STORAGE_PATH_SEGMENT_SEPARATOR = '/';
		private const char _FILESHARE_PATH_SEGMENT_SEPARATOR = '\\';

		private readonly string _storagePath;
		private readonly PathBase _filesharePath;

		public AdaptSourceToFilesharePath(string storagePath, PathBase filesharePath)
		{
			_storagePath = storagePath;
			_filesharePath = filesharePath;
		}

		public TransferItemState Adapt(TransferItemState transferItemState)
		{
			// Drops the last backslash segment, so "\\s\d\sub" becomes "\\s\d". A fileshare path
			// with no backslash yields an empty prefix, and the storage path is then simply
			// removed.
			string[] filesharePathSegments = _filesharePath.Path.Split(_FILESHARE_PATH_SEGMENT_SEPARATOR);
			string filesharePathWithoutDirectoryName = string.Join(_FILESHARE_PATH_SEGMENT_SEPARATOR.ToString(),
				filesharePathSegments
					.Take(filesharePathSegments.Length - 1)
			);
			// The prefix is replaced before separators are converted, while the storage path still
			// matches with its forward slashes.
			string adaptedSourcePath = transferItemState.Source
				.Replace(_storagePath, filesharePathWithoutDirectoryName)
				.Replace(_STORAGE_PATH_SEGMENT_SEPARATOR, _FILESHARE_PATH_SEGMENT_SEPARATOR);
			return new TransferItemState(transferItemState.CorrelationId, transferItemState.Timestamp,
				adaptedSourcePath,
				transferItemState.Destination,
				transferItemState.Elapsed,
				transferItemState.Exception);
		}
	}
}
