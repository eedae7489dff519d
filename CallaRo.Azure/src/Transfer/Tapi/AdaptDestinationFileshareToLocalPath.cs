/*
 * Rewrites a transfer item's destination by appending the part of its source that follows the
 * parent folder of a fixed fileshare path, copying every other field unchanged.
 */
using CallaRo.Azure.Interfaces;
using CallaRo.Interfaces.ProgressReporting;
using System;
using CallaRo.Interfaces.Paths;

namespace CallaRo.Azure.Transfer.Tapi
{
	internal sealed class AdaptDestinationFileshareToLocalPath : IJobUpdateAdapter
	{
		private const char _FILESHARE_PATH_SEGMENT_SEPARATOR = '\\';
		private readonly PathBase _filesharePath;

		public AdaptDestinationFileshareToLocalPath(PathBase filesharePath)
		{
			_filesharePath = filesharePath;
		}

		public TransferItemState Adapt(TransferItemState transferItemState)
		{
			string localDestinationPath = _filesharePath.Path;
			int lastPathSegmentIndex = localDestinationPath.LastIndexOf(_FILESHARE_PATH_SEGMENT_SEPARATOR);
			// Without any backslash the whole fileshare path is used as the prefix to strip.
			if (lastPathSegmentIndex >= 0)
			{
				localDestinationPath = localDestinationPath.Substring(0, lastPathSegmentIndex);
			}

			// For example, fileshare path "\\fs\jobs\A" yields parent "\\fs\jobs"; source
			// "\\fs\jobs\A\a.txt" becomes "\A\a.txt", so destination "C:\out" becomes
			// "C:\out\A\a.txt".
			string destinationFileshareSource = transferItemState.Source.Replace(localDestinationPath, string.Empty);

			string adaptedDestination = transferItemState.Destination + destinationFileshareSource;

			return new TransferItemState(
				transferItemState.CorrelationId, transferItemState.Timestamp, transferItemState.Source, adaptedDestination, transferItemState.Elapsed, transferItemState.Exception);
		}
	}
}
