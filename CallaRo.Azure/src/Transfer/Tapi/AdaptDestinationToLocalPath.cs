/*
 * Maps a transfer item's destination from the storage path to a local directory, converting
 * forward slashes to the platform separator, and returns a new state with the other fields copied.
 */
using System.IO;
using CallaRo.Azure.Interfaces;
using CallaRo.Interfaces.Paths;
using CallaRo.Interfaces.ProgressReporting;

namespace CallaRo.Azure.Transfer.Tapi
{
	internal sealed class AdaptDestinationToLocalPath : IJobUpdateAdapter
	{
		private const char _STORAGE_PATH_SEGMENT_SEPARATOR = '/';

		private readonly PathBase _localPath;
		private readonly string _storagePath;

		public AdaptDestinationToLocalPath(string storagePath, PathBase localPath)
		{
			_storagePath = storagePath;
			_localPath = localPath;
		}

		public TransferItemState Adapt(TransferItemState transferItemState)
		{
			// The prefix is swapped first, while the storage path still matches with its forward
			// slashes. On Windows, "x/c/a/b" with storage "x/c" and local "D:\t" gives "D:\t\a\b".
			string adaptedDestination = transferItemState.Destination.Replace(_storagePath, _localPath.Path)
				.Replace(_STORAGE_PATH_SEGMENT_SEPARATOR, Path.DirectorySeparatorChar);
			return new TransferItemState(transferItemState.CorrelationId, transferItemState.Timestamp,
				transferItemState.Source,
				adaptedDestination,
				transferItemState.Elapsed,
				transferItemState.Exception);
		}
	}
}
