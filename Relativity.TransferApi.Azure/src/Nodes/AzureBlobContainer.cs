using System;
using System.IO;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Azure.Interfaces.Nodes;
using Relativity.TransferApi.Core.Enumeration.Helpers;

namespace Relativity.TransferApi.Azure.Nodes
{
	/// <summary>
	/// The root node of blob storage, named with the local directory separator. The totals
	/// properties are never set here, so they stay null, and their setters throw.
	/// </summary>
	internal sealed class AzureBlobContainer : Node, IAzureDrive
	{
		private static readonly string _ROOT_NAME = Path.DirectorySeparatorChar.ToString();

		internal AzureBlobContainer(INodeContext context)
			: base(_ROOT_NAME, AzureBlobsRoot.Instance, context)
		{
		}

		/// <summary>
		/// Not supported for the present.
		/// </summary>
		public void SetTotalSize(long totalSize)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Not supported for the present.
		/// </summary>
		public void SetTotalFiles(long totalFiles)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Not supported for the present.
		/// </summary>
		public void SetTotalFolders(long totalFolders)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Gets the modified time of the innermost file on FsDrive subtree.
		/// </summary>
		public DateTime Modified { get; }

		/// <summary>
		/// Gets total size of files contained in drive.
		/// </summary>
		public long? TotalSize { get; }

		/// <summary>
		/// Gets total count of files contained in drive.
		/// </summary>
		public long? TotalFiles { get; }

		/// <summary>
		/// Gets total count of directories in which all contained files reside in drive.
		/// </summary>
		public long? TotalFolders { get; }
	}
}
