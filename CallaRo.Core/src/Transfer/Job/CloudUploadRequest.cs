using System;
using CallaRo.Interfaces.Options;
using CallaRo.Interfaces.Paths;

namespace CallaRo.Core.Transfer.Job
{
	/// <summary>
	/// A request to do a cloud upload.
	/// </summary>
	/// <param name="TransferJobId">The job's unique identifier.</param>
	/// <param name="Source">The cloud location.</param>
	/// <param name="Destination">The Relativity Distributed File Share location.</param>
	/// <param name="Options">Options to tweak the upload.</param>
	internal record CloudUploadRequest(Guid TransferJobId, CloudLocation Source, PathBase Destination, CloudUploadOptions Options) : TransferRequest(TransferJobId, Destination, TransferDirection.Upload);
}
