using Mono.Unix;
using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Enumeration.Helpers;
using Relativity.TransferApi.Core.Utility;
using System;

namespace Relativity.TransferApi.Core.Interfaces.FileInfo
{
	internal interface IFileInfo
	{
		DateTime LastAccessTime { get; }
		DateTime CreationTime { get; }
		DateTime LastWriteTime { get; }
		/// <summary>
		/// The Unix status change time, which is not the creation time.
		/// </summary>
		DateTime LastStatusChangeTime { get; }
		bool Exists { get; }
	}
}
