/*
 * Directory node contract: modification time plus nullable totals for size, files and folders,
 * each assigned through its own setter.
 */
using System;

namespace Relativity.DataTransfer.Nodes
{
	public interface IDirectory : INode
	{
		DateTime Modified { get; }
		long? TotalSize { get; }
		long? TotalFiles { get; }
		long? TotalFolders { get; }

		void SetTotalSize(long totalSize);
		void SetTotalFiles(long totalFiles);
		void SetTotalFolders(long totalFolders);
	}
}
