using System;
using CallaRo.Interfaces.Options;
using CallaRo.Interfaces.Paths;

namespace CallaRo.Core.Transfer.Job
{
	/// <summary>
	/// A request to do a download file operation.
	/// </summary>
	/// <param name="TransferJobId">The Job's Unique Identifier.</param>
	/// <param name="Source">The source path on data store.</param>
	/// <param name="Destination">The destination path to write the download to.</param>
	/// <param name="TransferOptions">Options to tweak the transfer.</param>
	internal record DownloadFileJobRequest(
		Guid TransferJobId,
		PathBase Source,
		PathBase Destination,
		DownloadFileOptions TransferOptions) : TransferSingleItemRequest(TransferJobId, Source, Destination,
		TransferDirection.Download);
}
