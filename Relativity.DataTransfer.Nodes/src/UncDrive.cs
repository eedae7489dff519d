/*
 * Drive node for a UNC share, placed under LocalRoot. It is allowed only on Windows-based file
 * systems and only for names that begin with two backslashes. Like the other drives, it reports a
 * default DateTime and null totals, and setting a total throws NotSupportedException.
 */
using System;
using Relativity.DataTransfer.Nodes.Internal;
using Relativity.DataTransfer.Nodes.PathConversion;
using Relativity.DataTransfer.Nodes.Resources;

namespace Relativity.DataTransfer.Nodes
{
    public class UncDrive : Node, IDrive
    {
        /// <summary>
        /// The base constructor runs first, so an empty name throws ArgumentException from Node
        /// before the OS check. On other platforms, InvalidPathException is thrown before the name
        /// is checked.
        /// </summary>
        public UncDrive(string name) : base(name, LocalRoot.Instance)
        {
            ValidateOs();
            ValidateName(name);
        }

        private void ValidateOs()
        {
            if (!FileSystemType.IsWindowsBased)
            {
                throw new InvalidPathException("UNC path is supported only on Windows platform.");
            }
        }

        private void ValidateName(string name)
        {
            // Ordinal comparison requires two literal backslash characters at the start of the
            // name.
            if (!name.StartsWith(PathConstants.UncPathShortPrefix, StringComparison.Ordinal))
            {
                throw new ArgumentException("name does not begin with double backslash.");
            }
        }

		public DateTime Modified => new DateTime();

		public long? TotalSize => null;
		public long? TotalFiles => null;
		public long? TotalFolders => null;

		public void SetTotalSize(long totalSize)
		{
			throw new NotSupportedException(ApplicationTexts.SetTotalSize_NotSupportedForDrive);
		}

		public void SetTotalFiles(long totalFiles)
		{
			throw new NotSupportedException(ApplicationTexts.SetTotalFiles_NotSupportedForDrive);
		}

		public void SetTotalFolders(long totalFolders)
		{
			throw new NotSupportedException(ApplicationTexts.SetTotalFolders_NotSupportedForDrive);
		}
    }
}
