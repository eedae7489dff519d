using System;
using Relativity.DataTransfer.Nodes.Resources;

namespace Relativity.DataTransfer.Nodes
{
	/// <summary>
	/// Represents a Linux drive node. Drive node is expected to be a child of <see cref="LocalRoot"/>.
	/// All nodes which are child ot <see cref="RemoteRoot"/> are remote.
	/// </summary>
	public sealed class LinuxDrive : Node, IDrive
	{
		/// <inheritdoc />
		public LinuxDrive() : base(PathConstants.UnixDirectorySeparator, LocalRoot.Instance)
		{
		}

		/// <summary>
		/// Drives carry no metadata: Modified is the default DateTime, the totals are always null
		/// and their setters always throw NotSupportedException.
		/// </summary>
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
