using System;
using CallaRo.Interfaces.Options;
using CallaRo.Interfaces.Paths;

namespace CallaRo.Core.Transfer.Job
{
	/// <summary>
	/// A request to do a throughput check upload operation.
	/// </summary>
	/// <param name="TransferJobId">The Job's Unique Identifier.</param>
	/// <param name="Source">The Source path to upload which maps to the local disk.</param>
	/// <param name="Destination">The Destination path to upload which maps to the workspace file share location.</param>
	/// <param name="TransferOptions">Options to tweak the upload.</param>
	internal record ThroughputCheckUploadDirectoryJobRequest(Guid TransferJobId, PathBase Source, PathBase Destination, UploadDirectoryOptions TransferOptions) : UploadDirectoryJobRequest(TransferJobId, Source, Destination, TransferOptions);
}
