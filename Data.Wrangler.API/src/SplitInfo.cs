using System;
using System.IO;

using VELMELIA.Logging;

namespace Data.Wrangler.API
{
	internal class SplitInfo
	{
		private const long OneMegabyte = 1048576;
		private const string PstExtension = ".pst";
		private const string ZipExtension = ".zip";

		private readonly string _baseFilePath;

		public SplitInfo(int splitSize, string baseFilePath, bool isZip)
		{
			Split = splitSize != 0;
			// Int times long multiplies as long, so 500 gives 524,288,000 bytes; a size of zero
			// turns splitting off and makes the target unreachable.
			TargetSize = Split ? splitSize * OneMegabyte : Int64.MaxValue;
			Index = 0;
			string extension = isZip ? ZipExtension : PstExtension;
			_baseFilePath = Path.ChangeExtension(baseFilePath, extension);
			// Runs once here so the first volume already has its path, which is "_VOL01" when
			// splitting.
			IncrementNewFilePath();
		}

		public int Index { get; private set; }
		public string NewFilePath { get; private set; }
		public bool Split { get; }
		public long TargetSize { get; }

		/// <summary>
		/// Checks in order: all input done, no splitting, then size against the target.
		/// </summary>
		public bool IsFinished(long currentSize, bool allInputFilesFinished)
		{
			if (allInputFilesFinished)
			{
				Log.Debug("SplitInfo.IsFinished(). All input files are finished. Returning true.");
				return true;
			}

			if (!Split)
			{
				Log.Debug("SplitInfo.IsFinished(). Not splitting folders. Returning false.");
				return false;
			}

			// A size equal to the target still counts as not finished; only exceeding it ends the
			// volume.
			if (currentSize <= TargetSize)
			{
				Log.Debug("SplitInfo.IsFinished(). Splitting folders. {0:n0} <= {1:n0}. Returning false.", currentSize, TargetSize);
				return false;
			}

			// Advancing here means each true result moves later output to the next volume path.
			IncrementNewFilePath();
			Log.Debug("SplitInfo.IsFinished(). Splitting folders. TargetSize exceeded. NewFilePath incremented. Returning true.");
			return true;
		}

		private void IncrementNewFilePath()
		{
			if (!Split)
			{
				NewFilePath = _baseFilePath;
				return;
			}

			Index++;
			// Inserts before the extension set in the constructor, so "out.pst" becomes
			// "out_VOL01.pst".
			NewFilePath = _baseFilePath.Insert(_baseFilePath.LastIndexOf('.'), $"_VOL{Index:00}");
			Log.Debug("SplitInfo.IncrementNewFilePath(). NewFilePath = '{0}'.", NewFilePath);
		}
	}
}
