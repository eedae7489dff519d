using System;
using Relativity.DataTransfer.Nodes.Resources;

namespace Relativity.DataTransfer.Nodes
{
	/// <inheritdoc cref="Node" />
	/// <summary>
	/// Represents a remote drive node. Drive node is expected to be a child of <see cref="RemoteRoot"/>.
	/// All nodes which are child ot <see cref="RemoteRoot"/> are remote.
	/// </summary>
	public sealed class RemoteDrive : Node, IDrive
	{
		/// <inheritdoc />
		public RemoteDrive(INodeContext context)
			: base(PathConstants.DirectorySeparatorAsString, RemoteRoot.Instance, context)
		{
		}

		/// <inheritdoc />
		public DateTime Modified => new DateTime();

		/// <inheritdoc />
		public long? TotalSize => null;
        /// <summary>
        /// This drive is named by the separator, sits under RemoteRoot and uses the context passed
        /// in, and BuildAbsolutePath adds no segment for it. Modified is the default DateTime and
        /// the totals are always null.
        /// </summary>
        public long? TotalFiles => null;
        public long? TotalFolders => null;

        /// <inheritdoc />
        /// <exception cref="NotSupportedException">
        /// Always thrown. You cannot assign directory total size on a <see cref="RemoteDrive"/>. You must do this directly on <see cref="DirectoryNode"/>.
        /// </exception>
        public void SetTotalSize(long totalSize)
        {
            // Totals belong on DirectoryNode. All three setters throw on every call, whatever the
            // argument.
            throw new NotSupportedException(ApplicationTexts.SetTotalSize_NotSupportedForDrive);
        }

        /// <inheritdoc />
        /// <exception cref="NotSupportedException">
        /// Always thrown. You cannot assign directory total files count on a <see cref="RemoteDrive"/>. You must do this directly on <see cref="DirectoryNode"/>.
        /// </exception>
        public void SetTotalFiles(long totalFiles)
        {
            throw new NotSupportedException(ApplicationTexts.SetTotalFiles_NotSupportedForDrive);
        }

        /// <inheritdoc />
        /// <exception cref="NotSupportedException">
        /// Always thrown. You cannot assign directory total folders count on a <see cref="RemoteDrive"/>. You must do this directly on <see cref="DirectoryNode"/>.
        /// </exception>
        public void SetTotalFolders(long totalFolders)
        {
            throw new NotSupportedException(ApplicationTexts.SetTotalFolders_NotSupportedForDrive);
        }
    }
}
