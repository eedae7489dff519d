	/*
	 * Removes a repeated folder level from a backslash-separated source path when the file's
	 * parent folder has the same name as the folder above it. The destination and other fields are
	 * kept as they are.
	 */
	using System;
	using System.Linq;
	using CallaRo.Azure.Interfaces;
	using CallaRo.Interfaces.ProgressReporting;

	namespace CallaRo.Azure.Transfer.Tapi
	{
		internal class AdaptSourceFileshareFilePathWithDoubledDirectory : IJobUpdateAdapter
		{
			private const char _FILESHARE_PATH_SEGMENT_SEPARATOR = '\\';

			public TransferItemState Adapt(TransferItemState transferItemState)
			{
				string adaptedSource = GetPathWithoutDoubleDirectory(transferItemState);
				return new TransferItemState(transferItemState.CorrelationId, transferItemState.Timestamp,
					adaptedSource,
					transferItemState.Destination,
					transferItemState.Elapsed,
					transferItemState.Exception);
			}

			private static string GetPathWithoutDoubleDirectory(TransferItemState transferItemState)
			{
				string[] segments = transferItemState.Source.Split(_FILESHARE_PATH_SEGMENT_SEPARATOR);
				int segmentsLength = segments.Length;
				string adaptedSource = transferItemState.Source;
				// At least three segments are needed: the file name plus the two folders being
				// compared.
				if (segmentsLength >= 3)
				{
					string itemName = segments[segmentsLength - 2];
					string folderName = segments[segmentsLength - 3];
					// Only the last folder pair is checked, with an ordinal, case-sensitive
					// comparison. For example, "\\s\d\d\f.txt" splits into "", "", "s", "d", "d",
					// "f.txt". Segments 3 and 4 are both "d", so the first four are kept and
					// "f.txt" is appended, giving "\\s\d\f.txt".
					if (itemName.Equals(folderName))
					{
						segments = segments
							.Take(segmentsLength - 2)
							.Append(segments.Last())
							.ToArray();
						adaptedSource = string.Join(_FILESHARE_PATH_SEGMENT_SEPARATOR.ToString(), segments);
					}
				}

				return adaptedSource;
			}
		}
	}
