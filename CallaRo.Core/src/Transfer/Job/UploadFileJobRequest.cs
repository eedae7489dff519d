/*
 * Requests the upload of a single file along with its upload file options.
 */
namespace CallaRo.Core.Transfer.Job
{
    using System;

    using CallaRo.Interfaces.Options;
    using CallaRo.Interfaces.Paths;

    /// <summary>
    /// The direction is fixed to Upload for every instance.
    /// </summary>
    internal record UploadFileJobRequest(
        Guid TransferJobId,
        PathBase Source,
        PathBase Destination,
        UploadFileOptions TransferOptions)
        : TransferSingleItemRequest(TransferJobId, Source, Destination, TransferDirection.Upload);
}
