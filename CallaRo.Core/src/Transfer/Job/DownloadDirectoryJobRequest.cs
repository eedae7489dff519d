using System;
using CallaRo.Interfaces.Options;
using CallaRo.Interfaces.Paths;

namespace CallaRo.Core.Transfer.Job
{
	/// <summary>
	/// A request to do a download directory operation.
	/// </summary>
	/// <param name="TransferJobId">The Job's Unique Identifier.</param>
	/// <param name="Source">The Source directory to download.</param>
	/// <param name="Destination">The Destination directory on local disk.</param>
	/// <param name="TransferOptions">Options to tweak the download.</param>
	internal record DownloadDirectoryJobRequest(Guid TransferJobId, PathBase Source, PathBase Destination, DownloadDirectoryOptions TransferOptions) : TransferSingleItemRequest(TransferJobId, Source, Destination, TransferDirection.Download);
}
