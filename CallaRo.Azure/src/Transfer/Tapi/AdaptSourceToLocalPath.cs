/*
 * Maps a transfer item's source from the storage path to a local path, converting forward slashes
 * to the platform separator, and returns a new state with the destination copied.
 */
using System.IO;
using CallaRo.Azure.Interfaces;
using CallaRo.Interfaces.Paths;
using CallaRo.Interfaces.ProgressReporting;

namespace CallaRo.Azure.Transfer.Tapi
{
	internal sealed class AdaptSourceToLocalPath : IJobUpdateAdapter
	{
		private const char _STORAGE_PATH_SEGMENT_SEPARATOR = '/';

		private readonly PathBase _localPath;
		private readonly string _storagePath;

		public AdaptSourceToLocalPath(string storagePath, PathBase localPath)
		{
			_storagePath = storagePath;
			_localPath = localPath;
		}

		public TransferItemState Adapt(TransferItemState transferItemState)
		{
			// A source that does not contain the storage path keeps its text; only its slashes
			// change.
			string adaptedSource = transferItemState.Source.Replace(_storagePath, _localPath.Path)
				.Replace(_STORAGE_PATH_SEGMENT_SEPARATOR, Path.DirectorySeparatorChar);
			return new TransferItemState(transferItemState.CorrelationId, transferItemState.Timestamp,
				adaptedSource,
				transferItemState.Destination,
				transferItemState.Elapsed,
				transferItemState.Exception);
		}
	}
}
